/*
 * Applies inspector-tuned integer offsets to the shared Scenario singleton while the component is
 * enabled, and defines the per-objective state that the scenario tracks. On enable, each
 * serialized offset is copied into a matching non-serialized snapshot field and added to the
 * same-named Scenario total. On disable, those snapshots are subtracted again, so several enabled
 * modifiers stack and each removes only its own share. The offsets can be copied to or pasted from
 * the system clipboard as JSON. ScenarioObjective holds a key, title, visibility and status,
 * reports changes through Scenario.Instance.OnObjectiveChanged, and becomes visible either at
 * start or once the objective named by its show-on key completes.
 */
using UnityEngine;
using System;

public class ScenarioModifier : MonoBehaviour
{
	/// <summary>
	/// These serialized offsets are edited in the inspector and read or written as JSON by LoadData
	/// and SaveData. Each defaults to 0, and a 0 leaves its Scenario total unchanged. They reach
	/// Scenario only through the snapshot copies taken in OnEnable.
	/// </summary>
	[Header("Neutral Player")]
    [SerializeField, FieldWidth(60)]private int _visitorHeartsAndMindsBonusModifier;
    /// <summary>
    /// This field has no access modifier, so it is private like the others and is still serialized
    /// through SerializeField.
    /// </summary>
    [SerializeField, FieldWidth(60)] int _visitorAdditionalChanceToGainIntelModifier;
    [SerializeField, FieldWidth(60)]private int _aidDeliveryHeartsAndMindsBonusModifier;
    [SerializeField, FieldWidth(60)]private int _aidDeliveryHeartsAndMindsMaximumModifier;
    [SerializeField, FieldWidth(60)]private int _waterworksHeartsAndMindsMaximumModifier;
    [SerializeField, FieldWidth(60)]private int _waterworksHeartsAndMindsMinimumModifier;
    [SerializeField, FieldWidth(60)]private int _waterworksFailureProbabilityModifier;
    [SerializeField, FieldWidth(60)]private int _waterworksBrokenPenaltyModifier;
    [SerializeField, FieldWidth(60)] int _highwayConnectionHeartsAndMindsIncreaseModifier;
    [SerializeField, FieldWidth(60)] int _highwayConnectionHeartsAndMindsMaximumModifier;

    /// <summary>
    /// Enemy-side offsets follow the same snapshot, add and subtract cycle as every other group.
    /// </summary>
    [Header("Enemy Player")]
    [SerializeField, FieldWidth(60)]private int _militiaSpawnProbabilityModifier;
    [SerializeField, FieldWidth(60)]private int _militiaSpawnAttemptsModifier;
    [SerializeField, FieldWidth(60)]private int _talibanSpawnProbabilityModifier;
    [SerializeField, FieldWidth(60)]private int _talibanSpawnAttemptsModifier;
    [SerializeField, FieldWidth(60)]private int _talibanCaveThresholdModifier;
    [SerializeField, FieldWidth(60)]private int _talibanAssaultUnitCountModifier;
    [SerializeField, FieldWidth(60)]private int _iedChanceModifier;
    [SerializeField, FieldWidth(60)]private int _boobyTrapChanceModifier;
    
    /// <summary>
    /// Human-side offsets, handled exactly like the two groups above.
    /// </summary>
    [Header("Human Player")]
    [SerializeField, FieldWidth(60)]private int _injuredUnitBasePenaltyModifier;
    [SerializeField, FieldWidth(60)]private int _injuredUnitPenaltyIncreaseModifier;
    [SerializeField, FieldWidth(60)]private int _politicalPointsAllocationPerTurnModifier;
    [SerializeField, FieldWidth(60)]private int _additionalTurnsToTrainUnitsModifier;
    [SerializeField, FieldWidth(60)]private int _securityHandoverPenaltyModifier;
    [SerializeField, FieldWidth(60)]private int _securityHandoverBonusModifier;
    [SerializeField, FieldWidth(60)]private int _heartsAndMindsDamageRewardModifier;
    [SerializeField, FieldWidth(60)]private int _politicalPointsDamageRewardModifier;
    [SerializeField, FieldWidth(60)]private int _politicalPointsMovementCostModifier;
    [SerializeField, FieldWidth(60)] int _enemyCombatModifier;
    [SerializeField, FieldWidth(60)] int _combatAdditionalChanceToGainIntelModifier;

