/*
 * Indirect attack that only targets units whose category is in the mask and never targets
 * structures. It rolls once against the target's direct-combat component and plays the animation
 * unless execution is instant. On success it applies a single hit, or an outright kill for
 * militia, and raises the player's snipe event. A target that survives may then retreat.
 */
using UnityEngine;
using System;
using System.Collections;

public class SnipeAction : IndirectCombatAction {
    [SerializeField, EnumMask]
    UnitCategory _canAttackCategoryMask = 0;

    public override bool CanAttackUnitNow(Unit targetUnit) {
        if (!_canAttackCategoryMask.Contains(targetUnit.UnitCategory)) {
            return false;
        }
        return base.CanAttackUnitNow(targetUnit);
    }

    public override bool CanAttackStructureNow(Structure targetStructure) {
        return false;
    }

    protected override IEnumerator AttackRoutine(Health targetHealth, ITargetable target) {
        Unit targetUnit = target as Unit;

        DirectCombatAction defender;
        // Targets without a DirectCombatAction get no roll, animation or damage.
        if (targetUnit.TryGetComponent<DirectCombatAction>(out defender)) {
            bool victory = RandomUtils.Chance(GetCombatChance(defender));
            

            // Play animation
            if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution) {
                yield return StartCoroutine(_animator.PlayIndirectAttackAnimation(this, target, victory));
            }
            
            if (victory) {
                if (targetUnit.Army == ArmyType.Militia) {
                    // Kill regardless of health
                    yield return targetUnit.Health.Kill(Unit);
                }
                else {
                    yield return targetUnit.Health.TakeHit(1, Unit);
                }
                Unit.Player.onUnitPerformedSnipe.Invoke(Unit);
            }

            // Retreat is tried whether or not the snipe succeeded, as long as the target is still
            // alive.
            if (targetUnit.Health.IsAlive && targetUnit.TryGetComponent(out RetreatAfterCombat defenderRetreat)) {
                yield return defenderRetreat.TryRetreat(Unit);
            }
        }
    }
}
