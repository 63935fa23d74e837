/*
 * Clears mines within a radius of the unit. Execution pans the camera to the unit and may start a
 * sweep animation. It then spawns a sweep effect sized to the radius and waits for the effect to
 * signal its reveal. After that it disarms each mine found in turn, and finally waits for the
 * effect to stop pinging.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MineSweepAction : SelfTargetingUnitAction
{
    [Tooltip("The number of cells in a radius around this unit that wil be cleared of mines.")]
    [MinValue(1)]
    [SerializeField]
    int _sweepRadius;

    IMineSweepAnimator _animator;

    /// <summary>
    /// Reused buffer passed to GetCellsInRadius on each execution instead of allocating a new list.
    /// </summary>
    List<Cell> _nearbyCells = new List<Cell>();

    void Start()
    {
        _animator = GetComponentInChildren<IMineSweepAnimator>();
    }

    public override string GetTooltipText()
    {
        return "Sweep the area for nearby IEDs";
    }

    public override string GetCommandIssuedSoundCue(ITargetable target)
    {
        return "Bark_MineSweep_Ordered";
    }

    public override bool CanBePerformedNow()
    {
        // A unit that tracks action points is blocked when it has none available; a unit without
        // action points skips this check.
        if(_unit.HasActionPoints && !_unit.ActionPoints.HasAvailablePoints)
        {
            return false;
        }

        return base.CanBePerformedNow();
    }

    protected override IEnumerator ExecutionRoutine()
    {
        // Focus on the unit first.
        yield return FollowCamera.Instance.View(transform.position, 0.5f);

        if(!CommandManager.Instance.InstantExecution && _animator != null)
        {
            // Started on the CommandManager and not awaited, so the animation plays alongside the
            // effect.
            CommandManager.Instance.StartCoroutine(_animator.PlayMineSweepAnimation());
        }

        // Cleared by the effect's OnRevealMines listener; the loop below polls it once per frame,
        // so disarming starts only after the reveal.
        bool wait = true;
        MineSweeperEffect effect = ObjectFactory.Prefetch("MineSweepEffect").Position(transform.position)
            .Action<MineSweeperEffect>(e =>
                {
                    e.SetRadius(_sweepRadius);
                })
            .Spawn().GetComponent<MineSweeperEffect>();
        effect.OnRevealMines.AddListener(() =>
        {
            wait = false;
        });

        while(wait)
        {
            yield return null;
        }

        CellManager.Instance.GetCellsInRadius(_nearbyCells, _unit.Cell, _sweepRadius, false);

        // Controllable speed.
        for(int i = 0; i < _nearbyCells.Count; i ++)
        {
            Mine mine = _nearbyCells[i].Mine;
            if (mine != null)
            {
                // Mines are disarmed one at a time, with a 0.1 second pause after each.
                yield return mine.Disarm();
                yield return new WaitForSeconds(0.1f);
            }
        }

        while(effect.IsPinging)
        {
            yield return null;
        }
    }
}