	    /// <summary>
	    /// OnEnable fills these snapshots, and OnDisable subtracts them. NonSerialized keeps
	    /// JsonUtility away from them, so a LoadData call while enabled changes the serialized
	    /// fields but not these copies. For example, enabling with _iedChanceModifier 5 adds 5 to
	    /// Scenario.IEDChanceModifier. If pasted JSON then sets the field to 8, disabling still
	    /// subtracts the snapshot 5 and restores the original total. Subtracting 8 instead would
	    /// leave the total 3 too low.
	    /// </summary>
	    [NonSerialized]private int _visitorHeartsAndMindsBonusModifierCurrentValue;
    [NonSerialized] private int _visitorAdditionalChanceToGainIntelModifierCurrentValue;
    [NonSerialized]private int _aidDeliveryHeartsAndMindsBonusModifierCurrentValue;
    [NonSerialized]private int _aidDeliveryHeartsAndMindsMaximumModifierCurrentValue;
    [NonSerialized]private int _waterworksHeartsAndMindsMaximumModifierCurrentValue;
    [NonSerialized]private int _waterworksHeartsAndMindsMinimumModifierCurrentValue;
    [NonSerialized]private int _waterworksFailureProbabilityModifierCurrentValue;
    [NonSerialized]private int _waterworksBrokenPenaltyModifierCurrentValue;
    [NonSerialized] private int _highwayConnectionHeartsAndMindsIncreaseModifierCurrentValue;
    [NonSerialized] private int _highwayConnectionHeartsAndMindsMaximumModifierCurrentValue;
    
    [NonSerialized]private int _iedChanceModifierCurrentValue;
    [NonSerialized]private int _boobyTrapChanceModifierCurrentValue;
    [NonSerialized]private int _militiaSpawnProbabilityModifierCurrentValue;
    [NonSerialized]private int _militiaSpawnAttemptsModifierCurrentValue;
    [NonSerialized]private int _talibanSpawnProbabilityModifierCurrentValue;
    [NonSerialized]private int _talibanSpawnAttemptsModifierCurrentValue;
    [NonSerialized]private int _talibanCaveThresholdModifierCurrentValue;
    [NonSerialized]private int _talibanAssaultUnitCountModifierCurrentValue;

