/*
 * Tracks the human side's resources and turn flow: political points held within a configured
 * range, an average hearts-and-minds score over neutral villages, and a count of units in
 * training. Every point change goes through Gain or Lose into SetPoliticalPoints, which clamps the
 * total, publishes it as a game keyword, logs it to History when one exists and raises
 * onChangePoliticalPoints. The intel methods choose an undetected enemy Detectable, either by
 * weight or by distance, and reveal it. At each turn start a coroutine walks the units with
 * pending missions in mission-time order, frames each one with the camera and continues its
 * mission, while OnTurnUpdate feeds player input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class HumanPlayer : Player
{
    public class PoliticalPointsEvent : UnityEvent<int, CellObject> { }
    public class HeartsAndMindsEvent : UnityEvent<int, Village> { }

    [Tooltip("The number of turns it takes for a unit to be trained.\n" +
        "A value of 1 means that the new unit will be availble at the end of the turn that the training was started."), MinValue(1f)]
    [SerializeField] private int _turnsToTrainUnits = 3;
    /// <summary>
    /// Bounds applied by SetPoliticalPoints, so the stored total stays inside this range even
    /// though listeners are told the unclamped change.
    /// </summary>
    [SerializeField] private int _minimumPoliticalPoints = -2500;
    [SerializeField] private int _maximumPoliticalPoints = 10000;

    /// <summary>
    /// Restored from saves, which is why OnGameSetup applies the scenario's starting points only
    /// when no save was loaded.
    /// </summary>
    [SaveValue]
    protected int _politicalPoints;
    /// <summary>
    /// Adjusted one unit at a time by AddUnitInTraining and RemoveUnitInTraining.
    /// </summary>
    protected int _anaUnitsInTraining = 0;

    /// <summary>
    /// Rounded mean cached by UpdateHeartsAndMinds and compared against the scenario threshold by
    /// QualifiesForDecisiveVictory.
    /// </summary>
    protected int _averageHeartsAndMinds = 0;

    /// <summary>
    /// Every PlayerAbility component on this GameObject, collected in Awake; the turn start and end
    /// hooks forward to each one in array order.
    /// </summary>
    protected PlayerAbility[] _abilities;
    protected PlayerInput _playerInput;

    public PoliticalPointsEvent onChangePoliticalPoints = new PoliticalPointsEvent();
    public HeartsAndMindsEvent onChangeHeartsAndMinds = new HeartsAndMindsEvent();

    public UnitEvent onUnitHandover = new UnitEvent();
    public UnitEvent onUnitRotated = new UnitEvent();
    public UnitEvent onUnitTrained = new UnitEvent();

    /// <summary>
    /// Adds the scenario modifier to the serialized base and floors the result at 1; e.g. a base of
    /// 3 with a modifier of -5 gives max(-2, 1) = 1. With no Scenario instance it returns 1 rather
    /// than the base.
    /// </summary>
    public int TurnsToTrainUnits
    {
        get { return (Scenario.HasInstance) ? Mathf.Max(Scenario.Instance.AdditionalTurnsToTrainUnitsModifier + _turnsToTrainUnits, 1) : 1; }
    }

    public int AverageHeartsAndMinds
    {
        get { return _averageHeartsAndMinds; }
    }

    public int PoliticalPoints
    {
        get { return _politicalPoints; }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<PlayerAbility> Abilities
    {
        get { return _abilities.AsReadOnly(); }
    }

    public override PlayerType PlayerType
    {
        get { return PlayerType.Human; }
    }

    public bool WaitingForContinueSequenceConfirmation
    {
        get { return _waitingForContinueSequenceConfirmation; }
    }

    /// <summary>
    /// The average must be strictly greater than the threshold; without a Scenario this is false.
    /// </summary>
    public bool QualifiesForDecisiveVictory
    {
        get { return Scenario.HasInstance && AverageHeartsAndMinds > Scenario.Instance.HeartsAndMindsDecisiveVictory; }
    }

    public int ANAUnitsInTraining
    {
        get { return _anaUnitsInTraining; }
    }

    public PlayerInput PlayerInput
    {
        get { return _playerInput; }
    }

    protected override void Awake()
    {
        base.Awake();

        _abilities = GetComponents<PlayerAbility>();
        _playerInput = GetComponent<PlayerInput>();
    }

    /// <summary>
    /// Non-positive amounts are ignored entirely, so there is no history entry, no keyword update
    /// and no event. A positive amount is logged with its cause before the new total is set.
    /// </summary>
    public void GainPoliticalPoints(int amount, PoliticalPointsCause politicalPointsCause, CellObject actor = null)
    {
        if (amount > 0)
        {
            if (History.HasInstance)
            {
                History.Instance.LogPoliticalPointsDelta(amount, politicalPointsCause);
            }

            SetPoliticalPoints(_politicalPoints + amount, actor);
        }
    }

    /// <summary>
    /// With allowDeficitSpend this always passes, letting the total go below zero until
    /// SetPoliticalPoints clamps it at _minimumPoliticalPoints.
    /// </summary>
    public bool CanSpendPoliticalPoints(int amount, bool allowDeficitSpend)
    {
        return _politicalPoints >= amount || allowDeficitSpend;
    }

    /// <summary>
    /// On failure it shows the can't-afford feedback and a log message without spending anything.
    /// On success the cost goes through LosePoliticalPoints, so a non-positive amount that passes
    /// the check returns true and changes nothing.
    /// </summary>
    public bool TrySpendPoliticalPoints(int amount, PoliticalPointsCause politicalPointsCause, bool allowDeficitSpend, CellObject actor = null)
    {
        if (CanSpendPoliticalPoints(amount, allowDeficitSpend))
        {
            LosePoliticalPoints(amount, politicalPointsCause, actor);
            return true;
        }

        UIManager.Instance.ResourceDisplay.ShowCantAffordFeedback();
        UIManager.Instance.EventLog.AddMessage("Insufficient Political Points");

        return false;
    }

    /// <summary>
    /// Mirrors GainPoliticalPoints, but logs the delta as negative.
    /// </summary>
    public void LosePoliticalPoints(int amount, PoliticalPointsCause politicalPointsCause, CellObject actor = null)
    {
        if (amount > 0)
        {
            if (History.HasInstance)
            {
                History.Instance.LogPoliticalPointsDelta(-amount, politicalPointsCause);
            }

            SetPoliticalPoints(_politicalPoints - amount, actor);
        }
    }

    /// <summary>
    /// The amount itself is never added here. For a positive amount the average is recomputed from
    /// each village's current value, so the village must already hold its new score. The event
    /// fires for any amount, including zero.
    /// </summary>
    public void GainHeartsAndMinds(int amount, Village village)
    {
        if (amount > 0)
        {
            UpdateHeartsAndMinds();
        }

        onChangeHeartsAndMinds.Invoke(amount, village);
    }

    /// <summary>
    /// Same flow as GainHeartsAndMinds, except the event carries the negated amount.
    /// </summary>
    public void LoseHeartsAndMinds(int amount, Village village)
    {
        if (amount > 0)
        {
            UpdateHeartsAndMinds();
        }

        onChangeHeartsAndMinds.Invoke(-amount, village);
    }

    /// <summary>
    /// Picks one undetected enemy Detectable with probability proportional to its IntelWeight and
    /// reveals it, returning false when no candidate remains. E.g. with weights 1 and 3, a roll of
    /// 0.5 × 4 = 2 skips the first (0 + 1 &lt; 2) and takes the second (1 + 3 ≥ 2).
    /// </summary>
    public bool TryAccquireIntel()
    {
        List<Detectable> possibilities = new List<Detectable>(PlayerManager.Instance.EnemyPlayer.Detectables);

        float weightTotal = 0f;

        // Drops null and already-detected entries while summing weights; stepping i back after
        // RemoveAt keeps the element that shifted into slot i from being skipped.
        for (int i = 0; i < possibilities.Count; i++)
        {
            if(possibilities[i]==null || possibilities[i].IsDetectedBy(this))
            {
                possibilities.RemoveAt(i);
                i--;
                continue;
            }

            weightTotal += possibilities[i].IntelWeight;
        }

        if(possibilities.Count < 1)
        {
            return false;
        }

        // Random.value lies in [0, 1], so the roll falls within [0, weightTotal].
        float weightRandom = UnityEngine.Random.value * weightTotal;

        weightTotal = 0f;
        for (int i = 0; i < possibilities.Count; i++)
        {
            float weight = possibilities[i].IntelWeight;

            if(weightTotal + weight >= weightRandom)
            {
                AccquireIntel(possibilities[i]);
                return true;
            }

            weightTotal += weight;
        }

        // Taken when no cumulative comparison matched, choosing the last candidate.
        AccquireIntel(possibilities[possibilities.Count - 1]);
        return true;
    }

    public void AddUnitInTraining()
    {
        _anaUnitsInTraining++;
    }

    public void RemoveUnitInTraining()
    {
        _anaUnitsInTraining--;
    }

    /// <summary>
    /// Attempt to acquire intel near the provided location
    /// </summary>
    /// <param name="revealUnits">If true, will consider enemies with units.</param>
    /// <param name="revealStructures">If true, will consider enemies with structures.</param>
    /// <param name="revealLocation">The Cell near which the nearest enemy will be revealed.</param>
    /// <param name="specficArmy">Optional Army specific to only target. If null, will consider any army.</param>
    public void TryAccquireIntel(bool revealUnits, bool revealStructures, Cell revealLocation, ArmyType? specficArmy = default(ArmyType?))
    {
        List<Detectable> possibilities = new List<Detectable>(PlayerManager.Instance.EnemyPlayer.Detectables);

        // An entry holding both a unit and a structure is dropped if either kind is disabled.
        // Entries without a Cell are dropped because the distance below needs one.
        possibilities.RemoveAll(
            d => d == null || d.Cell == null || d.IsDetectedBy(this) ||
            (specficArmy.HasValue && d.Army != specficArmy.Value) ||
            ((!revealUnits && d.HasUnit) || (!revealStructures && d.HasStructure)));

        Detectable target = null;
        int closestDistance = int.MaxValue;

        // Keeps the nearest candidate; because the comparison is strict, ties go to the earlier
        // entry. If nothing survives the filter, no intel is revealed.
        foreach (var d in possibilities)
        {
            int distance = revealLocation.Coordinate.DistanceTo(d.Cell.Coordinate);

            if (distance < closestDistance)
            {
                target = d;
                closestDistance = distance;
            }
        }

        if (target != null)
        {
            AccquireIntel(target);
        }
    }

    /// <summary>
    /// The change is computed before clamping, so listeners receive the requested delta; e.g. 9,900
    /// plus 500 stores 10,000 but reports +500.
    /// </summary>
    private void SetPoliticalPoints(int value, CellObject actor)
    {
        int change = value - _politicalPoints;
        _politicalPoints = Mathf.Clamp(value, _minimumPoliticalPoints, _maximumPoliticalPoints);

        Game.SetKeyword("PPValue", _politicalPoints);

        if (History.HasInstance)
        {
            History.Instance.LogPoliticalPoints(_politicalPoints);
        }

        onChangePoliticalPoints.Invoke(change, actor);
    }

    /// <summary>
    /// Reveals the target, plays the intel voice line, clears the current selection and moves the
    /// camera to the target's cell, so the detectable must have a Cell.
    /// </summary>
    private void AccquireIntel(Detectable detectable)
    {
        detectable.DetectWithIntelligence();
        VoiceOverManager.PushVO("Bark_Intel_Accquired");

        Vector3 pos = detectable.Cell.Position;

        SingletonBehaviour<SelectionManager>.Instance.DeselectObject();
        SingletonBehaviour<GameCamera>.Instance.GoTo(pos, false);
    }

    /// <summary>
    /// Averages HeartsAndMinds over every village owned by the neutral player and rounds to an int;
    /// e.g. 40, 55 and 60 sum to 155, and 155 / 3 ≈ 51.67 is stored as 52.
    /// </summary>
    private void UpdateHeartsAndMinds()
    {
        float averageHeartsAndMinds = 0f;

        Village[] villages = PlayerManager.Instance.NeutralPlayer.GetStructureBehaviours<Village>();
        for (int i=0; i< villages.Length; i++)
        {
            averageHeartsAndMinds += villages[i].HeartsAndMinds;
        }

        _averageHeartsAndMinds = Mathf.RoundToInt(averageHeartsAndMinds/villages.Length);

        if (History.HasInstance)
        {
            History.Instance.LogHeartsAndMindsAverage(_averageHeartsAndMinds);
        }
    }

    #region Turn Phase Methods

    /// <summary>
    /// A loaded save keeps its saved points; otherwise the scenario's starting value goes through
    /// SetPoliticalPoints, so it is clamped and the event fires. The average is recomputed in both
    /// cases.
    /// </summary>
    public override void OnGameSetup()
    {
        base.OnGameSetup();

        if (!SingletonBehaviour<SaveController>.Instance.WasLoaded)
        {
            SetPoliticalPoints(Scenario.Instance.StartingPoliticalPoints, null);
        }

        UpdateHeartsAndMinds();
    }

    /// <summary>
    /// Turns instant command execution off and marks input dirty before the base turn start runs.
    /// Each ability then gets its hook, and the continue sequence starts as a coroutine.
    /// </summary>
    protected override void OnTurnStart()
    {
        CommandManager.Instance.SetInstantExecution(false);
        _playerInput.SetDirty();

        base.OnTurnStart();

        for (int i = 0; i < _abilities.Length; i++)
        {
            _abilities[i].OnTurnStart();
        }

        StartCoroutine(ContinueSequenceRoutine());
    }

    protected override void OnTurnEnd()
    {
        base.OnTurnEnd();

        for (int i = 0; i < _abilities.Length; i++)
        {
            _abilities[i].OnTurnEnd();
        }

        // Clearing the list drops units the sequence has not reached, so a still-running coroutine
        // stops after its current unit.
        _unitsWithPendingMissions.Clear();
        UIManager.Instance.EventLog.Clear();
    }

    public override void OnUnitActionCommandIssued(UnitAction action)
    {
        base.OnUnitActionCommandIssued(action);
        // A unit given a command is taken out of the continue sequence, so it is not continued
        // automatically.
        _unitsWithPendingMissions.Remove(action.Unit);
    }

    #endregion

    #region Continue Sequence

    /// <summary>
    /// Units awaiting an automatic continue, ordered by mission time. The list is filled at turn
    /// start and emptied by the coroutine, by issued commands or by RemoveUnitWithPendingMission.
    /// </summary>
    private List<Unit> _unitsWithPendingMissions = new List<Unit>();

    /// <summary>
    /// Set when the sequence starts and cleared by ContinueNextPendingMission. Nothing sets it
    /// again inside the loop, so one confirmation releases the wait for the current unit and for
    /// every later unit.
    /// </summary>
    private bool _waitingForContinueSequenceConfirmation;

    public void RemoveUnitWithPendingMission(Unit unit)
    {
        _unitsWithPendingMissions.Remove(unit);
    }

    public void ContinueNextPendingMission()
    {
        _waitingForContinueSequenceConfirmation = false;
    }

    /// <summary>
    /// Returns the first ability assignable to T, in component order, or null.
    /// </summary>
    public T GetAbility<T>() where T : PlayerAbility
    {
        foreach (var ability in _abilities)
        {
            if (ability is T)
            {
                return ability as T;
            }
        }
        return null;
    }

    /// <summary>
    /// Ascending comparison, so the earliest mission time is handled first.
    /// </summary>
    private int SortByMissionTime(Unit unitA, Unit unitB)
    {
        return unitA.AI.MissionTime.CompareTo(unitB.AI.MissionTime);
    }

    private IEnumerator ContinueSequenceRoutine()
    {
        // add units with pending commands to the list
        for (int i = 0; i < _allUnits.Count; i++)
        {
            // Collects every unit that has a mission before the list is sorted.
            if (_allUnits[i].AI.HasMission)
            {
                _unitsWithPendingMissions.Add(_allUnits[i]);
            }
        }

        _unitsWithPendingMissions.Sort(SortByMissionTime);
        _waitingForContinueSequenceConfirmation = true;

        while (_unitsWithPendingMissions.Count > 0)
        {
            // get the next unit with a command
            var unit = _unitsWithPendingMissions[0];
            _unitsWithPendingMissions.RemoveAt(0);

            var wait125ms = new WaitForSeconds(0.125f);
            var wait500ms = new WaitForSeconds(0.500f);
            // Waits frame by frame until the player confirms or the mission disappears or leaves
            // Pending. A unit whose mission resolves without confirmation fails the Pending check
            // below and is passed over.
            while (_waitingForContinueSequenceConfirmation && unit.AI.HasMission &&
                unit.AI.CurrentMissionStatus == UnitMission.MissionStatus.Pending)
            {
                yield return null;
            }

            // A unit killed during the wait is skipped without moving the camera.
            if (!unit.IsAlive)
            {
                continue;
            }

            // while we waiting for the user to tap the unit...
            if (unit.AI.HasMission && unit.AI.CurrentMissionStatus == UnitMission.MissionStatus.Pending)
            {
                // view on unit the continue will affect
                float startTime = Time.time;
                yield return FollowCamera.Instance.View(unit.transform.position, 0.5f);
                // The extra 125 ms pause follows a camera move only when that move took longer
                // than a quarter second.
                if ((Time.time - startTime) > 0.25f)
                {
                    yield return wait125ms;
                }

                // cleared to continue, do it
                yield return unit.AI.Continue();

                // wait for a moment, in order to see the changes and dont be in a hurry
                yield return wait500ms;
            }
        }

        // Cleared at the end so WaitingForContinueSequenceConfirmation reads false once the
        // sequence is finished.
        _waitingForContinueSequenceConfirmation = false;
    }

    #endregion

    protected override void OnTurnUpdate()
    {
        base.OnTurnUpdate();
        // Input is processed after the base turn update.
        _playerInput.ProcessInput();
    }
}
