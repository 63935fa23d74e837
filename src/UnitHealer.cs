/*
 * At each turn end, tries to heal every unit stored in the structure's garrison or, without a
 * garrison, the owning player's ground units in its cell. A unit is healed only when its category
 * is in the healable mask and its health is damaged. If a FOBExtension is present, the resupply
 * point must first accept the supply cost. Healing charges political points, fully restores health
 * and raises the human player's onUnitHealed event.
 */
using UnityEngine;

/// <summary>
/// Can replenish/repair a <see cref="Unit"/>'s <see cref="UnitHealth"/>.
/// </summary>
public class UnitHealer : StructureBehaviour, ITurnListener
{
    [Tooltip("The unit categories that this structure will heal/repair.")]
    [SerializeField, EnumMask]
    private UnitCategory _healableUnitCategories = (UnitCategory)EnumMask.Everything;
    
    [Tooltip("The percentage of the unit's original PP cost that it will cost to heal/repair a unit.")]
    [SerializeField]
    [Clamp(0, 100)]
    private int _healCostPercentage = 10;

    [Tooltip("The amount of \"supply\" that it costs the FOB to repair/heal a unit.")]
    [SerializeField]
    [MinValue(0)]
    private int _repairSupplyCost = 1;

    public void OnTurnStart() { }

    public void OnTurnEnd()
    {
        if (_structure.HasGarrison)
        {
            var storedUnits = _structure.Garrison.StoredUnits;
            for (int i = 0; i < storedUnits.Count; i++)
            {
                TryHealUnit(storedUnits[i]);
            }
        }
        else
        {
            var units = _structure.Cell.GetAllUnits(_structure.Player);
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i].CurrentOccupancyType == OccupancyType.Ground)
                {
                    TryHealUnit(units[i]);
                }
            }
        }
    }

    public bool CanHealUnit(Unit unit)
    {
        return _healableUnitCategories.Contains(unit.UnitCategory);
    }

    private void TryHealUnit(Unit unit)
    {
        if (CanHealUnit(unit) && unit.HasHealth && unit.Health.IsDamaged)
        {
            FOBExtension fob = GetComponent<FOBExtension>();
            UnitBuildCost unitCost = unit.GetComponent<UnitBuildCost>();
            // Without a FOBExtension the heal needs no supply, and because of short-circuiting
            // TryUseResupply is called only when one exists.
            if(fob == null || fob.ForwardOperatingBase.ResupplyPoint.TryUseResupply(unit, _repairSupplyCost, true))
            {
                HealUnit(unit, unitCost);
            }
        }
    }

    private void HealUnit(Unit unit, UnitBuildCost unitCost)
    {
        if (unitCost != null)
        {
            // The cost is a rounded percentage of BaseCost: BaseCost 50 at 10% gives 5 points, and
            // BaseCost 25 gives 2.5, which Mathf.RoundToInt rounds to 2. No points are charged
            // without a UnitBuildCost.
            SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.LosePoliticalPoints(Mathf.RoundToInt(unitCost.BaseCost * _healCostPercentage * 0.01f), PoliticalPointsCause.Medical, _structure);
        }
        unit.Health.FullyReplenishHealth();
        SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitHealed.Invoke(unit);
    }
}