    [NonSerialized]private int _injuredUnitBasePenaltyModifierCurrentValue;
    [NonSerialized]private int _injuredUnitPenaltyIncreaseModifierCurrentValue;
    [NonSerialized]private int _politicalPointsAllocationPerTurnModifierCurrentValue;
    [NonSerialized]private int _additionalTurnsToTrainUnitsModifierCurrentValue;
    [NonSerialized]private int _securityHandoverPenaltyModifierCurrentValue;
    [NonSerialized]private int _securityHandoverBonusModifierCurrentValue;
    [NonSerialized]private int _heartsAndMindsDamageRewardModifierCurrentValue;
    [NonSerialized]private int _politicalPointsDamageRewardModifierCurrentValue;
    [NonSerialized]private int _politicalPointsMovementCostModifierCurrentValue;
    [NonSerialized]private int _enemyCombatModifierCurrentValue;
    [NonSerialized]private int _combatAdditionalChanceToGainIntelModifierCurrentValue;

    
    /// <summary>
    /// The method copies every offset into its snapshot first, then adds the snapshots to
    /// Scenario.Instance, so the values added are exactly the ones OnDisable will later subtract.
    /// Unlike OnDisable, it uses Scenario.Instance without checking Scenario.HasInstance.
    /// </summary>
    private void OnEnable()
    {
        _visitorHeartsAndMindsBonusModifierCurrentValue = _visitorHeartsAndMindsBonusModifier;
        _visitorAdditionalChanceToGainIntelModifierCurrentValue = _visitorAdditionalChanceToGainIntelModifier;
        _aidDeliveryHeartsAndMindsBonusModifierCurrentValue = _aidDeliveryHeartsAndMindsBonusModifier;
        _aidDeliveryHeartsAndMindsMaximumModifierCurrentValue = _aidDeliveryHeartsAndMindsMaximumModifier;
        _waterworksHeartsAndMindsMaximumModifierCurrentValue = _waterworksHeartsAndMindsMaximumModifier;
        _waterworksHeartsAndMindsMinimumModifierCurrentValue = _waterworksHeartsAndMindsMinimumModifier;
        _waterworksFailureProbabilityModifierCurrentValue = _waterworksFailureProbabilityModifier;
        _waterworksBrokenPenaltyModifierCurrentValue = _waterworksBrokenPenaltyModifier;
        _highwayConnectionHeartsAndMindsIncreaseModifierCurrentValue = _highwayConnectionHeartsAndMindsIncreaseModifier;
        _highwayConnectionHeartsAndMindsMaximumModifierCurrentValue = _highwayConnectionHeartsAndMindsMaximumModifier;
        _militiaSpawnProbabilityModifierCurrentValue = _militiaSpawnProbabilityModifier;
        _militiaSpawnAttemptsModifierCurrentValue = _militiaSpawnAttemptsModifier;
        _talibanSpawnProbabilityModifierCurrentValue = _talibanSpawnProbabilityModifier;
        _talibanSpawnAttemptsModifierCurrentValue = _talibanSpawnAttemptsModifier;
        _talibanCaveThresholdModifierCurrentValue = _talibanCaveThresholdModifier;
        _talibanAssaultUnitCountModifierCurrentValue = _talibanAssaultUnitCountModifier;
        _iedChanceModifierCurrentValue = _iedChanceModifier;
        _boobyTrapChanceModifierCurrentValue = _boobyTrapChanceModifier;
        _injuredUnitBasePenaltyModifierCurrentValue = _injuredUnitBasePenaltyModifier;
        _injuredUnitPenaltyIncreaseModifierCurrentValue = _injuredUnitPenaltyIncreaseModifier;
        _politicalPointsAllocationPerTurnModifierCurrentValue = _politicalPointsAllocationPerTurnModifier;
        _additionalTurnsToTrainUnitsModifierCurrentValue = _additionalTurnsToTrainUnitsModifier;
        _securityHandoverPenaltyModifierCurrentValue = _securityHandoverPenaltyModifier;
        _securityHandoverBonusModifierCurrentValue = _securityHandoverBonusModifier;
        _heartsAndMindsDamageRewardModifierCurrentValue = _heartsAndMindsDamageRewardModifier;
        _politicalPointsDamageRewardModifierCurrentValue = _politicalPointsDamageRewardModifier;
        _politicalPointsMovementCostModifierCurrentValue = _politicalPointsMovementCostModifier;
        _enemyCombatModifierCurrentValue = _enemyCombatModifier;
        _combatAdditionalChanceToGainIntelModifierCurrentValue = _combatAdditionalChanceToGainIntelModifier;
        
        // Adding instead of assigning lets several enabled modifiers combine. Two components that
        // each add 10 to the same total raise it by 20, and disabling one of them leaves 10.
        Scenario.Instance.VisitorHeartsAndMindsBonusModifier += _visitorHeartsAndMindsBonusModifierCurrentValue;
        Scenario.Instance.VisitorAdditionalChanceToGainIntelModifier += _visitorAdditionalChanceToGainIntelModifierCurrentValue;
        Scenario.Instance.AidDeliveryHeartsAndMindsBonusModifier += _aidDeliveryHeartsAndMindsBonusModifierCurrentValue;
        Scenario.Instance.AidDeliveryHeartsAndMindsMaximumModifier += _aidDeliveryHeartsAndMindsMaximumModifierCurrentValue;
        Scenario.Instance.WaterworksHeartsAndMindsMaximumModifier += _waterworksHeartsAndMindsMaximumModifierCurrentValue;
        Scenario.Instance.WaterworksHeartsAndMindsMinimumModifier += _waterworksHeartsAndMindsMinimumModifierCurrentValue;
        Scenario.Instance.WaterworksFailureProbabilityModifier += _waterworksFailureProbabilityModifierCurrentValue;
        Scenario.Instance.WaterworksBrokenPenaltyModifier += _waterworksBrokenPenaltyModifierCurrentValue;
        Scenario.Instance.HighwayConnectionHeartsAndMindsIncreaseModifier += _highwayConnectionHeartsAndMindsIncreaseModifierCurrentValue;
        Scenario.Instance.HighwayConnectionHeartsAndMindsMaximumModifier += _highwayConnectionHeartsAndMindsMaximumModifierCurrentValue;
        Scenario.Instance.MilitiaSpawnProbabilityModifier += _militiaSpawnProbabilityModifierCurrentValue;
        Scenario.Instance.MilitiaSpawnAttemptsModifier += _militiaSpawnAttemptsModifierCurrentValue;
        Scenario.Instance.TalibanSpawnProbabilityModifier += _talibanSpawnProbabilityModifierCurrentValue;
        Scenario.Instance.TalibanSpawnAttemptsModifier += _talibanSpawnAttemptsModifierCurrentValue;
        Scenario.Instance.TalibanCaveThresholdModifier += _talibanCaveThresholdModifierCurrentValue;
        Scenario.Instance.TalibanAssaultUnitCountModifier += _talibanAssaultUnitCountModifierCurrentValue;
        Scenario.Instance.IEDChanceModifier += _iedChanceModifierCurrentValue;
        Scenario.Instance.BoobyTrapChanceModifier += _boobyTrapChanceModifierCurrentValue;
        Scenario.Instance.InjuredUnitBasePenaltyModifier += _injuredUnitBasePenaltyModifierCurrentValue;
        Scenario.Instance.InjuredUnitPenaltyIncreaseModifier += _injuredUnitPenaltyIncreaseModifierCurrentValue;
        Scenario.Instance.PoliticalPointsAllocationPerTurnModifier += _politicalPointsAllocationPerTurnModifierCurrentValue;
        Scenario.Instance.AdditionalTurnsToTrainUnitsModifier += _additionalTurnsToTrainUnitsModifierCurrentValue;
        Scenario.Instance.SecurityHandoverPenaltyModifier += _securityHandoverPenaltyModifierCurrentValue;
        Scenario.Instance.SecurityHandoverBonusModifier += _securityHandoverBonusModifierCurrentValue;
        Scenario.Instance.HeartsAndMindsDamageRewardModifier += _heartsAndMindsDamageRewardModifierCurrentValue;
        Scenario.Instance.PoliticalPointsDamageRewardModifier += _politicalPointsDamageRewardModifierCurrentValue;
        Scenario.Instance.PoliticalPointsMovementCostModifier += _politicalPointsMovementCostModifierCurrentValue;
        Scenario.Instance.EnemyCombatModifier += _enemyCombatModifierCurrentValue;
        Scenario.Instance.CombatAdditionalChanceToGainIntelModifier += _combatAdditionalChanceToGainIntelModifierCurrentValue;
    }

