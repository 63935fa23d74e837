/*
 * Lets a unit deploy an observation post, a stance that adds _detectorRangeBonus to both detection
 * range and fog reveal range. Executing the action uses up the unit's action points and hands this
 * object to the unit's EnterStance. The enter and exit routines play optional ambush animations,
 * then flip _isInObservationStance, add or remove this as an omission source and invalidate the
 * detector. The flag is saved, and OnWasLoaded re-enters the stance through the unit.
 */
using System;
using System.Collections;
using UnityEngine;

public class ObservationPointAction : SelfTargetingUnitAction, IUnitStance, IOmissionSource, IDetectionRangeModifier, IFogRevealRangeModifier, ISavablePost, ISavable
{
    [Tooltip("Detector range increase this unit will receive when observing."), SerializeField, NotNegative]
    private int _detectorRangeBonus;

    [Tooltip("The terrain types that this unit can set up an observation post."), SerializeField, EnumMask]
    private TerrainType _observationTerrainMask = EnumMask.GetMask(TerrainType.Plains, TerrainType.Mountains);

    private Detector _detector;
    /// <summary>
    /// Only this flag is saved; the omission source and detector state are not.
    /// </summary>
    [SaveValue]
    private bool _isInObservationStance;
    private IAmbushAnimator _animator;

    public bool IsInObservationStance { get { return _isInObservationStance; } }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _detector = GetComponent<Detector>();
    }

    public void OnWasLoaded()
    {
        if (_isInObservationStance)
        {
            Unit.EnterStance(this);
        }
    }

    void Awake()
    {
        _animator = GetComponentInChildren<IAmbushAnimator>();
    }

    public override string GetTooltipText()
    {
        return "Deploy Observation Post\n(Increases detection range)";
    }

    public override bool CanBePerformedNow()
    {
        if (_unit.IsStored)
        {
            return false;
        }

        // The cost check applies only to human units that have action points, so other units skip
        // it.
        if (_unit.Player.IsHuman && _unit.HasActionPoints && !_unit.ActionPoints.CanSpendPoints(_actionPointCost))
        {
            return false;
        }

        // Can only observe from a valid terrain type on a cell without a structure
        return EnumMask.Contains(_observationTerrainMask, _unit.Cell.TerrainType) && !_unit.Cell.HasStructure;
    }

    protected override IEnumerator ExecutionRoutine()
    {
        // Deploying uses up every remaining point, not just _actionPointCost.
        if (Unit.HasActionPoints)
        {
            Unit.ActionPoints.ConsumeAllPoints();
        }
        yield return _unit.EnterStance(this);
    }

    private IEnumerator EnterAmbushStanceRoutine(bool immediate)
    {
        if (_animator != null)
        {
            yield return CommandManager.Instance.StartCoroutine(
                _animator.PlayEnterAmbushStanceAnimation(immediate || CommandManager.Instance.InstantExecution)
            );
        }

        // State changes only after the animation finishes, and the detector is invalidated last so
        // the range modifiers see the new flag.
        _isInObservationStance = true;
        _unit.AddOmissionSource(this);
        _detector.InvalidateDetection();
    }

    private IEnumerator ExitAmbushStanceRoutine(bool immediate)
    {
        // Unlike entering, exiting first points the follow camera at the unit.
        yield return FollowCamera.Instance.View(transform.position, 0.5f);

        if (_animator != null)
        {
            yield return CommandManager.Instance.StartCoroutine(
                _animator.PlayExitAmbushStanceAnimation(immediate || CommandManager.Instance.InstantExecution)
            );
        }

        _isInObservationStance = false;
        _unit.RemoveOmissionSource(this);

        _detector.InvalidateDetection();
    }

    public Coroutine EnterStance()
    {
        // Always non-immediate, and run on the CommandManager's coroutine host rather than this
        // component.
        return CommandManager.Instance.StartCoroutine(EnterAmbushStanceRoutine(false));
    }

    public Coroutine ExitStance()
    {
        return CommandManager.Instance.StartCoroutine(ExitAmbushStanceRoutine(false));
    }

    /// <summary>
    /// Example: input 5 with a bonus of 2 returns 7 in the stance, and 5 otherwise.
    /// </summary>
    public int ModifiyDetectionRange(int input)
    {
        if (_isInObservationStance)
        {
            return input + _detectorRangeBonus;
        }
        return input;
    }

    /// <summary>
    /// Uses the same bonus as detection range, so fog reveal grows by the same amount.
    /// </summary>
    public int ModifiyFogRevealRange(int input)
    {
        if (_isInObservationStance)
        {
            return input + _detectorRangeBonus;
        }
        return input;
    }

    /// <summary>
    /// Explicit implementation that exposes the Unity object's name through IOmissionSource.
    /// </summary>
    string IOmissionSource.name => base.name;
}
