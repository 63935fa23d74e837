/*
 * Lets a structure defend through its strongest garrisoned unit: health, combatant, modifiers and
 * combat strength all come from that unit's DirectCombatAction. The garrison is found lazily and
 * cached on first use. It is the structure's own garrison, or else the garrison of the forward
 * operating base linked through an FOBExtension. With no armed garrisoned unit, Health falls back
 * to the structure's own Health component and the combat strength is 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DefensibleStructure : StructureBehaviour, IDefenderAction
{
    private Garrison _garrison;

    /// <summary>
    /// Reused buffer, cleared and refilled on each search.
    /// </summary>
    private List<DirectCombatAction> _combatActions = new List<DirectCombatAction>();

    public CellObject CellObject
    {
        get { return _structure; }
    }

    public Health Health
    {
        get
        {
            DirectCombatAction strongestCombatAction = null;

            if (TryGetStrongestGarrisonedUnit(out strongestCombatAction))
            {
                return strongestCombatAction.Unit.Health;
            }
            else
            {
                // No armed unit is garrisoned, so the structure's own Health component is used.
                return GetComponent<Health>();
            }
        }
    }

    public DirectCombatAction Combatant
    {
        get
        {
            DirectCombatAction result = null;

            TryGetStrongestGarrisonedUnit(out result);

            return result;
        }
    }

    public List<ICombatStrengthModifier> CombatStrengthModifiers
    {
        get
        {
            // Each read of Combatant runs the full garrison search again.
            if (Combatant != null)
            {
                return Combatant.CombatStrengthModifiers;
            }

            return null;
        }
    }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();
    }

    private bool TryGetStrongestGarrisonedUnit(out DirectCombatAction combatAction)
    {
        // Only the first successful lookup is cached. Until a garrison is found, the lookup is
        // retried on every call.
        if (_garrison == null)
        {
            if (Structure.HasGarrison)
            {
                _garrison = Structure.Garrison;
            }
            else
            {
                FOBExtension extension = null;

                if (Structure.TryGetComponent(out extension) && (extension.ForwardOperatingBase != null ) &&
                    extension.ForwardOperatingBase.Structure.HasGarrison)
                {
                    _garrison = extension.ForwardOperatingBase.Structure.Garrison;
                }
            }
        }

        if (_garrison == null)
        {
            combatAction = null;

            return false;
        }

        DirectCombatAction directCombatAction = null;

        _combatActions.Clear();

        // Only stored units that have a DirectCombatAction can be combatants.
        foreach (Unit unit in _garrison.StoredUnits)
        {
            if (unit.TryGetComponent(out directCombatAction))
            {
                _combatActions.Add(directCombatAction);
            }
        }

        if (_combatActions.Count == 0)
        {
            combatAction = null;

            return false;
        }

        // After sorting, index 0 holds the strongest combatant.
        _combatActions.Sort(SortCombatants);

        combatAction = _combatActions[0];

        return combatAction != null;
    }

    private Int32 SortCombatants(DirectCombatAction actionA, DirectCombatAction actionB)
    {
        // Compares B to A, so the order is descending. With strengths 5 and 8, the unit with 8
        // comes first.
        int result = actionB.CombatStrength.CompareTo(actionA.CombatStrength);

        if (result == 0)
        {
            // Ties go to higher current health: two units of strength 5 with health 3 and 7 order
            // the 7 first. The tie stays at 0 if either unit lacks health.
            if (actionA.Unit.HasHealth && actionB.Unit.HasHealth)
            {
                return actionB.Unit.Health.CurrentHealth.CompareTo(actionA.Unit.Health.CurrentHealth);
            }
        }

        return result;
    }

    public float GetCombatStrength()
    {
        DirectCombatAction combatant;

        if (TryGetStrongestGarrisonedUnit(out combatant))
        {
            return combatant.CombatStrength;
        }

        return 0;
    }
}
