/*
 * Turns a cell object into a structure owned by a player. On Initialize it registers with the
 * player and claims its cell, and it deregisters on removal. If another structure already holds
 * the cell, Initialize removes this one instead, and it throws if an empty cell still refuses it.
 * Titles can be resolved by the name generator from a format, are cut to MaxNameLength, and also
 * rename the GameObject as "title - subtitle". Hits are forwarded to the owning player's event,
 * and after a load the title and army are applied again.
 */
using UnityEngine;
using TerrainDesigner;
using ArgumentException = System.ArgumentException;
using System;

//this component will be required to denote which components are structures and belong on the structures layer

[SelectionBase]
public class Structure : CellObject, ITargetable, IHealthListener, INamable, IDetectable, ISavablePost
{
    [SerializeField, Tooltip("The unique name of the structure.\nReplaces # with a usage count or @ with the equivalent phonetic alphabet word")]
    [SaveValue]
    private string _title;

    [SerializeField, Tooltip("The secondary name of the structure.")]
    private string _subtitle;

    [SerializeField, Tooltip("Which structure is this?")]
    private StructureType _structureType;

    [SerializeField]
    private bool _autoName = true;

    private Garrison _garrison;

    [SerializeField, Tooltip("Which unit categories are allowed to traverse this structure's cell?"), EnumMask]
    private UnitCategory _traversableUnitCategories = (UnitCategory)EnumMask.Everything;
    
    public override Sprite FullIcon { get { return _portraitIcon; } }
    
    public string Title { get { return _title; } }

    public string Subtitle { get { return _subtitle; } }

    public StructureType StructureType { get { return _structureType; } }

    public Garrison Garrison { get { return _garrison; } }

    public bool HasGarrison { get { return _garrison != null; } }

    /// <summary>
    /// Combines the runtime type name with the subtitle; for example, a Structure whose subtitle is
    /// Depot gives "Structure.Depot".
    /// </summary>
    public string SaveClassName => $"{GetType().Name}.{_subtitle}";

    //base
    protected override void Awake()
    {
        base.Awake();
        // Cached once, so HasGarrison reflects only a Garrison present when Awake runs.
        _garrison = GetComponent<Garrison>();
    }

    //cell registration
    public override CellObjectType CellObjectType { get { return CellObjectType.Structure; } }

    public override void Initialize()
    {
        base.Initialize();

        // Registration happens before the cell check, so a structure removed below has already
        // been registered with its player.
        _player.RegisterStructure(this);

        if (WantsToOccupyCell && !IsOccupyingCell)
        {
            if (Cell.HasStructure)
            {
                Debug.LogFormat("Removing {0} because it can't occupy the same cell as {1} ({2})",
                                name, Cell.Structure.transform.GetPath(), Cell.Coordinate);
                Remove();
                // Returning here skips vegetation clearing and naming for the removed structure.
                return;
            }
            else if (!Cell.Occupy(this))
            {
                throw new UnityException($"{name} failed to occupy an unoccupied cell");
            }
        }

        // Clears vegetation at the coordinate for every structure that stays in its cell.
        VegetationBuilder.Instance.ClearCoordinate(Cell.Coordinate);

        if (_autoName)
        {
            // The serialized title is used as the format, so placeholders written in it are
            // resolved at this point.
            NameGenerator.ResolveName(this, _title);
        }
    }

    protected override void OnRemove()
    {
        // Skips deregistration when no player was ever assigned.
        if (_player != null)
        {
            _player.DeregisterStructure(this);
        }
    }

    //traversability
    public bool AllowsTraversal(UnitCategory unitCategory)
    {
        return EnumMask.Contains(_traversableUnitCategories, unitCategory);
    }

    //components
    public bool HasComponent<T>() where T : Component
    {
        return GetComponent<T>() != null;
    }

    //ITargetable
    public Cell GetCell()
    {
        return Cell;
    }

    //IHealthListener
    public void OnHeal() { }

    public void OnTakeHit(Health health, CellObject source)
    {
        _player.onStructureTakeHit.Invoke(this, source);
    }

    public void FormatTitle(string format)
    {
        NameGenerator.ResolveName(this, format);
    }

    public void SetTitle(string title)
    {
        if (title.Length > MaxNameLength)
        {
            // For example, a 30-character title with a MaxNameLength of 20 keeps only its first 20
            // characters.
            title = title.Substring(0, MaxNameLength);
        }

        _title = title;
        name = $"{_title} - {_subtitle}";
    }

    public void OnWasLoaded()
    {
        // Passing the loaded title through SetTitle reapplies truncation and the GameObject name,
        // and SetArmy reapplies the saved army.
        SetTitle(_title);
        SetArmy(this._army);
    }
}