    /// <summary>
    /// Each Scenario total gets back exactly the amount this component added in OnEnable, and
    /// contributions from other modifiers stay untouched.
    /// </summary>
    private void OnDisable()
    {
        // If the Scenario singleton no longer exists, nothing is subtracted. The next OnEnable
        // overwrites the snapshots anyway.
        if (!Scenario.HasInstance)
            return;
        
        // The snapshot values are subtracted, not the serialized fields, so a paste made while
        // enabled cannot unbalance the totals.
        Scenario.Instance.VisitorHeartsAndMindsBonusModifier -= _visitorHeartsAndMindsBonusModifierCurrentValue;
        Scenario.Instance.VisitorAdditionalChanceToGainIntelModifier -= _visitorAdditionalChanceToGainIntelModifierCurrentValue;
        Scenario.Instance.AidDeliveryHeartsAndMindsBonusModifier -= _aidDeliveryHeartsAndMindsBonusModifierCurrentValue;
        Scenario.Instance.AidDeliveryHeartsAndMindsMaximumModifier -= _aidDeliveryHeartsAndMindsMaximumModifierCurrentValue;
        Scenario.Instance.WaterworksHeartsAndMindsMaximumModifier -= _waterworksHeartsAndMindsMaximumModifierCurrentValue;
        Scenario.Instance.WaterworksHeartsAndMindsMinimumModifier -= _waterworksHeartsAndMindsMinimumModifierCurrentValue;
        Scenario.Instance.WaterworksFailureProbabilityModifier -= _waterworksFailureProbabilityModifierCurrentValue;
        Scenario.Instance.WaterworksBrokenPenaltyModifier -= _waterworksBrokenPenaltyModifierCurrentValue;
        Scenario.Instance.HighwayConnectionHeartsAndMindsIncreaseModifier -= _highwayConnectionHeartsAndMindsIncreaseModifierCurrentValue;
        Scenario.Instance.HighwayConnectionHeartsAndMindsMaximumModifier -= _highwayConnectionHeartsAndMindsMaximumModifierCurrentValue;
        Scenario.Instance.MilitiaSpawnProbabilityModifier -= _militiaSpawnProbabilityModifierCurrentValue;
        Scenario.Instance.MilitiaSpawnAttemptsModifier -= _militiaSpawnAttemptsModifierCurrentValue;
        Scenario.Instance.TalibanSpawnProbabilityModifier -= _talibanSpawnProbabilityModifierCurrentValue;
        Scenario.Instance.TalibanSpawnAttemptsModifier -= _talibanSpawnAttemptsModifierCurrentValue;
        Scenario.Instance.TalibanCaveThresholdModifier -= _talibanCaveThresholdModifierCurrentValue;
        Scenario.Instance.TalibanAssaultUnitCountModifier -= _talibanAssaultUnitCountModifierCurrentValue;
        Scenario.Instance.IEDChanceModifier -= _iedChanceModifierCurrentValue;
        Scenario.Instance.BoobyTrapChanceModifier -= _boobyTrapChanceModifierCurrentValue;
        Scenario.Instance.InjuredUnitBasePenaltyModifier -= _injuredUnitBasePenaltyModifierCurrentValue;
        Scenario.Instance.InjuredUnitPenaltyIncreaseModifier -= _injuredUnitPenaltyIncreaseModifierCurrentValue;
        Scenario.Instance.PoliticalPointsAllocationPerTurnModifier -= _politicalPointsAllocationPerTurnModifierCurrentValue;
        Scenario.Instance.AdditionalTurnsToTrainUnitsModifier -= _additionalTurnsToTrainUnitsModifierCurrentValue;
        Scenario.Instance.SecurityHandoverPenaltyModifier -= _securityHandoverPenaltyModifierCurrentValue;
        Scenario.Instance.SecurityHandoverBonusModifier -= _securityHandoverBonusModifierCurrentValue;
        Scenario.Instance.HeartsAndMindsDamageRewardModifier -= _heartsAndMindsDamageRewardModifierCurrentValue;
        Scenario.Instance.PoliticalPointsDamageRewardModifier -= _politicalPointsDamageRewardModifierCurrentValue;
        Scenario.Instance.PoliticalPointsMovementCostModifier -= _politicalPointsMovementCostModifierCurrentValue;
        Scenario.Instance.EnemyCombatModifier -= _enemyCombatModifierCurrentValue;
        Scenario.Instance.CombatAdditionalChanceToGainIntelModifier -= _combatAdditionalChanceToGainIntelModifierCurrentValue;
    }
    
