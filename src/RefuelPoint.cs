/*
 * Refuels fuel-consuming units in OnTurnEnd, not OnTurnStart. It works on the structure's garrison
 * if it has one, and otherwise on the owning player's units in its cell. A unit is refuelled only
 * if its category is in the mask and its fuel is not already full. If a FOBExtension sits on the
 * same object, the FOB's resupply point must also pay the supply cost.
 */
using UnityEngine;

/// <summary>
/// Refuels units at the beggining of their owner's turn.
/// </summary>
public class RefuelPoint : StructureBehaviour, ITurnListener
{
    [Tooltip("The unit categories that this refuel point will refuel.")]
    [SerializeField, EnumMask]
    private UnitCategory _refuelableUnitCategories = (UnitCategory)EnumMask.Everything;

    [Tooltip("The amounr of \"supply\" that it costs a FOB to refual a unit.")]
    [SerializeField]
    [MinValue(0)]
    private int _refuelSupplyCost = 1;


    public void OnTurnStart() { }

    public void OnTurnEnd()
    {
        // Garrisoned units take precedence, so units standing on the cell are refuelled only when
        // the structure has no garrison.
        if (_structure.HasGarrison)
        {
            var storedUnits = _structure.Garrison.StoredUnits;
            for (int i = 0; i < storedUnits.Count; i++)
            {
                TryRefuelUnit(storedUnits[i]);
            }
        }
        else
        {
            var units = _structure.Cell.GetAllUnits(_structure.Player);
            for (int i = 0; i < units.Count; i++)
            {
                TryRefuelUnit(units[i]);
            }
        }
    }

    public bool CanRefuelUnit(Unit unit, bool consume, bool resupplierNeedsSupplies = true)
    {
        FOBExtension fob = GetComponent<FOBExtension>();
        // Because && short-circuits, the FOB is charged only after the unit checks pass, and never
        // when resupplierNeedsSupplies is false.
        return (_refuelableUnitCategories.Contains(unit.UnitCategory)               // unit category is refuel-able
            && unit.HasGoodsConsumer && unit.GoodsConsumer.GoodsType == GoodsType.Fuel          // unit has fuel
            && !unit.GoodsConsumer.IsGoodsFull) &&                                               // unit isn't already full
            (fob == null || !resupplierNeedsSupplies || fob.ForwardOperatingBase.ResupplyPoint.TryUseResupply(unit, _refuelSupplyCost, consume));
    }

    private void TryRefuelUnit(Unit unit)
    {
        // Passing consume as true deducts FOB supply before restocking, though a unit already
        // supplied this turn is not charged again.
        if (CanRefuelUnit(unit, true))
        {
            unit.GoodsConsumer.FullyRestock();
        }
    }
}
