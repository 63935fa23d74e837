/*
 * Lets a unit order an airstrike on a cell within a fixed radius, offered only in the
 * observation-point stance and only while the scenario reports an airstrike available. The
 * execution coroutine plays a voice line and a flyby sound, then spawns an air support object at
 * the target cell and waits for its effect-start callback. It then plays the strike sound, uses up
 * the scenario's airstrike and, if the target is a unit with health, rolls a hit chance from this
 * action's combat strength against the defender. On a hit it kills the unit and raises the
 * player's airstrike-kill event, and a unit still alive afterwards may retreat. Mouse-over sets or
 * clears the UI attack prompt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class AirstrikeAction : RangedUnitAction, IMouseOverInfo, IRangedAttacker
{
    [Tooltip("The number of cells in a radius around the unit that an airstrike can be targeted to.")]
    [SerializeField, MinValue(1)]
    private int _attackRadius = 0;

    [Tooltip("The base combat strength of this unit in direct combat.")]
    [SerializeField]
    private int _combatStrength = 1;

    public Sprite Icon
    {
        get { return _icon; }
    }

    public Unit AttackingUnit { get { return null; } }

    public override string GetTooltipText()
    {
        return "Order an A10 Warthog strike on a nearby target";
    }

    public override bool ShowInStance(IUnitStance stance)
    {
        return stance.IsTypeOf<ObservationPointAction>();
    }

    public override string GetCommandIssuedSoundCue(ITargetable target)
    {
        return null;
    }

    public override bool CanBePerformedNow()
    {
        return base.CanBePerformedNow() && SingletonBehaviour<Scenario>.Instance.AirstrikeAvailable;
    }

    public override void GetCellsInRange(List<Cell> cells)
    {
        SingletonBehaviour<CellManager>.Instance.GetCellsInRadius(cells, _unit.Cell, _attackRadius, false);
    }

    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
        // Targets outside the radius give null. Inside it, the Everything mask lets a unit of any
        // occupancy type be picked.
        if (targetCell.Coordinate.DistanceTo(_unit.Cell.Coordinate) <= _attackRadius)
        {
            return targetCell.GetAttackableUnit(_unit.Player, (OccupancyType)EnumMask.Everything);
        }

        return null;
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        VoiceOverManager.PushVO("Bark_Airstrike_Ordered");
        yield return new WaitForSeconds(1f);

        Debug.Log("===================== Airstrike Action");

        SoundFactoryHandle handle = SoundFactory.Prefetch("SFX_Warthog_Flyby").Play();
        yield return new WaitForSeconds(0.5f);

        bool wait = true;

        AirSupport airsupport = ObjectFactory.Prefetch("Warthog").Spawn().Position(target.GetCell().Position).GetComponent<AirSupport>();
        // The spawned object calls this callback when its effect starts, which ends the first wait
        // loop below.
        airsupport.onEffectStart = () =>
        {
            wait = false;
        };

        SingletonBehaviour<FollowCamera>.Instance.View(transform.position, 0.5f);

        float duration = handle.instance.length * 0.5f;

        // Wait until strike time
        if (SingletonBehaviour<CommandManager>.Instance.InstantExecution == false)
            while (wait)
                yield return null;

        handle = SoundFactory.Prefetch("SFX_Warthog_Airstrike").Play();

        duration = handle.instance.length * 0.5f;

        // Stops at whichever comes first: the strike sound reaching half its normalized time, or
        // half its clip length passing in unscaled time. For example, a 4 s clip waits at most
        // about 2 s.
        if (SingletonBehaviour<CommandManager>.Instance.InstantExecution == false)
            while (handle.instance.normalizedTime < 0.5f && !Reduce(ref duration))
                yield return null;

        // The airstrike is used up before the roll, so a miss or a target that is not a unit still
        // spends it.
        SingletonBehaviour<Scenario>.Instance.UseAirstrike();

        Unit unit = target as Unit;
        if (unit != null && unit.HasHealth)
        {
            var defender = unit.GetComponent<IDefenderAction>();

            float chance = GetCombatChance(defender);
            bool victory = RandomUtils.Chance(chance);

            if (victory)
            {
                Debug.Log("Airstrike Hit");
                yield return unit.Health.Kill(_unit);

                // Notify
                Unit.Player.onAirstrikeKill.Invoke(unit);
            }
            else
            {
                Debug.Log("Airstrike Miss");
            }

            // Perform retreat if possible
            if (unit.IsAlive && unit.Health.IsAlive)
            {
                var targetRetreatBehaviour = unit.GetComponent<RetreatAfterCombat>();
                if (targetRetreatBehaviour != null)
                {
                    yield return targetRetreatBehaviour.TryRetreat(_unit);
                }
            }
        }
    }

    /// <summary>
    /// Subtracts unscaled frame time, so a changed time scale does not stretch the wait. It returns
    /// true once the remainder drops below zero: 1.0 s at 0.016 s per frame becomes negative on the
    /// 63rd call.
    /// </summary>
    static public bool Reduce(ref float duration)
    {
        return (duration -= Time.unscaledDeltaTime) < 0;
    }

    public void MouseOverInfo(Cell targetCell)
    {
        ITargetable target = GetTargetAtCell(targetCell);
        // A unit or structure without an IDefenderAction neither sets nor clears the prompt. Only
        // other targets, or null, clear it.
        if (target is Unit || target is Structure)
        {
            var combat = ((CellObject)target).GetComponent<IDefenderAction>();
            if (combat != null)
                SingletonBehaviour<UIManager>.Instance.AttackPrompt.Set(this, combat);
        }
        else
        {
            SingletonBehaviour<UIManager>.Instance.AttackPrompt.Clear();
        }
    }

    public float GetCombatChance(IDefenderAction defender)
    {
        return AirstrikePlayerAbility.GetCombatChance(_combatStrength, defender);
	}
}
