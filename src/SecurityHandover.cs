/*
 * Runs a turn-based schedule for handing security over from US to Afghan army units. At each
 * neutral player turn start it compares the share of Afghan units among the human player's counted
 * units with the scheduled target, and awards or deducts political points in proportion. On the
 * withdraw turn it removes or reassigns US units, converts unit builders and forward operating
 * bases to the Afghan army, launches at most one waterworks offensive and stops listening.
 * Initialize must run before any evaluation, because it sorts the targets by turn, and the lookup
 * loops depend on that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;

public class SecurityHandover : SingletonBehaviour<SecurityHandover>, IInitializable {
    [SerializeField] private Sprite _timelineNoticeSprite = default;
    [SerializeField] private string _timelineNoticeText = default;
    [SerializeField] private int _timelineNoticePriority = default;
    [SerializeField] private NewspaperData _newspaperData = default;

    /// <summary>
    /// Only US units of these types count toward the ratio's denominator; all other US units are
    /// ignored.
    /// </summary>
    [Tooltip("The units that incur the penalty.")]
    [SerializeField] [BitField(typeof(UnitType))]
    private int _penalizedUnitsMask = BitField.GetMask(UnitType.Infantry, UnitType.SpecialForces, UnitType.MineProtectedPersonnelCarrierVehicle);

    [Tooltip("The units that will be withdrawn from the battlefield.")]
    [SerializeField] [BitField(typeof(UnitType))]
    private int _withdrawUnitsMask = BitField.GetMask(UnitType.Infantry, UnitType.SpecialForces, UnitType.MineProtectedPersonnelCarrierVehicle, UnitType.AttackHelicopter, UnitType.MediumLiftHelicopter, UnitType.HeavyLiftHelicopter);

    [Tooltip("The units that will be available for purchase at the HQ after the handover.")]
    [SerializeField] [BitField(typeof(UnitType))]
    private int _buildableUnitsMask = BitField.Nothing;

    /// <summary>
    /// Passed to AdjustBuildCostModifier for each unit type that stays buildable after the
    /// handover.
    /// </summary>
    [Tooltip("The amount to adjust the build cost of units after the handover.")]
    [SerializeField]
    private int _buildCostModifier = 400;

    [Tooltip("The turn that all the US penalized units will withdraw.")]
    [SerializeField] [MinValue(1)]
    private int _withdrawOnTurn = 40;

    [Tooltip("The political points penalty per percentage point that the current handover ratio is behind the target ratio.")]
    [SerializeField] [MinValue(0)]
    private int _handoverPenalty = 50;

    [Tooltip("The political points bonus per percentage point that the current handover ratio is ahead of the target ratio.")]
    [SerializeField] [MinValue(0)]
    private int _handoverBonus = 50;

    /// <summary>
    /// Each entry pairs a start turn with a target percentage; for example, from turn 15 at least
    /// 30% must be Afghan army.
    /// </summary>
    [Tooltip("The list of target ratios the player is required to hit.")]
    [SerializeField]
    private RatioTarget[] _targets = new RatioTarget[] {
        new RatioTarget(15, 30),
        new RatioTarget(30, 50),
        new RatioTarget(40, 75)
    };

    [SerializeField] private WaterworksOffensive[] _waterworksOffensive = default;

    /// <summary>
    /// The scenario modifier is added, then clamped at 0 so a negative modifier cannot turn the
    /// penalty into a bonus: a modifier of -70 with a base of 50 gives 0.
    /// </summary>
    public int ModifiedHandoverPenalty {
        get {
            return Mathf.Max(Scenario.Instance.SecurityHandoverPenaltyModifier + _handoverPenalty, 0);
        }
    }

    public int ModifiedHandoverBonus {
        get {
            return Mathf.Max(Scenario.Instance.SecurityHandoverBonusModifier + _handoverBonus, 0);
        }
    }

    public Sprite TimelineNoticeSprite {
        get {
            return _timelineNoticeSprite;
        }
    }

    public string TimelineNoticeText {
        get {
            return _timelineNoticeText;
        }
    }

    public int TimelineNoticePriority {
        get {
            return _timelineNoticePriority;
        }
    }

    public ReadOnlyCollection<RatioTarget> Targets {
        get {
            return _targets.AsReadOnly();
        }
    }

    public override void Awake() {
        base.Awake();
        Initializer.Register(this, InitializerOrder.AfterUIObjects);
    }

    /// <summary>
    /// Sorting has to happen before any lookup below, since each of them stops at the first target
    /// past the current turn.
    /// </summary>
    public void Initialize() {
        PlayerManager.Instance.NeutralPlayer.onTurnStart.AddListener(Evaluate);
        Array.Sort(_targets, RatioTarget.CompareTurns);
        var timeline = UIManager.Instance.IntelMap.Timeline;
        foreach (var ratioTarget in _targets) {
            timeline.AddNotice(ratioTarget.Turn, ratioTarget.TimelineNoticeText, ratioTarget.TimelineNoticeSprite, TimelineNoticePriority);
        }
        timeline.AddNotice(_withdrawOnTurn, TimelineNoticeText, TimelineNoticeSprite, TimelineNoticePriority);
        Game.SetKeyword("withdrawOnTurn", _withdrawOnTurn);
    }

    /// <summary>
    /// Returns the target with the highest turn at or before the current turn. With the defaults:
    /// turn 10 gives -1 (no target yet), turn 35 gives 50, and turn 40 or later gives 100 through
    /// the early return.
    /// </summary>
    public int GetCurrentRatioTargetPercentage() {
        int currentTurn = PlayerManager.Instance.HumanPlayer.CurrentTurn;
        if (currentTurn >= _withdrawOnTurn) {
            return 100;
        }

        RatioTarget currentRatioTarget = null;
        for (int i = 0, length = _targets.Length; i < length; ++i) {
            if (currentTurn < _targets[i].Turn) {
                break;
            }
            currentRatioTarget = _targets[i];
        }
        if (currentRatioTarget == null) {
            return -1;
        }

        return currentRatioTarget.TargetPercent;
    }

    /// <summary>
    /// Returns the first target turn strictly after the current turn, and the withdraw turn once
    /// all targets have passed. With the defaults, turn 15 gives 30.
    /// </summary>
    public int GetNextRatioTargetTurn() {
        int currentTurn = PlayerManager.Instance.HumanPlayer.CurrentTurn;
        for (int i = 0, length = _targets.Length; i < length; ++i) {
            if (currentTurn < _targets[i].Turn) {
                return _targets[i].Turn;
            }

        }
        return _withdrawOnTurn;
    }

    public int GetNextRatioTargetPercentage() {
        int currentTurn = PlayerManager.Instance.HumanPlayer.CurrentTurn;
        for (int i = 0, length = _targets.Length; i < length; ++i) {
            if (currentTurn < _targets[i].Turn) {
                return _targets[i].TargetPercent;
            }

        }
        return 100;
    }

    /// <summary>
    /// Afghan units of any type count in both the numerator and the denominator, while US units
    /// count only in the denominator and only when their type is in the penalized mask. Three
    /// Afghan and nine penalized US units give 3/12, which rounds to 25. With no counted units the
    /// result is 0.
    /// </summary>
    public int CalculateCurrentRatio(out int anaUnits, out int totalUnits) {
        var units = PlayerManager.Instance.HumanPlayer.AllUnits;
        anaUnits = 0;
        totalUnits = 0;
        for (int i = 0, length = units.Count; i < length; ++i) {
            if (units[i].Army == ArmyType.USArmy && BitField.Contains(_penalizedUnitsMask, units[i].UnitType)) {
                ++totalUnits;
            }
            if (units[i].Army == ArmyType.AfghanArmy) {
                ++totalUnits;
                ++anaUnits;
            }
        }
        if (totalUnits == 0) {
            return 0;
        }
        return Mathf.RoundToInt(((float)anaUnits / totalUnits) * 100);
    }

    /// <summary>
    /// A negative target means no target is active, so nothing is awarded. Example: current 25
    /// against target 30 with a penalty of 50 gives -5 × 50 = -250. An exact match gives 0.
    /// </summary>
    public int CalculatePoliticalPointReward(int currentRatio, int targetRatioTarget) {
        if (targetRatioTarget < 0) {
            return 0;
        }

        int delta = currentRatio - targetRatioTarget;
        if (delta >= 0) {
            return delta * ModifiedHandoverBonus;
        }
        return delta * ModifiedHandoverPenalty;
    }

    /// <summary>
    /// Listens to the neutral player's onTurnStart. The withdraw check reads the current player's
    /// turn, while the ratio lookups read the human player's turn.
    /// </summary>
    private void Evaluate() {
        if (_targets.Length > 0) {
            int targetPercentage = GetCurrentRatioTargetPercentage();
            if (targetPercentage >= 0) {
                var units = PlayerManager.Instance.HumanPlayer.AllUnits;
                int anaUnits;
                int totalUnits;
                int hadnoverRatio = CalculateCurrentRatio(out anaUnits, out totalUnits);

                int poiniticalPointsReward = CalculatePoliticalPointReward(hadnoverRatio, targetPercentage);

                if (poiniticalPointsReward > 0) {
                    UIManager.Instance.EventLog.AddMessage("Security Handover Reward!", "ANA troops:\t" + hadnoverRatio + "%\n" + "Target ratio:\t" + targetPercentage + "%\n" + "Penalty:\t" + -poiniticalPointsReward + " " + Symbol.PP);
                    PlayerManager.Instance.HumanPlayer.GainPoliticalPoints(poiniticalPointsReward, PoliticalPointsCause.Political, null);
                }
                if (poiniticalPointsReward < 0) {
                    UIManager.Instance.EventLog.AddMessage("Security Handover Penalty!", "ANA troops:\t" + hadnoverRatio + "%\n" + "Target ratio:\t" + targetPercentage + "%\n" + "Penalty:\t" + -poiniticalPointsReward + " " + Symbol.PP);
                    // The reward is negative here, so its magnitude is passed to
                    // LosePoliticalPoints as a positive amount.
                    PlayerManager.Instance.HumanPlayer.LosePoliticalPoints(-poiniticalPointsReward, PoliticalPointsCause.Political, null);
                }
            }
        }
        if (PlayerManager.Instance.CurrentPlayer.CurrentTurn == _withdrawOnTurn) {
            Withdraw();
            LaunchWaterworksOffensive();

            // Unsubscribing makes the withdraw and offensive run once, and stops all later ratio
            // evaluations.
            PlayerManager.Instance.NeutralPlayer.onTurnStart.RemoveListener(Evaluate);
        }
    }

    private void LaunchWaterworksOffensive() {
        // Only execute the first Waterworks Offensive that passes its requirements.
        for (int i = 0; i < _waterworksOffensive.Length; ++i) {
            if (_waterworksOffensive[i].TryLaunchOffensive()) {
                break;
            }
        }
    }

    /// <summary>
    /// The loop walks a copied list, not the player's own AllUnits collection, while units are
    /// removed or change army.
    /// </summary>
    private void Withdraw() {
        var humanPlayer = PlayerManager.Instance.HumanPlayer;

        List<Unit> units = new List<Unit>();
        foreach (var unit in humanPlayer.AllUnits) {
            units.Add(unit);
        }

        int removedUnits = 0;
        for (int i = 0, length = units.Count; i < length; ++i) {
            if (units[i].Army == ArmyType.USArmy) {
                if (BitField.Contains(_withdrawUnitsMask, units[i].UnitType)) {
                    // Remove units marked for withdrawal.
                    units[i].Remove();
                    ++removedUnits;
                } else {
                    // Handover any other US units to ANA.
                    units[i].SetArmy(ArmyType.AfghanArmy);
                    humanPlayer.onUnitHandover.Invoke(units[i]);
                }
            }
        }

        // Log the result of withdrawal.
        UIManager.Instance.EventLog.AddMessage(string.Format("{0} Coalition units withdrawn from the area.", removedUnits));

        // Handover all US structures with unit production to ANA.
        var unitBuilders = humanPlayer.GetStructureBehaviours<UnitBuilder>();
        // Each builder keeps only the prefabs whose unit type is in the buildable mask, and the
        // default mask leaves every builder with nothing to build. The scenario adjustments run
        // once for each builder that lists a type.
        foreach (var unitBuilder in unitBuilders) {
            var buildablePrefabs = unitBuilder.BuildablePrefabs;
            List<GameObject> buildablePrefabsAfterHandover = new List<GameObject>();
            for (int i = 0, length = buildablePrefabs.Count; i < length; ++i) {
                var unit = buildablePrefabs[i].GetComponent<Unit>();
                if (unit != null && BitField.Contains(_buildableUnitsMask, unit.UnitType)) {
                    Scenario.Instance.AdjustArmyModifier(unit.UnitType, unit.Army, ArmyType.AfghanArmy);
                    Scenario.Instance.AdjustBuildCostModifier(unit.UnitType, _buildCostModifier);
                    buildablePrefabsAfterHandover.Add(unit.gameObject);
                }
            }
            unitBuilder.ReplaceBuildablePrefabs(buildablePrefabsAfterHandover.ToArray());
            unitBuilder.Structure.SetArmy(ArmyType.AfghanArmy);
        }

        var forwardOperatingBases = humanPlayer.GetStructureBehaviours<ForwardOperatingBase>();
        foreach (var forwardOperatingBase in forwardOperatingBases) {
            forwardOperatingBase.Structure.SetArmy(ArmyType.AfghanArmy);
        }

        UIManager.Instance.NewspaperDialog.Add(_newspaperData);
    }

    /// <summary>
    /// Removes the keyword that Initialize set.
    /// </summary>
    public override void OnDestroy() {
        Game.DeleteKeyword("withdrawOnTurn");
    }

    /// <summary>
    /// One scheduled handover goal. The constructor supplies the inspector defaults.
    /// </summary>
    [Serializable]
    public class RatioTarget {
        [Tooltip("The turn number at which this target becomes applicable.")]
        [SerializeField] [MinValue(0)]
        private int _turn;

        [Tooltip("The target percentage of ANA to US troops that must be met")]
        [SerializeField] [Clamp(0, 100)]
        private int _targetANAPercent;

        [SerializeField]
        private Sprite _timelineNoticeSprite = default;

        [SerializeField]
        private string _timelineNoticeText = default;

        public RatioTarget(int turn, int targetPercent) {
            _turn = turn;
            _targetANAPercent = targetPercent;
        }

        /// <summary>
        /// Orders targets by ascending turn. Ties return 0, and Array.Sort does not preserve the
        /// original order of equal elements.
        /// </summary>
        public static int CompareTurns(RatioTarget ratioTargetA, RatioTarget ratioTargetB) {
            if (ratioTargetA.Turn < ratioTargetB.Turn) {
                return -1;
            }
            if (ratioTargetA.Turn > ratioTargetB.Turn) {
                return 1;
            }
            return 0;
        }

        public int Turn {
            get {
                return _turn;
            }
        }

        public int TargetPercent {
            get {
                return _targetANAPercent;
            }
        }

        public Sprite TimelineNoticeSprite {
            get {
                return _timelineNoticeSprite;
            }
        }

        public string TimelineNoticeText {
            get {
                return _timelineNoticeText;
            }
        }
    }
}
