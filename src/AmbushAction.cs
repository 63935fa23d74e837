/*
 * Gives a unit an ambush stance it enters on its own cell. Entering spends all action points and
 * asks the unit to enter the stance. The unit then calls EnterStance, which plays the enter
 * animation on the command manager, sets the saved stance flag, refreshes detection and adds the
 * unit as an omission source. While this is the unit's current stance, it adds fixed bonuses to
 * combat strength and to detection and fog-reveal range. When the unit's detector reports a
 * matching enemy unit in range while the flag is set, the target's action and turn are cut short.
 * A direct or indirect attack is then queued on the command manager, along with a command to leave
 * the stance. The saved flag re-enters the stance after loading, and storing or unstoring the unit
 * clears it.
 */
using System.Collections;
using UnityEngine;

public class AmbushAction : SelfTargetingUnitAction, ICombatStrengthModifier, IDetectionRangeModifier, IFogRevealRangeModifier, IUnitStance, IDetectorListener, IOmissionSource, IUnitStoredListener, ISavablePost
{
    [Tooltip("An additional combat strength bonus that is added to the unit's combat strength when in an ambush stance.")]
    [SerializeField, NotNegative]
    private float _combatStrengthBonus = 0f;

    [Tooltip("An additional detection range bonus that is added to the unit's detection range when in an ambush stance.")]
    [SerializeField, NotNegative]
    private int _detectionRangeBonus = 0;

    [Tooltip("The unit occupancy types that this unit will be able to ambush (if in ambush stance).")]
    [SerializeField, EnumMask]
    private OccupancyType _ambushableUnitMask = (OccupancyType)EnumMask.Everything;

    [Tooltip("The terrain types that this unit can enter an ambush stance from.")]
    [SerializeField, EnumMask]
    private TerrainType _ambushTerrainMask = EnumMask.GetMask(TerrainType.Plains, TerrainType.Mountains);

    [Tooltip("The number of cells in a radius around the unit from which it can ambush an enemy with direct combat.")]
    [SerializeField, MinValue(1)]
    private int _directCombatAmbushRange = 1;

    [Tooltip("The number of cells in a radius around the unit from which it can ambush an enemy with indirect combat.")]
    [SerializeField, MinValue(1)]
    private int _indirectCombatAmbushRange = 2;

    [Tooltip("The minimum number of cells away from a village that this unit must be in order to go into an ambush stance.")]
    [SerializeField, MinValue(1)]
    private int _minDistanceFromVillage = 2;

    /// <summary>
    /// These three are cached in PreCellRegistration. Any of them may be null, and every use checks
    /// for that.
    /// </summary>
    private DirectCombatAction _directCombat;
    private IndirectCombatAction _indirectCombat;

    /// <summary>
    /// This is saved so OnWasLoaded can re-enter the stance. It turns true only after the enter
    /// animation completes.
    /// </summary>
    [SaveValue]
    private bool _isInAmbushStance;

    private IAmbushAnimator _animator;
    private Detector _detector;

    /// <summary>
    /// Depends on the unit's current stance, not on the saved flag. The stat modifiers below use
    /// this, while ambush triggering uses the flag.
    /// </summary>
    public bool Active
    {
        get { return _unit.CurrentStance == this; }
    }

    public Sprite CombatStatusIcon
    {
        get { return SingletonBehaviour<InkPot>.Instance.GetStatusIcon(StatusType.Ambush); }
    }

    public Color CombatStatusColor
    {
        get { return SingletonBehaviour<InkPot>.Instance.GetStatusColor(StatusIconLevel.Bonus); }
    }

    public bool IsInAmbushStance
    {
        get { return _isInAmbushStance; }
    }

    /// <summary>
    /// Re-enters through the unit rather than setting state here, so the unit's current stance
    /// matches the restored flag.
    /// </summary>
    public void OnWasLoaded()
    {
        if (_isInAmbushStance)
        {
            Unit.EnterStance(this);
        }
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _directCombat = GetComponent<DirectCombatAction>();
        _indirectCombat = GetComponent<IndirectCombatAction>();
        _detector = GetComponent<Detector>();
    }

    void OnEnable()
    {
        // Passes true for immediate, so a re-enabled object shows the ambush pose without the
        // transition.
        if (_animator != null && _isInAmbushStance)
        {
            _animator.PlayEnterAmbushStanceAnimation(true);
        }
    }

    void Awake()
    {
        _animator = GetComponentInChildren<IAmbushAnimator>();
    }

    public override string GetTooltipText()
    {
        return "Go into ambush position\n(Increases combat strength)";
    }

    public override bool CanBePerformedNow()
    {
        if (_unit.IsStored)
        {
            return false;
        }

        // A human player's unit that has a move action but no action points left cannot enter the
        // stance.
        if (_unit.Player.IsHuman && _unit.HasMoveAction && !_unit.ActionPoints.HasAvailablePoints)
        {
            return false;
		}

        // The village distance rule applies only while not already in the stance. A distance equal
        // to the minimum is rejected: with a minimum of 2, distance 2 is refused and distance 3 is
        // allowed.
        if (!_isInAmbushStance)
        {
            var nearestVillage = SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.GetNearestStructureBehaviour<Village>(_unit.Cell);
            if (nearestVillage != null)
            {
                if (_unit.Cell.Coordinate.DistanceTo(nearestVillage.Structure.Cell.Coordinate) <= _minDistanceFromVillage)
                {
                    return false;
                }
            }
        }

        // The terrain must be in the mask, and the cell must have either no structure or only a
        // road.
        return
            EnumMask.Contains(_ambushTerrainMask, _unit.Cell.TerrainType) &&
            (!_unit.Cell.HasStructure || _unit.Cell.Structure.StructureType == StructureType.Road);
    }

