/*
 * Computes and charges the political-point cost of building a unit of this type. The cost is the
 * base cost plus the scenario's modifier, floored at zero. An increase per unit is then added for
 * each unit of this type the human player already has. The result is clamped to the range from
 * zero to the maximum cost. TrySpend charges that figure to the human player under the
 * reinforcements cause.
 */
using UnityEngine;

[RequireComponent(typeof(Unit))]
public class UnitBuildCost : UnitBehaviour
{
    [Tooltip("Specifies if this action can be used if the player has insufficient political points.")]
    [SerializeField]
    bool _politicalPointsAllowDeficitSpend;
    public bool PoliticalPointsAllowDeficitSpend
    {
        get
        {
            return _politicalPointsAllowDeficitSpend;
        }
    }

    [Tooltip("The amount of political points that are added to the construction cost of this unit type for every instance of this unit that exists in the world.")]
    [SerializeField, MinValue(0)]
    int _increasePerUnit;

    [Tooltip("The base number of political points it costs to build a unit of this type.")]
    [SerializeField, MinValue(0)]
    int _baseCost = 1000;

    [Tooltip("The maximum number of political points that it could possibly ever cost to build a unit of this type.")]
    [SerializeField, MinValue(0)]
    int _maxCost = 1000;

    public int BaseCost
    {
        get
        {
            return _baseCost;
        }
        set
        {
            // Negative values become 0; the maximum cost is not applied here but in
            // GetCurrentCost.
            _baseCost = Mathf.Max(0, value);
        }
    }

    /// <summary>
    /// Always charges the human player and returns that player's success result, passing the
    /// deficit-spend flag through.
    /// </summary>
    public bool TrySpend()
    {
        return SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.TrySpendPoliticalPoints(GetCurrentCost(), PoliticalPointsCause.Reinforcements, _politicalPointsAllowDeficitSpend);
    }

    // Calculate the current cost to build this unit. Uses the current number of units of that type, the scenario revolts data, and the cost values on this unit
    public int GetCurrentCost()
    {
        // Falls back to GetComponent when cell registration has not yet set _unit.
        Unit unit = _unit == null ? GetComponent<Unit>() : _unit;

        int cost = _baseCost;

        if (SingletonBehaviour<Scenario>.HasInstance) 
        {
            // The scenario modifier is applied only when a Scenario instance exists.
            cost += SingletonBehaviour<Scenario>.Instance.BuildCostModifier(unit.UnitType);
        }

        // Flooring happens before the per-unit increase, so a large negative modifier cannot
        // cancel that increase.
        if (cost < 0)
            cost = 0;

        if (_increasePerUnit > 0)
        {
            // Example: base 1000, modifier -200, increase 50 and 3 existing units gives 800 + 150
            // = 950. With 6 units it gives 1100, clamped to a max of 1000.
            cost += _increasePerUnit * SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetUnitCount(unit.UnitType);
        }

        return Mathf.Clamp(cost, 0, _maxCost);
    }
}
