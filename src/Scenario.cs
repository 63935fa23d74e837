/*
 * Holds one map's scenario settings and the tunable modifiers for a match, eases the visible time
 * of day toward a target hour for each turn, tracks objectives across turns, and tests whether a
 * hex coordinate lies on the map grid. Initialize is registered from Awake with the Initializer.
 * It applies skirmish overrides, finds the TimeOfDay component, publishes the turn limit and
 * starts each objective. OnTurnStart recomputes the target hour and re-arms the airstrike, Update
 * moves the clock toward that hour, and OnTurnEnd checks the turn limit and lets objectives
 * re-evaluate. Static fields cache one instance's grid size so the grid test can run without an
 * instance reference. Save and Load round-trip the serialized fields as JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;

public class Scenario : SingletonBehaviour<Scenario>, IInitializable, ICustomSavable, ISavablePost, ISavable
{
    /// <summary>
    /// Represents a unit type to army type mapping, 
    /// to override which army that a unit belongs to.
    /// </summary>
    [Serializable]
    public class UnitArmyModifier
    {
        /// <summary>
        /// Entries are matched on unitType and armyType together; modifiedArmyType is the army that
        /// GetArmyModifier returns when both match.
        /// </summary>
        public UnitType unitType;
        public ArmyType armyType;
        public ArmyType modifiedArmyType;

        public UnitArmyModifier(UnitType unitType, ArmyType armyType, ArmyType modifiedArmyType)
        {
            this.unitType = unitType;
            this.armyType = armyType;
            this.modifiedArmyType = modifiedArmyType;
        }
    }

    /// <summary>
    /// Grid size feeds the static grid test, the editor gizmo box and the static cache kept by
    /// SetDimensions and OnValidate.
    /// </summary>
    [Tooltip("The number cells making up the map horizontally.")]
    [SerializeField]
    private int _mapGridWidth = 80;
    [Tooltip("The number cells making up the map vertically.")]
    [SerializeField]
    private int _mapGridHeight = 60;

    /// <summary>
    /// This is the divisor for hours per turn in StepTimeOfDay, and the limit checked by OnTurnEnd
    /// and EvaluateScenarioStatus; Initialize replaces it with the skirmish turn count when
    /// skirmish data exists.
    /// </summary>
    [Tooltip("The maximum number of turns for the map.")]
    [SerializeField, MinValue(1)]
    private int _maxTurns = 60;
    [Tooltip("The min Hearts and Minds for a decisive victory.")]
    [SerializeField]
    private int _heartsAndMindsDecisiveVictory = 65;

    /// <summary>
    /// With the end hour, this sets the daylight span that is spread over the turns: 6 to 18 over
    /// 60 turns gives 0.2 hours per turn.
    /// </summary>
    [Tooltip("The starting time of the map in hours.")]
    [SerializeField, Range(0, 24)]
    private float _mapStartTimeOfDay = 6;
    [Tooltip("The finishing time of the map in hours.")]
    [SerializeField, Range(0, 24)]
    private float _mapEndTimeOfDay = 18;
    [Tooltip("When enabled, militia will be able to spawn")]
    [SerializeField]
    private bool _enableMilitiaSpawn = true;
    [Tooltip("When enabled, Taliban will be able to spawn")]
    [SerializeField]
    private bool _enableTalibanSpawn = true;
    [Tooltip("When enabled, Mines will be able to spawn")]
    [SerializeField]
    private bool _enableMineSpawn = true;

    [Tooltip("The starting amount of political points for the human player to spend.")]
    [SerializeField]
    private int _startingPoliticalPoints = 12000;
    [Tooltip("The default starting hearts and minds score for villages.")]
    [SerializeField]
    private int _startingHeartsAndMinds = 50;

    /// <summary>
    /// The modifier fields below default to zero unless set in the inspector, and they are exposed
    /// through read/write properties so other code can change them during play; being serialized,
    /// the changed values are captured by Save.
    /// </summary>
    [Header("Neutral Player")]

    [SerializeField]
    private int _visitorHeartsAndMindsBonusModifier;
    [SerializeField]
    private int _visitorAdditionalChanceToGainIntelModifier;

    [SerializeField]
    private int _aidDeliveryHeartsAndMindsBonusModifier;
    [SerializeField]
    private int _aidDeliveryHeartsAndMindsMaximumModifier;

    [SerializeField]
    private int _waterworksHeartsAndMindsMaximumModifier;
    [SerializeField]
    private int _waterworksHeartsAndMindsMinimumModifier;
    [SerializeField]
    private int _waterworksFailureProbabilityModifier;
    [SerializeField]
    private int _waterworksPoliticalPointsRewardModifier;
    [SerializeField]
    private int _waterworksBrokenPenaltyModifier;

    [SerializeField]
    private int _highwayConnectionHeartsAndMindsIncreaseModifier;
    [SerializeField]
    private int _highwayConnectionHeartsAndMindsMaximumModifier;

    [Header("Enemy Player")]

    [SerializeField]
    private int _militiaSpawnProbabilityModifier;
    [SerializeField]
    private int _militiaSpawnAttemptsModifier;

    [SerializeField]
    private int _talibanSpawnProbabilityModifier;
    [SerializeField]
    private int _talibanSpawnAttemptsModifier;
    [SerializeField]
    private int _talibanCaveThresholdModifier;
    [SerializeField]
    private int _talibanAssaultUnitCountModifier;

    [SerializeField]
    private int _iedChanceModifier;
    [SerializeField]
    private int _boobyTrapChanceModifier;

    [SerializeField]
    private int _enemyCombatModifier;

    [Header("Human Player")]

    [SerializeField]
    private int _injuredUnitBasePenaltyModifier;
    [SerializeField]
    private int _injuredUnitPenaltyIncreaseModifier;
    [SerializeField]
    private int _politicalPointsAllocationPerTurnModifier;
    [SerializeField]
    private int _additionalTurnsToTrainUnitsModifier;
    [SerializeField]
    private int _securityHandoverPenaltyModifier;
    [SerializeField]
    private int _securityHandoverBonusModifier;

    [SerializeField]
    private int _heartsAndMindsDamageRewardModifier;

    [SerializeField]
    private int _combatVictoryAdditionalChanceToGainIntelModifier;

    [SerializeField]
    private int _politicalPointsDamageRewardModifier;
    [SerializeField]
    private int _politicalPointsMovementCostModifier;

    [SerializeField]
    private int _airstrikeAttackPowerModifier;

    /// <summary>
    /// List order matters: GetObjectiveKeys returns keys in this order, and GetObjective returns
    /// the first objective with a matching key.
    /// </summary>
    [SerializeField]
    private List<ScenarioObjective> _scenarioObjectives;
    /// <summary>
    /// Indexed by the integer value of UnitType; Load replaces the array when a saved one is
    /// shorter than the number of UnitType values.
    /// </summary>
    [SerializeField, EnumIndexed(typeof(UnitType))]
    private int[] _buildCostModifiers = new int[EnumCount.UnitType];
    /// <summary>
    /// AdjustArmyModifier keeps at most one entry per unit and army pair; if the inspector holds
    /// duplicates, List.Find uses the first.
    /// </summary>
    [SerializeField]
    private List<UnitArmyModifier> _unitArmyModifiers = new List<UnitArmyModifier>();

    /// <summary>
    /// Raised after Initialize, after Load, after OnObjectiveChanged, and at turn end when at least
    /// one objective reports a change.
    /// </summary>
    public UnityEvent onScenarioObjectivesChanged = new UnityEvent();
    /// <summary>
    /// Raised on every OnTurnEnd in which the human player's CurrentTurn is above MaxTurns, before
    /// objectives are evaluated.
    /// </summary>
    public UnityEvent onFinalTurnCompleted = new UnityEvent();

    private TimeOfDay _timeOfDay;
    /// <summary>
    /// Difference between the transform position and that position round-tripped through a hex
    /// coordinate; set in Awake and added to the position by the grid test and the gizmo.
    /// </summary>
    private Vector3 _offsetPosition;

    // Prevents dramatic time changes that cause ray flickering through buildings.
    private const float maxHoursPerSecond = 0.02f;
    
    /// <summary>
    /// The hour the clock is moving toward: the start hour after Initialize, then recomputed by
    /// StepTimeOfDay at each turn start.
    /// </summary>
    private float _targetTimeOfDay;

    /// <summary>
    /// These static copies let IsCoordianteInGrid run without an instance; they are filled by
    /// SetDimensions, OnValidate or lazily by the grid test itself.
    /// </summary>
    private static Scenario _staticScenario;
    private static int _staticGridWidth;
    private static int _staticGridHeight;
    private static Vector3 _staticPosition;

    public int GridWidth => _mapGridWidth;
    public int GridHeight => _mapGridHeight;
    public int MaxTurns => _maxTurns;
    public int HeartsAndMindsDecisiveVictory => _heartsAndMindsDecisiveVictory;

    public float MapStartTimeOfDay => _mapStartTimeOfDay;
    public float MapEndTimeOfDay => _mapEndTimeOfDay;

    public bool EnableMilitiaSpawn => _enableMilitiaSpawn;
    public bool EnableTalibanSpawn => _enableTalibanSpawn;
    public bool EnableMineSpawn => _enableMineSpawn;

    public int StartingPoliticalPoints => _startingPoliticalPoints;
    public int StartingHeartsAndMinds => _startingHeartsAndMinds;

    public int VisitorHeartsAndMindsBonusModifier { get { return _visitorHeartsAndMindsBonusModifier; } set { _visitorHeartsAndMindsBonusModifier = value; } }
    public int VisitorAdditionalChanceToGainIntelModifier { get { return _visitorAdditionalChanceToGainIntelModifier; } set { _visitorAdditionalChanceToGainIntelModifier = value; } }

    public int AidDeliveryHeartsAndMindsBonusModifier { get { return _aidDeliveryHeartsAndMindsBonusModifier; } set { _aidDeliveryHeartsAndMindsBonusModifier = value; } }
    public int AidDeliveryHeartsAndMindsMaximumModifier { get { return _aidDeliveryHeartsAndMindsMaximumModifier; } set { _aidDeliveryHeartsAndMindsMaximumModifier = value; } }

    public int WaterworksHeartsAndMindsMaximumModifier { get { return _waterworksHeartsAndMindsMaximumModifier; } set { _waterworksHeartsAndMindsMaximumModifier = value; } }
    public int WaterworksHeartsAndMindsMinimumModifier { get { return _waterworksHeartsAndMindsMinimumModifier; } set { _waterworksHeartsAndMindsMinimumModifier = value; } }
    public int WaterworksFailureProbabilityModifier { get { return _waterworksFailureProbabilityModifier; } set { _waterworksFailureProbabilityModifier = value; } }
    public int WaterworksPoliticalPointsRewardModifier { get { return _waterworksPoliticalPointsRewardModifier; } set { _waterworksPoliticalPointsRewardModifier = value; } }
    public int WaterworksBrokenPenaltyModifier { get { return _waterworksBrokenPenaltyModifier; } set { _waterworksBrokenPenaltyModifier = value; } }

    public int HighwayConnectionHeartsAndMindsIncreaseModifier { get { return _highwayConnectionHeartsAndMindsIncreaseModifier; } set { _highwayConnectionHeartsAndMindsIncreaseModifier = value; } }
    public int HighwayConnectionHeartsAndMindsMaximumModifier { get { return _highwayConnectionHeartsAndMindsMaximumModifier; } set { _highwayConnectionHeartsAndMindsMaximumModifier = value; } }

    public int MilitiaSpawnProbabilityModifier { get { return _militiaSpawnProbabilityModifier; } set { _militiaSpawnProbabilityModifier = value; } }
    public int MilitiaSpawnAttemptsModifier { get { return _militiaSpawnAttemptsModifier; } set { _militiaSpawnAttemptsModifier = value; } }

    public int TalibanSpawnProbabilityModifier { get { return _talibanSpawnProbabilityModifier; } set { _talibanSpawnProbabilityModifier = value; } }
    public int TalibanSpawnAttemptsModifier { get { return _talibanSpawnAttemptsModifier; } set { _talibanSpawnAttemptsModifier = value; } }
    public int TalibanCaveThresholdModifier { get { return _talibanCaveThresholdModifier; } set { _talibanCaveThresholdModifier = value; } }
    public int TalibanAssaultUnitCountModifier { get { return _talibanAssaultUnitCountModifier; } set { _talibanAssaultUnitCountModifier = value; } }

    public int IEDChanceModifier { get { return _iedChanceModifier; } set { _iedChanceModifier = value; } }
    public int BoobyTrapChanceModifier { get { return _boobyTrapChanceModifier; } set { _boobyTrapChanceModifier = value; } }

    public int EnemyCombatModifier { get { return _enemyCombatModifier; } set { _enemyCombatModifier = value; } }

    public int InjuredUnitBasePenaltyModifier { get { return _injuredUnitBasePenaltyModifier; } set { _injuredUnitBasePenaltyModifier = value; } }
    public int InjuredUnitPenaltyIncreaseModifier { get { return _injuredUnitPenaltyIncreaseModifier; } set { _injuredUnitPenaltyIncreaseModifier = value; } }
    public int PoliticalPointsAllocationPerTurnModifier { get { return _politicalPointsAllocationPerTurnModifier; } set { _politicalPointsAllocationPerTurnModifier = value; } }
    public int AdditionalTurnsToTrainUnitsModifier { get { return _additionalTurnsToTrainUnitsModifier; } set { _additionalTurnsToTrainUnitsModifier = value; } }
    public int SecurityHandoverPenaltyModifier { get { return _securityHandoverPenaltyModifier; } set { _securityHandoverPenaltyModifier = value; } }
    public int SecurityHandoverBonusModifier { get { return _securityHandoverBonusModifier; } set { _securityHandoverBonusModifier = value; } }

    public int HeartsAndMindsDamageRewardModifier { get { return _heartsAndMindsDamageRewardModifier; } set { _heartsAndMindsDamageRewardModifier = value; } }

    public int CombatAdditionalChanceToGainIntelModifier { get { return _combatVictoryAdditionalChanceToGainIntelModifier; } set { _combatVictoryAdditionalChanceToGainIntelModifier = value; } }

    public int PoliticalPointsDamageRewardModifier { get { return _politicalPointsDamageRewardModifier; } set { _politicalPointsDamageRewardModifier = value; } }
    public int PoliticalPointsMovementCostModifier{ get { return _politicalPointsMovementCostModifier; } set { _politicalPointsMovementCostModifier = value; } }

    public int AirstrikeAttackPowerModifier { get { return _airstrikeAttackPowerModifier; } set { _airstrikeAttackPowerModifier = value; } }

    /// <summary>
    /// Returns 0 for any unit type whose integer value falls outside the array, so a missing entry
    /// counts as no modifier.
    /// </summary>
    public int BuildCostModifier(UnitType unitType)
    {
        var index = (int)unitType;
        if (index >= 0 && index < _buildCostModifiers.Length)
        {
            return _buildCostModifiers[(int)unitType];
        }
        return 0;
    }

    /// <summary>
    /// The compound assignment stores the new total and returns it: a stored 5 adjusted by -2
    /// becomes and returns 3. Out-of-range types are only logged, and 0 is returned with nothing
    /// stored.
    /// </summary>
    public int AdjustBuildCostModifier(UnitType unitType, int value)
    {
        var index = (int)unitType;
        if (index >= 0 && index < _buildCostModifiers.Length)
        {
            return _buildCostModifiers[(int)unitType] += value;
        }
        Debug.LogFormat("===================== <color=yellow>{0}</color>", unitType);
        return 0;
    }

    /// <summary>
    /// Works as an upsert: a new entry is added for an unseen unit and army pair, otherwise the
    /// existing entry's target army is replaced.
    /// </summary>
    public void AdjustArmyModifier(UnitType unitType, ArmyType armyType, ArmyType newArmyType)
    {
        Debug.LogFormat("{0} {1} {2}", unitType, armyType, newArmyType);
        var unitArmyModifier = _unitArmyModifiers.Find(m => m.unitType == unitType && m.armyType == armyType);
        if (unitArmyModifier == null)
        {
            Debug.Log("Added");
            unitArmyModifier = new UnitArmyModifier(unitType, armyType, newArmyType);
            _unitArmyModifiers.Add(unitArmyModifier);
        }
        else
        {
            Debug.Log("Modified");
            unitArmyModifier.modifiedArmyType = newArmyType;
        }
    }

    /// <summary>
    /// Falls back to the given armyType when no entry matches, so units without a modifier keep
    /// their own army.
    /// </summary>
    public ArmyType GetArmyModifier(UnitType unitType, ArmyType armyType)
    {
        var unitArmyModifier = _unitArmyModifiers.Find(m => m.unitType == unitType && m.armyType == armyType);
        return unitArmyModifier == null ? armyType : unitArmyModifier.modifiedArmyType;
    }

    /// <summary>
    /// AsReadOnly wraps the live list, so later changes to the list show through, but callers
    /// cannot add or remove objectives.
    /// </summary>
    public ReadOnlyCollection<ScenarioObjective> ScenarioObjectives {
        get { return _scenarioObjectives.AsReadOnly(); }
    }

    public TimeOfDay TimeOfDay {
        get { return _timeOfDay; }
    }

    public Vector2 GridOffset {
        get { return transform.position.ToVector2XZ(); }
    }

    /// <summary>
    /// Set true at every turn start and false by UseAirstrike, so it allows one airstrike per turn
    /// unless other code sets it.
    /// </summary>
    public bool AirstrikeAvailable { get; set; }

    public string SaveClassName {
        get { return GetType().Name; }
    }

    /// <summary>
    /// Moves the transform onto the ground plane and a hex cell position before computing the grid
    /// offset. Registering with the Initializer defers Initialize to the Scenario slot of the
    /// initialization order.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        transform.position = HexCoordinate.FromCartesian(transform.position.WithY(0)).GetCartesian();
        UpdateGridOffset();
        Initializer.Register(this, InitializerOrder.Scenario);
    }

    /// <summary>
    /// Writing the static cache as well lets the static grid test see the new size without
    /// searching for the instance again.
    /// </summary>
    public void SetDimensions(int width, int height)
    {
        _mapGridWidth = width;
        _mapGridHeight = height;
        _staticGridWidth = width;
        _staticGridHeight = height;
    }

    /// <summary>
    /// Skirmish values are applied before the turn keyword is published and before StepTimeOfDay
    /// divides by _maxTurns, so both use the skirmish turn count. The clock is set straight to the
    /// start hour without easing.
    /// </summary>
    public void Initialize()
    {
        if (GameManager.Instance.HasSkirmishData)
        {
            var skirmishData = GameManager.Instance.SkirmishData;
            _maxTurns = skirmishData.TurnCountValue;
            _startingHeartsAndMinds = skirmishData.StartingHeartsAndMindsValue;
            _startingPoliticalPoints = skirmishData.StartingPoliticalPointsValue;
        }

        _timeOfDay = FindObjectOfType<TimeOfDay>();
        _targetTimeOfDay = _mapStartTimeOfDay;
        if (_timeOfDay != null)
        {
            _timeOfDay.SetCurrentTime(_targetTimeOfDay);
        }

        Game.SetKeyword("mapMaxTurns", _maxTurns);

        foreach (var objective in _scenarioObjectives)
        {
            objective.OnStart();
        }

        onScenarioObjectivesChanged.Invoke();
    }

    /// <summary>
    /// The clock only advances while the application is playing.
    /// </summary>
    void Update()
    {
        if (Application.isPlaying)
        {
            UpdateTimeOfDay();
        }
    }

    /// <summary>
    /// Moves the clock by at most maxHoursPerSecond on each Update call and snaps to the target
    /// once the remaining gap is smaller than one step. For example, from 6.0 toward 6.2 it steps
    /// 0.02 at a time for about ten calls; at 6.19 the gap of 0.01 is below the step, so it sets
    /// exactly 6.2, after which the equality check returns early.
    /// </summary>
    void UpdateTimeOfDay()
    {
        if (_timeOfDay == null || _timeOfDay.CurrentTime == _targetTimeOfDay)
        {
            return;
        }

        var difference = Mathf.Clamp(_targetTimeOfDay - _timeOfDay.CurrentTime, -maxHoursPerSecond, maxHoursPerSecond);
        if(Mathf.Abs(difference) < maxHoursPerSecond)
        {
            _timeOfDay.SetCurrentTime(_targetTimeOfDay);
        }
        else
        {
            _timeOfDay.SetCurrentTime(_timeOfDay.CurrentTime + difference);
        }
    }

    void UpdateGridOffset()
    {
        _offsetPosition = HexCoordinate.FromCartesian(transform.position).GetCartesian() - transform.position;
    }

    /// <summary>
    /// Derives the target from completed turns, not by adding to the current target. With hours 6
    /// to 18 and 60 turns, each turn is 0.2 hours, so 10 completed turns give a target of 8.0.
    /// Without a TimeOfDay component the target stays unchanged.
    /// </summary>
    void StepTimeOfDay()
    {
        if (_timeOfDay == null)
        {
            return;
        }

        var hoursPerTurn = (_mapEndTimeOfDay - _mapStartTimeOfDay) / _maxTurns;
        _targetTimeOfDay = _mapStartTimeOfDay + (hoursPerTurn * PlayerManager.Instance.HumanPlayer.CompletedTurns);
    }

    public void OnTurnStart()
    {
        StepTimeOfDay();
        AirstrikeAvailable = true;
    }

    /// <summary>
    /// The final-turn event fires before objectives are evaluated for this turn.
    /// </summary>
    public void OnTurnEnd()
    {
        if (PlayerManager.Instance.HumanPlayer.CurrentTurn > MaxTurns)
        {
            onFinalTurnCompleted.Invoke();
        }

        EvaluateObjectives();
    }

    /// <summary>
    /// Every objective, including the one that changed, is notified first, so listeners and the
    /// GameManager status check see their reactions.
    /// </summary>
    public void OnObjectiveChanged(ScenarioObjective objective)
    {
        for (int i = 0; i < _scenarioObjectives.Count; ++i)
        {
            _scenarioObjectives[i].OnObjectiveChanged(objective);
        }

        onScenarioObjectivesChanged.Invoke();

        GameManager.Instance.EvaluateScenarioStatus();
    }

    /// <summary>
    /// The non-short-circuit |= makes every objective's OnTurnEnd run even after one has reported a
    /// change, and the event is raised at most once.
    /// </summary>
    void EvaluateObjectives()
    {
        var hasObjectiveChanged = false;

        for (int i = 0; i < _scenarioObjectives.Count; ++i)
        {
            hasObjectiveChanged |= _scenarioObjectives[i].OnTurnEnd();
        }

        if (hasObjectiveChanged)
        {
            onScenarioObjectivesChanged.Invoke();
        }
    }

    /// <summary>
    /// A failed objective that is not pending returns Failed at once, even if earlier objectives
    /// were pending. If nothing is pending, including an empty list, the result is Completed.
    /// Pending objectives fail only once the limit is passed: with MaxTurns 60, CurrentTurn 61
    /// gives Failed and 60 gives Pending.
    /// </summary>
    public ScenarioStatus EvaluateScenarioStatus()
    {
        var isScenarioObjectivesPending = false;

        for (int i = 0; i < _scenarioObjectives.Count; i++)
        {
            if (_scenarioObjectives[i].IsPending)
            {
                isScenarioObjectivesPending = true;
            }
            else if (_scenarioObjectives[i].IsFailed)
            {
                // Stop evaluation as soon as a criteria is not completed
                return ScenarioStatus.Failed;
            }
        }

        if (!isScenarioObjectivesPending)
        {
            return ScenarioStatus.Completed;
        }

        if (PlayerManager.Instance.HumanPlayer.CurrentTurn > MaxTurns)
        {
            // Current turn in is the future and scenario objectives are pending
            // Therefore the scenario has failed
            return ScenarioStatus.Failed;
        }

        // possibly not failed yet, so no message
        return ScenarioStatus.Pending;
    }

    public void UseAirstrike()
    {
        AirstrikeAvailable = false;
    }

    /// <summary>
    /// Keys are compared with ordinal string equality; null is returned when no objective matches.
    /// </summary>
    public ScenarioObjective GetObjective(string key)
    {
        for (int i = 0; i < _scenarioObjectives.Count; i++)
        {
            if (_scenarioObjectives[i].Key == key)
            {
                return _scenarioObjectives[i];
            }
        }
        return null;
    }

    /// <summary>
    /// A non-empty firstItem takes slot 0 and shifts the keys by one: firstItem "X" with objectives
    /// A and B gives X, A, B, while null or empty gives A, B.
    /// </summary>
    public string[] GetObjectiveKeys(string firstItem)
    {
        int offset = string.IsNullOrEmpty(firstItem) ? 0 : 1;
        string[] keys = new string[_scenarioObjectives.Count + offset];

        if (offset != 0)
        {
            keys[0] = firstItem;
        }

        for (int i = 0; i < _scenarioObjectives.Count; i++)
        {
            keys[i + offset] = _scenarioObjectives[i].Key;
        }

        return keys;
    }

    /// <summary>
    /// The cache is refreshed from the scene whenever a size is zero or no instance is cached, and
    /// the result is false when no Scenario exists. The map is treated as a hex rectangle in cube
    /// coordinates. The coordinate is shifted by the map centre and converted to a row (offsetZ)
    /// and a column (offsetX). Odd rows hold one cell fewer.
    /// </summary>
    public static bool IsCoordianteInGrid(HexCoordinate coordinate)
    {
        if (_staticGridWidth == 0 || _staticGridHeight == 0 || _staticScenario == null)
        {
            _staticScenario = FindObjectOfType<Scenario>();
            if (_staticScenario == null)
            {
                return false;
            }
            _staticGridWidth = _staticScenario._mapGridWidth;
            _staticGridHeight = _staticScenario._mapGridHeight;
        }

        // Recomputed on every call so a moved Scenario is reflected without waiting for a cache
        // refresh.
        _staticPosition = HexCoordinate.FromCartesian(_staticScenario.transform.position.WithY(0)).GetCartesian()
            + _staticScenario._offsetPosition;

        // For width 80 and height 60: (59 - 1) / 2 = 29, so bottomLeftX = 79 - 29 = 50, topRightZ
        // = 59 and topRightX = -109, and the three components of the top-right corner sum to zero.
        int bottomLeftX = _staticGridWidth - 1 - (_staticGridHeight - 1 - ((_staticGridHeight - 1) & 1)) / 2;
        int topRightZ = _staticGridHeight - 1;
        int topRightX = -bottomLeftX - topRightZ;

        HexCoordinate bottomLeft = new HexCoordinate(0, 0, 0);
        HexCoordinate topRight = new HexCoordinate(bottomLeftX, topRightX, topRightZ);

        var centerOffset = (topRight.GetCartesian() - bottomLeft.GetCartesian()) * 0.5f - _staticPosition.WithY(0);
        var centerOffsetCoord = HexCoordinate.FromCartesian(-centerOffset);
        var offsetZ = coordinate.Z - centerOffsetCoord.Z;
        // Subtracting dz & 1 before halving rounds down for negative rows as well, since in two's
        // complement -3 & 1 is 1, giving (-3 - 1) / 2 = -2.
        var offsetX = coordinate.X - centerOffsetCoord.X + ((coordinate.Z - centerOffsetCoord.Z - ((coordinate.Z - centerOffsetCoord.Z) & 1)) / 2);

        // On odd rows the last column is excluded: with width 80, row 1 accepts columns 0 to 78.
        return offsetZ < _staticGridHeight && offsetZ >= 0
            && offsetX < _staticGridWidth - (offsetZ & 1) && offsetX >= 0;
    }

    /// <summary>
    /// Editor-only outline of the map: a blue wire box scaled from the grid size by fixed per-cell
    /// factors, drawn at the transform position plus the grid offset with a fixed forward shift.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(transform.position + _offsetPosition + new Vector3(0f, 0f, 7.5f),
            new Vector3(_mapGridWidth * 12.990379f, 0f, _mapGridHeight * 11.25f));
    }

    /// <summary>
    /// Runs on inspector edits in the editor, snapping the position to a hex cell and refreshing
    /// the static cache so the grid test follows edits without a scene lookup.
    /// </summary>
    private void OnValidate()
    {
        transform.position = HexCoordinate.FromCartesian(transform.position.WithY(0)).GetCartesian();

        // cache for static methods, since the scene can only have one Scenario.
        _staticGridWidth = _mapGridWidth;
        _staticGridHeight = _mapGridHeight;
        _staticPosition = transform.position;
    }

    #region Custom Save

    /// <summary>
    /// Holds the JSON from Load until OnWasLoaded applies it again, and is cleared afterwards.
    /// </summary>
    string _json;

    /// <summary>
    /// JsonUtility writes this component's serialized fields, including modifier values changed
    /// during play.
    /// </summary>
    public string Save()
    {
        return JsonUtility.ToJson(this);
    }

    /// <summary>
    /// After overwriting the fields, a saved build-cost array shorter than the number of UnitType
    /// values is replaced by a zero-filled array of full length: 10 saved entries with 12 unit
    /// types gives 12 zeros.
    /// </summary>
    public void Load(SaveData saveData)
    {
        _json = saveData.customData;
        JsonUtility.FromJsonOverwrite(_json, this);

        if (_buildCostModifiers.Length < Enum.GetValues(typeof(UnitType)).Length)
        {
            _buildCostModifiers = new int[Enum.GetValues(typeof(UnitType)).Length];
        }

        onScenarioObjectivesChanged.Invoke();
    }

    /// <summary>
    /// Applies the JSON stored by Load a second time, then clears it; if Load has not run since the
    /// last call, this does nothing.
    /// </summary>
    public void OnWasLoaded()
    {
        Debug.LogFormat("On Was Loaded: {0}", _json);
        if (_json != null)
        {
            Debug.Log("Lay modifiers down");
            JsonUtility.FromJsonOverwrite(_json, this);
            _json = null;
        }
    }
    #endregion
}