    /// <summary>
    /// FromJsonOverwrite writes only the serialized offset fields; fields missing from the JSON
    /// keep their current values, and the NonSerialized snapshots are skipped. Scenario totals
    /// therefore stay the same until the component is disabled and enabled again.
    /// </summary>
    public void LoadData(string json)
    {
        JsonUtility.FromJsonOverwrite(json, this);
    }
    
	/// <summary>
	/// This inspector context-menu entry reads the JSON text from the system clipboard and has the
	/// same effect as LoadData(string).
	/// </summary>
	[ContextMenu("Paste Data from ClipBoard")]
    public void LoadData()
    {
        JsonUtility.FromJsonOverwrite(GUIUtility.systemCopyBuffer, this);
    }
	
	/// <summary>
	/// The offset fields are serialized as compact JSON (prettyPrint false), placed on the system
	/// clipboard, and the clipboard text is returned, so the result is what a later paste would
	/// read back.
	/// </summary>
	[ContextMenu("Copy Data to Clipboard")]
    public string SaveData()
    {
        GUIUtility.systemCopyBuffer = JsonUtility.ToJson(this, false);
        return GUIUtility.systemCopyBuffer;
    }
}

/// <summary>
/// Objective data is edited in the inspector. Changes made through SetStatus and SetTitle are
/// always reported to Scenario.Instance, while SetState reports only when asked to and only on a
/// real change.
/// </summary>
[Serializable]
public class ScenarioObjective
{
    [Tooltip("Unique key used to identify the objective")]
    [SerializeField]private string _key;
    [Tooltip("The title of the objective")]
    [SerializeField]private string _title;
    /// <summary>
    /// This holds the key of another objective whose completion reveals this one; when it is null
    /// or empty, the objective is shown from OnStart on.
    /// </summary>
    [SerializeField, ObjectiveKey("< Start >")]private string _showOn;

