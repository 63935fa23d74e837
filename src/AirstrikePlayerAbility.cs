/*
 * Implements a player airstrike ability. HighlightCells marks enemy units that the human player
 * can see and that pass HasValidTarget. Execution spawns an aircraft effect at the target's cell
 * and waits for it to finish. It then rolls a hit chance from this ability's strength against the
 * target's direct-combat strength, and a hit kills the target. A target still alive afterwards may
 * retreat.
 */
using UnityEngine;
using System.Collections;

public class AirstrikePlayerAbility : PlayerAbility, IMouseOverInfo, IRangedAttacker
{
    [SerializeField, Tooltip("The base combat strength of this unit in direct combat.")]
    private int _combatStrength = 1;

	public Unit AttackingUnit {get {return null;}}

	public override void HighlightCells()
    {
        var targets = SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.AllUnits;

        for (int i = 0; i < targets.Count; i++)
		{
			var targetCell = targets[i].Cell;
			// A unit with no detection component is always shown; otherwise it is shown only if
			// the human player has detected it.
			if(!targets[i].HasDetectable || targets[i].Detectable.IsDetectedBy(PlayerType.Human))
			{
                if (HasValidTarget(targetCell))
                {
					SingletonBehaviour<GameCamera>.Instance.HighlightWorld.AddMarker(targetCell, CellMarkerType.Attack);
				}
			}
		}
    }

    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
		return targetCell.GetAttackableUnit(SingletonBehaviour<PlayerManager>.Instance.HumanPlayer, (OccupancyType)EnumMask.Everything);
    }

	/// <summary>
	/// The chance is the attacker's share of the combined strength: attacker 1 against defender 3
	/// gives 1 / (1 + 3) = 0.25. A defender with no DirectCombatAction is always hit.
	/// </summary>
	public static float GetCombatChance(float attackerStrength, IDefenderAction defender)
	{
		if(DebugOptions.GodMode) {
			return 1f;
		}
		var targetCombat = defender.CellObject.GetComponent<DirectCombatAction>();
		if(targetCombat != null)
		{
            return Mathf.Clamp01(attackerStrength / (attackerStrength + targetCombat.GetCombatStrength()));
		}
		return 1f;
	}

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        bool wait = true;

		var airsupport = ObjectFactory.Prefetch("F16").Spawn().Position(target.GetCell().Position).GetComponent<AirSupport>();
        // The callback runs when the aircraft effect ends, which releases the wait loop below.
        airsupport.onEffectComplete = delegate()
        {
            wait = false;
        };

        // With instant execution the kill is resolved at once, without waiting for the effect.
        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
        {
            while (wait)
            {
                yield return null;
            }
        }

		var targetUnit = target as Unit;

        if (targetUnit != null && targetUnit.HasHealth)
        {
            var defender = targetUnit.GetComponent<IDefenderAction>();
            var combatRoll = GetCombatChance(_combatStrength, defender);

            // Inside a scenario, the roll is recomputed with the scenario's airstrike modifier
            // added to the base strength.
            if (Scenario.HasInstance)
            {
                combatRoll = GetCombatChance(_combatStrength + Scenario.Instance.AirstrikeAttackPowerModifier, defender);
            }

            var victory = RandomUtils.Chance(combatRoll);

            if (victory)
            {
	            Debug.Log("Airstrike Player Hit");
                CellObject attacker = null;
                // The kill is credited to the headquarters structure when the player has one, and
                // to no attacker otherwise.
                if (this.Player is A11HumanPlayer && ((this.Player as A11HumanPlayer).Headquaters != null))
                {
                    attacker = (this.Player as A11HumanPlayer).Headquaters.Structure;
                }

				yield return targetUnit.Health.Kill(attacker);
                this.Player.onAirstrikeKill.Invoke(targetUnit);
            }
            else
            {
                Debug.Log("Airstrike Player Miss");
	        }

			// Both alive flags must hold, so retreat is tried after a miss or after a kill that
			// did not take.
			if (targetUnit.IsAlive &&
				targetUnit.Health.IsAlive)
			{
				var targetRetreatBehaviour = targetUnit.GetComponent<RetreatAfterCombat>();
				if (targetRetreatBehaviour != null)
				{
					yield return targetRetreatBehaviour.TryRetreat(null);
				}
			}
		}
    }


    public void MouseOverInfo(Cell targetCell)
    {
        var target = GetTargetAtCell(targetCell);
        if (target is Unit || target is Structure)
        {
            var defender = (target as CellObject).GetComponent<IDefenderAction>();
            if (defender != null)
	        {
                UIManager.Instance.AttackPrompt.Set(this, defender);
	        }
        }
        else
	    {
            UIManager.Instance.AttackPrompt.Clear();
	    }
    }

	/// <summary>
	/// This overload always adds the scenario modifier, so it needs a Scenario instance to exist.
	/// </summary>
	public float GetCombatChance(IDefenderAction defender)
	{
		return GetCombatChance((float)(_combatStrength + Scenario.Instance.AirstrikeAttackPowerModifier), defender);
	}
}
