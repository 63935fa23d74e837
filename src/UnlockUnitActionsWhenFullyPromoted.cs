/*
 * Keeps the listed unit actions locked until the unit's UnitPromotion component reports maximum
 * rank. PreCellRegistration caches that component, and IsActionUnlocked needs it: before that
 * call, every action reads as locked. LocksAction only checks whether an action is in the list,
 * whatever the rank.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(UnitPromotion))]
[DisallowMultipleComponent]
public class UnlockUnitActionsWhenFullyPromoted : UnitBehaviour
{
    [Tooltip("List of unit actions that will be locked until this unit has reached its maximum promotion rank.")]
    [SerializeField]
    private UnitAction[] _lockedUnitActions;

    private UnitPromotion _promotion;

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        _promotion = GetComponent<UnitPromotion>();
    }

    public bool LocksAction(UnitAction action)
    {
        for (int a = 0; a < _lockedUnitActions.Length; a++)
        {
            if (_lockedUnitActions[a] == action)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsActionUnlocked(UnitAction action)
    {
        if(_promotion == null)
        {
            return false;
        }

        if (_promotion.IsMaximumRank)
        {
            return true;
        }

        // Below maximum rank, an action is unlocked unless it is in the list, so an unlisted
        // action stays usable at the lowest rank.
        for (int a = 0; a < _lockedUnitActions.Length; a++)
        {
            if (_lockedUnitActions[a] == action)
            {
                return false;
            }
        }

        return true;
    }
}