    [SerializeField]private bool _visible;
    /// <summary>
    /// New objectives start as Pending, the only status that SetStatus will move away from.
    /// </summary>
    [SerializeField]private ScenarioStatus _scenarioStatus = ScenarioStatus.Pending;



    public string Key => _key;
    public string Title => _title;
    public bool IsVisible => _visible;
    public ScenarioStatus ScenarioStatus => _scenarioStatus;
    public bool IsCompleted => _scenarioStatus == ScenarioStatus.Completed;
    public bool IsFailed => _scenarioStatus == ScenarioStatus.Failed;
    public bool IsPending => _scenarioStatus == ScenarioStatus.Pending;

    /// <summary>
    /// Status and visibility are assigned unconditionally. wasChanged is computed before the
    /// assignment because comparing afterwards would always give false. Scenario is notified only
    /// when autoUpdate is true and at least one value differs, so identical state, or any call with
    /// autoUpdate false, sends nothing. For example, a Pending hidden objective given
    /// SetState(Completed, true, true) notifies once, and repeating the same call does not notify
    /// again.
    /// </summary>
    public void SetState(ScenarioStatus status, bool visible, bool autoUpdate = false)
    {
        bool wasChanged = autoUpdate && (_scenarioStatus != status || _visible != visible);
        _scenarioStatus = status;
        _visible = visible;
        if (wasChanged)
        {
            Scenario.Instance.OnObjectiveChanged(this);
        }
    }

    /// <summary>
    /// This takes effect only while the objective is Pending. The first call sets the given status,
    /// makes the objective visible and notifies Scenario. Later calls on a Completed or Failed
    /// objective do nothing. Passing Pending still makes the objective visible and notifies, which
    /// leaves it open to a later call.
    /// </summary>
    public void SetStatus(ScenarioStatus status)
    {
        if (_scenarioStatus == ScenarioStatus.Pending)
        {
            _visible = true;
            _scenarioStatus = status;
            Scenario.Instance.OnObjectiveChanged(this);
        }
    }

    /// <summary>
    /// Scenario is notified on every call, even when the title is unchanged.
    /// </summary>
    public void SetTitle(string value)
    {
        _title = value;
        Scenario.Instance.OnObjectiveChanged(this);
    }

    /// <summary>
    /// This objective is revealed only when the given objective is completed and its key equals
    /// _showOn. Failed or pending objectives never reveal it, and this method never hides anything.
    /// </summary>
    public void OnObjectiveChanged(ScenarioObjective objective)
    {
        if (objective.IsCompleted && _showOn == objective.Key)
        {
            _visible = true;
        }
    }

    /// <summary>
    /// Visibility is reset at scenario start, overriding any serialized _visible value. Objectives
    /// without a _showOn key are shown, and every other one stays hidden until OnObjectiveChanged
    /// reveals it.
    /// </summary>
    public void OnStart()
    {
        _visible = string.IsNullOrEmpty(_showOn);
    }

    /// <summary>
    /// A visible completed objective is hidden, and true is returned only on the call that hides
    /// it; because _visible is then false, later calls return false. Failed and pending objectives
    /// are never hidden here, and Scenario is not notified.
    /// </summary>
    public bool OnTurnEnd()
    {
        if (_visible && IsCompleted)
        {
            _visible = false;
            return true;
        }
        return false;
    }
}
