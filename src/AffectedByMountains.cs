/*
 * While the unit's cell is mountain terrain, lowers its detection range by a set amount and raises
 * its combat strength; on other terrain both values pass through unchanged.
 */
using UnityEngine;

public class AffectedByMountains : UnitBehaviour, ICombatStrengthModifier, IDetectionRangeModifier
{
    [SerializeField, Tooltip("Reduction from base detection range while on mountains")]
    private int _detectionDifference;

    [SerializeField, Tooltip("Added to the combat strength while on mountains")]
    private int _combatDifference = 1;

    public bool Active { get { return _unit.Cell.TerrainType == TerrainType.Mountains; } }

    public Sprite CombatStatusIcon { get { return InkPot.Instance.GetStatusIcon(StatusType.Highground); } }

    public Color CombatStatusColor { get { return InkPot.Instance.GetStatusColor(StatusIconLevel.Bonus); } }

    public int ModifiyDetectionRange(int input)
    {
        // Subtracts, so a positive setting shrinks the range: with 3 set, a range of 5 becomes 2.
        return Active ? input - _detectionDifference : input;
    }

    public float ModifyCombatStrength(float inputStrength)
    {
        return Active ? inputStrength + _combatDifference : inputStrength;
    }
}
