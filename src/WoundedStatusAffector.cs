/*
 * Combat strength modifier that subtracts a fixed amount while the Unit on the same object has
 * health and is damaged.
 */
using UnityEngine;

public class WoundedStatusAffector : MonoBehaviour, ICombatStrengthModifier
{
    [SerializeField] private float _combatDifference = 1f;
    private Unit _unit;

    /// <summary>
    /// _unit is looked up in Awake, so Active and ModifyCombatStrength depend on Awake having run.
    /// </summary>
    public bool Active => _unit.HasHealth && _unit.Health.IsDamaged;
    public Sprite CombatStatusIcon => InkPot.Instance.GetStatusIcon(StatusType.Health);
    public Color CombatStatusColor => InkPot.Instance.GetStatusColor(StatusIconLevel.Danger);

    private void Awake()
    {
        _unit = GetComponent<Unit>();
    }

    public float ModifyCombatStrength(float inputStrength)
    {
        if(Active)
        {
            // With the default difference of 1, a damaged unit's strength of 5 becomes 4.
            return inputStrength - _combatDifference;
        }
        return inputStrength;
    }
}
