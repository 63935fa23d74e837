/*
 * Refuels a friendly unit whose fuel is not full, either directly or by picking it out of a
 * structure's garrison. GetTargetAtCell returns the first refuelable unit on the cell. If there is
 * none, it returns the structure itself when that structure's garrison holds at least one
 * refuelable unit. For a structure target, ExecutionRoutine opens a picker dialog of the
 * qualifying stored units and polls until the dialog closes. The OnObjectPicked callback writes
 * the choice into _pickedObject. The chosen consumer is then restocked, and any breakdown on the
 * unit is repaired.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class RefuelUnitAction : PathedUnitAction
{
    /// <summary>
    /// Shared between the picker callback and ExecutionRoutine; written only by OnObjectPicked and
    /// read once the dialog stops showing.
    /// </summary>
    private GoodsConsumer _pickedObject;

    [Tooltip("The unit categories that this unit is able to refuel.")]
    [SerializeField, EnumMask]
    UnitCategory _refuelableUnitCategories = EnumMask.GetMask(UnitCategory.Vehicle);

    [Tooltip("The occupancy types that this unit is able to refuel.")]
    [SerializeField, EnumMask]
    OccupancyType _refuelableUnitOccupancies = EnumMask.GetMask(default(OccupancyType));

    public override string GetTooltipText()
    {
        return "Refuel a vehicle";
    }

    public override string GetCommandIssuedSoundCue(ITargetable target)
    {
        return "Bark_Refuel_Ordered";
    }

    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
        // Direct units are checked before any garrison, so a refuelable unit standing on the cell
        // wins over the structure.
        var units = targetCell.GetAllUnits(_unit.Player);
        for (int i = 0; i < units.Count; i++)
        {
            if (CanRefuelUnit(units[i]))
            {
                return units[i];
            }
        }

        // Returns the structure rather than the stored unit; the routine decides which stored unit
        // to refuel through the picker.
        if (targetCell.HasStructure && targetCell.Structure.HasGarrison && targetCell.Structure.Garrison.HasStoredUnits)
        {
            var storedUnits = targetCell.Structure.GetCell().Structure.Garrison.StoredUnits;
            for (int i = 0; i < storedUnits.Count; i++)
            {
                if (CanRefuelUnit(storedUnits[i]))
                {
                    return targetCell.Structure;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A unit qualifies only if it is not this unit, its occupancy and category are in the masks,
    /// and it has a goods consumer of type Fuel that is not full. A full-fuel vehicle, for example,
    /// is rejected.
    /// </summary>
    private bool CanRefuelUnit(Unit unit)
    {
        if (unit == _unit) return false;

        if (!EnumMask.Contains(_refuelableUnitOccupancies, unit.CurrentOccupancyType)) return false;
        if (!EnumMask.Contains(_refuelableUnitCategories, unit.UnitCategory)) return false;

        if (!unit.HasGoodsConsumer)
        {
            return false;
        }

        if (!unit.GoodsConsumer.IsGoodsFull && unit.GoodsConsumer.GoodsType == GoodsType.Fuel)
        {
            return true;
        }

        return false;
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    { 
        yield return SingletonBehaviour<FollowCamera>.Instance.View(transform.position, 0.5f);

        GoodsConsumer goodsConsumer = null;

        if (target is Unit)
        {
            Unit unit = target as Unit;
            goodsConsumer = unit.GoodsConsumer;
        }
        else if (target is Structure)
        {
            Structure structure = target as Structure;

            // If the structure has no garrison or nothing stored, goodsConsumer stays null and the
            // routine ends without effect.
            if (structure.HasGarrison && structure.Garrison.HasStoredUnits)
            {
                List<SelectableObject> pickableObjects = new List<SelectableObject>();

                var storedUnits = target.GetCell().Structure.Garrison.StoredUnits;

                for (int i = 0; i < storedUnits.Count; i++)
                {
                    Debug.Log(storedUnits[i]);
                    if (CanRefuelUnit(storedUnits[i]))
                    {
                        pickableObjects.Add(storedUnits[i].SelectableObject);
                    }
                }

                // Cleared before the dialog so a pick from an earlier run is not reused.
                _pickedObject = null;

                // When no stored unit qualifies, no dialog is shown and nothing is refuelled.
                if (pickableObjects != null && pickableObjects.Count > 0)
                {
                    SingletonBehaviour<UIManager>.Instance.ObjectPickerDialog.Populate(pickableObjects, OnObjectPicked, false, "Refuel Unit");

                    // Waits one frame per pass until the dialog closes; the pick arrives through
                    // OnObjectPicked meanwhile.
                    while (SingletonBehaviour<UIManager>.Instance.ObjectPickerDialog.IsShowing)
                    {
                        yield return null;
                    }

                    // Still null if no pick was made, which skips the refuel below.
                    goodsConsumer = _pickedObject;
                }
            }
        }

        if (goodsConsumer != null)
        {
            // The half-second pause is skipped when commands execute instantly.
            if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
            {
                yield return new WaitForSeconds(0.5f);
            }
            goodsConsumer.FullyRestock();

            // Refuelling also clears a breakdown, and the routine waits for that repair to finish.
            if (goodsConsumer.Unit.HasHealth)
            {
                yield return goodsConsumer.Unit.Health.RepairBreakdown();
            }
        }
    }

    protected void OnObjectPicked(SelectableObject selection)
    {
        // GetComponent returns null when the picked object has no GoodsConsumer, which leaves the
        // refuel skipped.
        _pickedObject = selection.GetComponent<GoodsConsumer>();
    }
}
