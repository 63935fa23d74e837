/*
 * While the global sandstorm is active, shifts detection range, fog reveal range and combat
 * strength by signed amounts, scales action points, and supplies a weather status icon. On storm
 * changes it invalidates the unit's detector so ranges are recomputed.
 */
using UnityEngine;

public class AffectedByStorm : UnitBehaviour, ICombatStrengthModifier, IDetectionRangeModifier, IFogRevealRangeModifier,IActionPointsModifier, IStatusIconDisplayer
{
    [SerializeField, Tooltip("Difference from base detection range while in a storm")]
    private int _detectionDifference = -1;

    [SerializeField, Tooltip("Difference from base combat strength while in a storm")]
    private int _combatDifference = -1;

    [SerializeField, Range(0.0f, 1.0f), Tooltip("Percentage of action points available while caught in a storm (normalized).")]
    private float _actionPointsPercent = 0.5f;

    public bool Active { get { return TerrainManager.HasInstance && TerrainManager.Instance.InSandStorm; } }

    public Sprite CombatStatusIcon { get { return InkPot.Instance.GetStatusIcon(StatusType.Weather); } }

    public Color CombatStatusColor { get { return InkPot.Instance.GetStatusColor(StatusIconLevel.Danger); } }

    public Sprite Icon => InkPot.Instance.GetStatusIcon(StatusType.Weather);

    public bool IsVisibleInGarrison()
    {
        return false;
    }

    private void OnEnable()
    {
        if (Weather.HasInstance)
        {
            // Removing first keeps a repeated enable from subscribing the handler twice.
            Weather.Instance.onStormChanged -= HandleStormChanged;
            Weather.Instance.onStormChanged += HandleStormChanged;
        }
    }

    private void OnDisable()
    {
        if (Weather.HasInstance)
        {
            Weather.Instance.onStormChanged -= HandleStormChanged;
        }
    }

    private void HandleStormChanged()
    {
        // A unit without a Detector ignores storm changes.
        var detector = GetComponent<Detector>();

        if (detector != null)
        {
            detector.InvalidateDetection();
        }
    }

    public int ModifiyDetectionRange(int input)
    {
        // Adds the signed difference, so the default of -1 turns a range of 4 into 3; fog reveal
        // uses the same value.
        return Active ? input + _detectionDifference : input;
    }

    public int ModifiyFogRevealRange(int input)
    {
        return Active ? input + _detectionDifference : input;
    }

    public float ModifyCombatStrength(float inputStrength)
    {
        return Active ? inputStrength + _combatDifference : inputStrength;
    }

    public int ModifyActionPoints(int actionPoints)
    {
        // Rounds up, so at 0.5 five points become 3 and one point stays 1; a setting of 0 gives 0.
        return Active ? Mathf.CeilToInt(actionPoints * _actionPointsPercent) : actionPoints;
    }

    public StatusType GetStatusType() => StatusType.Weather;

    public Sprite GetStatusIcon() => SingletonBehaviour<InkPot>.Instance.GetStatusIcon(StatusType.Weather);

    public StatusIconLevel GetStatusIconLevel() => StatusIconLevel.Warning;
    
    public string GetStatusIconTooltip() => "In Sandstorm";

    public bool ShouldShowStatusIcon()
    {
        // Uses the unit's own storm flag rather than Active, and shows only for human players
        // while this unit is selected.
        return Unit.InSandStorm && Unit.Player.IsHuman && SelectionManager.Instance.SelectedObject == Unit.SelectableObject;
    }
}
