/*
 * Tracks the artillery unit held by a structure, keeping it in ArtilleryUnit and mirroring it into
 * an optional ChildStructure. PreCellRegistration must run before the load and unload methods,
 * because it looks up the ammo storage and child structure they depend on. LoadArtillery and
 * UnloadArtillery keep the property and the child structure in step. The static GetArtilleryPit
 * chooses a pit for a target cell.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ArtilleryPit : StructureBehaviour, IFOBExtensionListener, ICellMovementListener
{
    [SerializeField]
    private Structure _pitLocation;

    [SerializeField]
    private Garrison _garrison;

    private AmmoStorage _ammoStorage;

    private ChildStructure _childStructure;

    public bool HasArtilleryUnit
    {
        get { return ArtilleryUnit != null; }
    }

    public Unit ArtilleryUnit { get; private set; }

    public Structure PitLocation
    {
        get { return _pitLocation; }
    }

    public AmmoStorage AmmoStorage
    {
        get { return _ammoStorage; }
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        _structure = GetComponent<Structure>();
        _ammoStorage = GetComponent<AmmoStorage>();

        if (_ammoStorage == null)
        {
            // The ammo storage can sit on a parent object rather than on this one.
            _ammoStorage = GetComponentInParent<AmmoStorage>();
        }

        _childStructure = GetComponent<ChildStructure>();
    }

    public void UnloadArtillery()
    {
        // Queues a command, under the structure's player, to store the current unit in the
        // garrison, then clears the child link and the property.
        SingletonBehaviour<CommandManager>.Instance.AddCommand(new StoreUnitCommand(ArtilleryUnit, _garrison), Structure.Player);
        _childStructure.UnsetContainedUnit(ArtilleryUnit);
        ArtilleryUnit = null;
    }

    public void UnloadArtillery(Unit artilleryUnit)
    {
        if (_childStructure != null)
        {
            _childStructure.UnsetContainedUnit(artilleryUnit);
        }

        // Unloading a unit other than the loaded one leaves ArtilleryUnit unchanged.
        if (ArtilleryUnit == artilleryUnit)
        {
            ArtilleryUnit = null;
        }
    }

    public void LoadArtillery(Unit artilleryUnit)
    {
        // A different unit displaces the current one first; loading the same unit again skips the
        // unload.
        if (ArtilleryUnit != null && artilleryUnit != ArtilleryUnit)
        {
            UnloadArtillery(ArtilleryUnit);
        }

        ArtilleryUnit = artilleryUnit;

        if (_childStructure != null)
        {
            _childStructure.SetContainedUnit(artilleryUnit);
        }
    }

    public void OnAttachToFOB(ForwardOperatingBase fob)
    {
        // From here on, UnloadArtillery() stores units in the base's garrison.
        _garrison = fob.Garrison;
    }

    /// <summary>
    /// A pit on the cell's own structure or its children wins. Otherwise, among pits on
    /// neighbouring structures, it picks an empty pit, then one whose unit has no action points,
    /// then the one with the least ammo. It returns null when the cell has no structure.
    /// </summary>
    public static ArtilleryPit GetArtilleryPit(Cell targetCell)
    {
        ArtilleryPit result = null;
        List<ArtilleryPit> artilleryPits = new List<ArtilleryPit>();

        if (targetCell.HasStructure)
        {
            result = targetCell.Structure.GetComponentInChildren<ArtilleryPit>();

            if (result != null)
            {
                return result;
            }

            Cell[] neighbours = SingletonBehaviour<CellManager>.Instance.GetNeighbours(targetCell);

            foreach (Cell neighbour in neighbours)
            {
                // Only the neighbour's structure object itself is checked, not its children.
                if (neighbour.HasStructure && neighbour.Structure.TryGetComponent(out result))
                {
                    artilleryPits.Add(result);
                }
            }

            // First see if any empty pits exist
            result = artilleryPits.Find(p => p.ArtilleryUnit == null);

            if (result != null)
            {
                return result;
            }

            // Next see if any pits have exhausted their action points
            result = artilleryPits.Find(p => p.ArtilleryUnit.HasActionPoints == false);

            if (result != null)
            {
                return result;
            }

            // Lastly sort by the amount of ammo stored and choose the unit with the lowest
            artilleryPits.RemoveAll(p => p.ArtilleryUnit.HasAmmoConsumer == false);

            // Ascending order, so with ammo 3 and 7 the pit holding 3 comes first.
            artilleryPits.Sort((a, b) => a.ArtilleryUnit.AmmoConsumer.CurrentGoodsAmount.CompareTo(b.ArtilleryUnit.AmmoConsumer.CurrentGoodsAmount));

            if (artilleryPits.Count > 0)
            {
                result = artilleryPits[0];

                if (result != null)
                {
                    return result;
                }
            }
        }

        return result;
    }


    public void OnUnitEnteredMyCell(Unit unit)
    {
        // Other unit types are ignored, and ArtilleryUnit is not set here.
        if (_childStructure != null && unit.UnitType == UnitType.TowedArtillery)
        {
            _childStructure.SetContainedUnit(unit);
        }
    }

    public void OnUnitExitedMyCell(Unit unit)
    {
        //Do Nothing
    }
}