    protected override IEnumerator ExecutionRoutine()
    {
        if (Unit.HasActionPoints)
        {
            Unit.ActionPoints.ConsumeAllPoints();
        }

        yield return _unit.EnterStance(this);
    }

    private IEnumerator EnterAmbushStanceRoutine(bool immediate)
    {
        // The animation runs before the flag is set, so detections during the animation do not
        // trigger an ambush. Instant execution forces the immediate animation.
        if (_animator != null)
        {
            yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_animator.PlayEnterAmbushStanceAnimation
                (immediate || SingletonBehaviour<CommandManager>.Instance.InstantExecution));
        }

        _isInAmbushStance = true;
		if (_detector != null)
		{
			// Forces detection to be recomputed now that the stance has changed.
			_detector.InvalidateDetection();
		}
        _unit.AddOmissionSource(this);
    }

    private IEnumerator ExitAmbushStanceRoutine(bool immediate)
    {
        if (_animator != null)
        {
            yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_animator.PlayExitAmbushStanceAnimation
                (immediate || SingletonBehaviour<CommandManager>.Instance.InstantExecution));
        }

        _isInAmbushStance = false;
		if (_detector != null)
		{
			_detector.InvalidateDetection();
		}
		_unit.RemoveOmissionSource(this);
    }

    public float ModifyCombatStrength(float inputStrength)
    {
        return Active == true ? inputStrength + _combatStrengthBonus : inputStrength;
    }

    /// <summary>
    /// The same bonus value is added to both detection range and fog-reveal range.
    /// </summary>
    public int ModifiyDetectionRange(int input)
    {
        return Active == true ? input + _detectionRangeBonus : input;
    }

    public int ModifiyFogRevealRange(int input)
    {
        return Active == true ? input + _detectionRangeBonus : input;
    }

    public Coroutine EnterStance()
    {
        return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(EnterAmbushStanceRoutine(false));
    }

    public Coroutine ExitStance()
    {
        return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(ExitAmbushStanceRoutine(false));
    }

    public void OnMyDetectorIsDetectingCellObject(CellObject cellObject, bool wasPreviouslyDetectedByPlayer, bool wasPreviouslyDetectedByMyDetector)
    {
        if (cellObject.Player.IsEnemy && cellObject is Unit)
        {
            Unit target = (Unit)cellObject;

            // An ambush needs the flag set, the target's occupancy type in the mask, and the same
            // occupancy type as this unit.
            if (_isInAmbushStance && EnumMask.Contains(_ambushableUnitMask, target.CurrentOccupancyType) && _unit.CurrentOccupancyType == target.CurrentOccupancyType)
            {
                // Try direct first
                if (_directCombat != null)
                {
                    // Direct combat is preferred, and the return keeps an indirect attack from
                    // also being queued. With ranges 1 and 2, an enemy at distance 1 gets a direct
                    // attack and one at distance 2 an indirect attack. Without a direct combat
                    // component, distance 1 also falls through to indirect.
                    if (target.Cell.Coordinate.DistanceTo(_unit.Cell.Coordinate) <= _directCombatAmbushRange)
                    {
                        SingletonBehaviour<CommandManager>.Instance.StartCoroutine(AmbushRoutine(target, true));
                        return;
                    }
                }
                // Then try indirect
                if (_indirectCombat != null)
                {
                    if (target.Cell.Coordinate.DistanceTo(_unit.Cell.Coordinate) <= _indirectCombatAmbushRange)
                    {
                        SingletonBehaviour<CommandManager>.Instance.StartCoroutine(AmbushRoutine(target, false));
                    }
                }
            }
        }
    }

    private IEnumerator AmbushRoutine(Unit targetUnit, bool direct)
    {
        // Spend all of the target's AP.
        targetUnit.InterruptAction();
			targetUnit.ConsumeTurn();

        if (direct)
        {
            // For a direct attack, the exit-stance command is queued ahead of the attack.
            if (_unit.IsInStance)
			{
				SingletonBehaviour<CommandManager>.Instance.AddCommand(new ExitStanceCommand(_unit), Unit.Player);
			}

            Debug.LogFormat("{0} DirectAttack from Ambush", name);
            SingletonBehaviour<CommandManager>.Instance.AddCommand(new TargetableUnitActionCommand(_directCombat, targetUnit), Unit.Player);
        }
        else
        {
            Debug.LogFormat("{0} IndirectAttack from Ambush", name);
            SingletonBehaviour<CommandManager>.Instance.AddCommand(new TargetableUnitActionCommand(_indirectCombat, targetUnit), Unit.Player);

			// Drop out of stance to perform action.
			if (_unit.IsInStance)
			{
				// The flag is cleared at once, so further detections do not start another ambush,
				// while the exit-stance command is queued after the attack.
				_isInAmbushStance = false;
				SingletonBehaviour<CommandManager>.Instance.AddCommand(new ExitStanceCommand(_unit), Unit.Player);
			}
        }

        // The event is raised once the commands are queued, before they run. The routine then
        // waits for the command manager to finish executing.
        Unit.Player.onUnitPerformedAmbush.Invoke(Unit);

        yield return SingletonBehaviour<CommandManager>.Instance.WaitForExecution();
    }

    /// <summary>
    /// Only the flag is cleared here. No exit routine runs, so the animation and omission source
    /// are left as they are.
    /// </summary>
    public void OnStored(UnitStorage storage)
    {
        _isInAmbushStance = false;
    }

    public void OnUnstored(Cell newCell)
    {
        _isInAmbushStance = false;
    }

    /// <summary>
    /// Explicit interface implementation that returns the component's object name.
    /// </summary>
    string IOmissionSource.name
    {
        get { return this.name; }
    }
}
