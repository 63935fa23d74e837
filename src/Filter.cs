/*
 * Collects the units or structures that match inspector-set army, type, objective-group and zone
 * criteria, and caches them until event cleanup. Evaluate walks each army flag in the army mask,
 * resolves each player only once, and passes that player's units or structures through the
 * inclusion checks into the cached list. Count, Contains and both getters call Evaluate first, so
 * the list is built lazily on first use. The cache is rebuilt only after OnMyScenarioEventCleanup
 * clears it and marks it dirty. Each rebuild can also publish the resulting count as a keyword.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class Filter : MonoBehaviour, IScenarioEventCleanupListener
{
    [SerializeField] private CellObjectType _byType;
    [SerializeField, BitField] private int _byObjectiveGroups;
    [SerializeField] private OptionalZone _byZone;
    
    /// <summary>
    /// An object is kept only when its army, and its unit or structure type, are contained in these
    /// masks; all three start as the Nothing mask.
    /// </summary>
    [SerializeField, EnumMask] private ArmyType _byArmyMask = (ArmyType)EnumMask.Nothing;

    [SerializeField, EnumMask] private UnitType _byUnitMask = (UnitType)EnumMask.Nothing;

    [SerializeField, EnumMask] private StructureType _byStructureMask = (StructureType)EnumMask.Nothing;

    [SerializeField] private SetKeyword _setKeywordForCount = new("filterCount");

    public bool IsUnitFilter => _byType == CellObjectType.Unit;
    public bool IsStructureFilter => _byType == CellObjectType.Structure;

    public int Count
    {
        get
        {
            // Evaluate runs first, so a dirty cache is rebuilt before its size is read.
            Evaluate();
            return _cellObjects.Count;
        }
    }

    /// <summary>
    /// Starts true so the first query builds the list; Evaluate sets it false and only Clear sets
    /// it back to true.
    /// </summary>
    private bool _dirty = true;

    private List<CellObject> _cellObjects = new List<CellObject>();

    public bool Contains(CellObject cellObject)
    {
        Evaluate();
        return _cellObjects.Contains(cellObject);
    }

    public void GetCellObjects<T>(List<T> results) where T : CellObject
    {
        Evaluate();
        results.Clear();
        for (int i = 0; i < _cellObjects.Count; ++ i)
        {
            // Cached objects that are not a T are skipped, so results can hold fewer items than
            // Count.
            T item = _cellObjects[i] as T;
            if(item != null)
            {
                results.Add(item);
            }
        }
    }

    public void GetCellObjectComponents<T>(List<T> results)
    {
        Evaluate();
        results.Clear();
        // One scratch list is reused: GetComponents refills it for each object and AddRange copies
        // it out, so an object adds zero, one or several components.
        List<T> components = new List<T>();
        for (int i = 0; i < _cellObjects.Count; ++i)
        {
            _cellObjects[i].GetComponents(components);
            results.AddRange(components);
        }
    }

    public void OnMyScenarioEventCleanup()
    {
        Clear();
    }

    private void Clear()
    {
        _cellObjects.Clear();
        _dirty = true;
    }
    
    private void Evaluate()
    {
        // Evaluate appends without emptying the list; Clear empties it before the next rebuild.
        if (_dirty)
        {
            // Several army types can resolve to the same player, so included player types are
            // tracked to avoid adding that player's objects twice.
            PlayerType includedPlayers = (PlayerType) EnumMask.Nothing;
            ArmyType[] armyTypes = EnumMask.GetTrueFlags(_byArmyMask);

            for (int i = 0; i < armyTypes.Length; ++i)
            {
                Player player = armyTypes[i].GetPlayer();

                // Skip if this player is already included in our filter
                if (EnumMask.Contains(includedPlayers, player.PlayerType))
                {
                    continue;
                }
                
                EnumMask.SetFlagTrue(ref includedPlayers, player.PlayerType);

                // _byType picks a single branch; for any type other than Unit or Structure,
                // nothing is added and the count stays 0.
                if (IsUnitFilter)
                {
                    // Channel all the units into array
                    AddRange(player.AllUnits);
                }

                if (IsStructureFilter)
                {
                    // Channel all the structures into array
                    AddRange(player.AllStructures);
                }
            }

            // Writes the count only when this SetKeyword is enabled.
            _setKeywordForCount.TrySet(_cellObjects.Count);

            _dirty = false;
        }
    }

    private void AddRange(ReadOnlyCollection<Unit> units)
    {
        for (int i = 0; i < units.Count; ++i)
        {
            if (IsUnitIncluded(units[i]))
            {
                _cellObjects.Add(units[i]);
            }            
        }
    }
    
    private void AddRange(ReadOnlyCollection<Structure> structures)
    {
        for (int i = 0; i < structures.Count; ++i)
        {
            if (IsStructureIncluded(structures[i]))
            {
                _cellObjects.Add(structures[i]);
            }
        }
    }

    /// <summary>
    /// The army mask is checked again for each object, so an object reached through a player is
    /// kept only if its own army is also in the mask.
    /// </summary>
    private bool IsUnitIncluded(Unit unit)
    {
        return EnumMask.Contains(_byArmyMask, unit.Army)
               && EnumMask.Contains(_byUnitMask, unit.UnitType)
               && IsCellObjectIncluded(unit);
    }

    private bool IsStructureIncluded(Structure structure)
    {
        return EnumMask.Contains(_byArmyMask, structure.Army)
               && EnumMask.Contains(_byStructureMask, structure.StructureType)
               && IsCellObjectIncluded(structure);
    }

    /// <summary>
    /// A group mask of 0 skips the group test; otherwise the object must be in at least one of the
    /// masked groups.
    /// </summary>
    private bool IsCellObjectIncluded(CellObject cellObject)
    {
        if (_byObjectiveGroups != 0 && !cellObject.IsInAnyGroup( _byObjectiveGroups))
        {
            return false;
        }

        // Without a valid zone every object passes; with one, objects without a cell are excluded
        // and the rest must lie inside the zone.
        return !_byZone.IsValid || cellObject.Cell != null && _byZone.Value.Contains(cellObject.Cell.Coordinate);
    }
}
