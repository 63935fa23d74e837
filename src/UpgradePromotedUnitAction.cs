/*
 * Replaces a fully promoted unit with a new prefab. The action becomes available only at maximum
 * rank. Execution fades the old unit out and waits for the fade. It then removes the unit and
 * waits a frame. Finally it spawns the prefab at the old position and starts its fade-in.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UnitPromotion))]
public class UpgradePromotedUnitAction : SelfTargetingUnitAction
{
    [Tooltip("The unit prefab that will be instanciated to replace this unit when it is fully promoted.")]
    [SerializeField]
    GameObject _newUnitPrefab;

    public override string GetTooltipText()
    {
        return "Promote to " + _newUnitPrefab.name;
    }

    public override bool CanBePerformedNow()
    {
        // The base availability check applies only once the unit is at maximum rank; otherwise the
        // action is never available.
        if (_unit.Promotion.IsMaximumRank)
        {
            return base.CanBePerformedNow();
        }
        else
        {
            return false;
        }
    }

    protected override IEnumerator ExecutionRoutine()
    {
        yield return SingletonBehaviour<FollowCamera>.Instance.View(transform.position, 0.5f);

        IVisibilityAnimator fadeOld = GetComponentInChildren<IVisibilityAnimator>();
        fadeOld.SetVisibility(false, SingletonBehaviour<CommandManager>.Instance.InstantExecution);
        while (fadeOld.IsRunning)
        {
            yield return null;
        }

        // The position is captured before Remove so the replacement spawns where the old unit
        // stood.
        Vector3 position = transform.position;

        Unit.Remove();
        // One frame passes between removal and spawning the replacement.
        yield return null;

        // Spawns with identity rotation, not the old unit's rotation.
        GameObject go = Instantiate(_newUnitPrefab, position, Quaternion.identity);
        IVisibilityAnimator fade = go.GetComponentInChildren<IVisibilityAnimator>();
        // The fade-in is started but not awaited; the routine ends immediately.
        fade.SetVisibility(true, SingletonBehaviour<CommandManager>.Instance.InstantExecution);
    }
}
