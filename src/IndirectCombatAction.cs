/*
 * Lets a unit hit a unit or structure within a radius without moving, and settles the hit by a
 * random roll weighted by attacker against defender strength. Targeting runs through
 * GetCellsInRange and GetTargetAtCell, which filter by range, occupancy mask, structure mask,
 * action points, ammo and a once-per-turn flag; MouseOverInfo reuses that lookup to fill the
 * attack prompt. ExecutionRoutine turns the target into a concrete unit or structure, sets the
 * per-turn flag, spends one ammo and hands off to AttackRoutine. AttackRoutine rolls, plays
 * listeners and animation unless execution is instant, applies damage, then runs retreats.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IndirectCombatAction : RangedUnitAction, ICombatAction, ITurnListener, IMouseOverInfo, IRangedAttacker
{
    [Tooltip("The type of weapon used for indirect combat")]
    [SerializeField]
    public IndirectCombatType _indirectCombatType;

    /// <summary>
    /// May be null; every use is null-checked, so without an AmmoConsumer ammo neither blocks the
    /// action nor is spent.
    /// </summary>
    protected AmmoConsumer _ammoConsumer;

    [Tooltip("The occupancy types that this unit can attack with indirect combat.")]
    [EnumMaskAttribute]
    [SerializeField]
    OccupancyType _attackMask = (OccupancyType)EnumMask.Everything;

    /// <summary>
    /// Only consulted when the occupancy mask includes Ground, because CanAttackStructureNow
    /// requires Ground before checking the structure's type bit.
    /// </summary>
    [SerializeField]
    [BitField(typeof(StructureType))]
    int _structureAttackMask = BitField.Everything;

    [Tooltip("The number of cells in a radius around this unit that can be targeted by indirect combat.")]
    [MinValue(1)]
    [SerializeField]
    int _combatRange = 1;

    /// <summary>
    /// Raw attack strength; GetCombatStrength adds the scenario's enemy modifier for enemy-owned
    /// units.
    /// </summary>
    [Tooltip("The base combat strength of this unit in direct combat.")]
    [SerializeField]
    int _combatStrength = 1;

    /// <summary>
    /// Replaces _combatRange entirely while the unit is in a sand storm, so it can be smaller or
    /// larger than the normal range.
    /// </summary>
    [Tooltip("The number of cells in a radius around this unit that can be targeted by indirect combat during a storm.")]
    [MinValue(1)]
    [SerializeField]
    int _stormCombatRange = 1;

    protected IIndirectCombatAnimator _animator;
    protected RetreatAfterCombat _retreatAfterCombat;
    
    /// <summary>
    /// Limits the action to one attack per turn; set by ExecutionRoutine before any ammo or
    /// animation, cleared by both turn callbacks.
    /// </summary>
    bool _hasAttackedThisTurn;

    public override bool ShowButton
    {
        get
        {
            // Units without a move action never show this button, whatever the base class decides.
            if (_unit != null && !_unit.HasMoveAction)
            {
                return false;
            }
            return base.ShowButton;
        }
    }

    public OccupancyType AttackMask { get { return _attackMask; } }
    public virtual IndirectCombatType IndirectCombatType { get { return _indirectCombatType; } }

    public int CombatRange
    {
        get
        {
            // Evaluated on each call, so range checks use the storm state at the moment they run.
            if (_unit != null && _unit.InSandStorm)
            {
                return _stormCombatRange;
            }
            return _combatRange;
        }
    }

    public Sprite Icon { get { return Unit.PortraitIcon; } }
    public Unit AttackingUnit { get { return Unit; } }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        // Fetched at cell registration, while the animator is fetched in Start, so _animator is
        // null until Start has run.
        _ammoConsumer = GetComponent<AmmoConsumer>();
        _retreatAfterCombat = GetComponent<RetreatAfterCombat>();
    }

    void Start()
    {
        _animator = GetComponentInChildren<IIndirectCombatAnimator>();
    }

    #region ICombatAction implementation
    public float GetCombatStrength()
    {
        // With base strength 3 and an enemy modifier of 1, an enemy unit attacks at 4; other
        // players always get the base value.
        if (_unit.Player.IsEnemy && Scenario.HasInstance)
        {
            return _combatStrength + Scenario.Instance.EnemyCombatModifier;
        }
        else
        {
            return _combatStrength;
        }
    }

    #endregion

    public override string GetTooltipText()
    {
        return "Engage target from range";
    }

    public override bool CanBePerformedNow()
    {
        // An empty ammo supply blocks the action before the base checks run.
        if (_ammoConsumer != null && !_ammoConsumer.HasGoods)
        {
            return false;
        }

        return base.CanBePerformedNow() && !_hasAttackedThisTurn;
    }

    public override void GetCellsInRange(List<Cell> cells)
    {
        // Only candidate cells; which of them hold a valid target is decided per cell by
        // GetTargetAtCell.
        CellManager.Instance.GetCellsInRadius(cells, _unit.Cell, CombatRange);
    }

    public override ITargetable GetTargetAtCell(Cell cell)
    {
        // Range is rechecked here so a cell left outside the current range, for example after a
        // storm shrinks it, yields null.
        if (cell.Coordinate.DistanceTo(_unit.Cell.Coordinate) <= CombatRange)
        {
            ITargetable target = cell.GetAttackableTarget(_unit.Player, _attackMask);

            if (target != null)
            {
                if (target is Unit && CanAttackUnitNow(target as Unit))
                {
                    return target;
                }
                else if (target is Structure && CanAttackStructureNow(target as Structure))
                {
                    return target;
                }
            }
        }
        return null;
    }

    public bool CanAttackTargetNow(ITargetable target)
    {
        // A target that is not a CellObject is swapped for the first unit on its cell whose
        // occupancy type is in the mask, or else the cell's structure. If the cell has a ground
        // unit but none matches the mask, the target is kept, `as Structure` gives null and the
        // check returns false.
        if (target is CellObject == false)
        {
            Cell targetCell = target.GetCell();

            if (targetCell.HasUnit(OccupancyType.Ground))
            {
                List<Unit> units = targetCell.GetAllUnits();
                foreach (Unit unit in units)
                {
                    if (EnumMask.Contains(_attackMask, unit.CurrentOccupancyType))
                    {
                        target = unit;
                        break;
                    }
                }
            }
            else if (targetCell.HasStructure)
            {
                target = targetCell.Structure;
            }
        }

        return _unit.ActionPoints.HasAvailablePoints &&
            (target is Unit ? CanAttackUnitNow(target as Unit) : CanAttackStructureNow(target as Structure));
    }

    public virtual bool CanAttackStructureNow(Structure targetStructure)
    {
        if (targetStructure)
        {
            // Structures count as ground targets, so the mask must include Ground as well as the
            // structure's type bit.
            return EnumMask.Contains(_attackMask, OccupancyType.Ground)
                && _unit.ActionPoints.HasAvailablePoints
                && targetStructure.Cell.Coordinate.DistanceTo(_unit.Cell.Coordinate) <= CombatRange
                && BitField.Contains(_structureAttackMask, targetStructure.StructureType) && CanBePerformedNow();
        }
        return false;
    }

    public virtual bool CanAttackUnitNow(Unit targetUnit)
    {
        // A target without health is rejected before any range or mask test.
        if (!_unit.ActionPoints.HasAvailablePoints || !targetUnit.HasHealth)
        {
            return false;
        }

        return EnumMask.Contains(_attackMask, targetUnit.CurrentOccupancyType)
            && targetUnit.Cell.Coordinate.DistanceTo(_unit.Cell.Coordinate) <= CombatRange
            && CanBePerformedNow();
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        // Resolves the same first matching unit as CanAttackTargetNow; if none is found, the
        // original target must itself be a Structure or the routine throws.
        Unit targetUnit = null;
        
        if (target is Unit)
        {
            targetUnit = target as Unit;
        }
        else
        {
            Cell targetCell = target.GetCell();
            if (targetCell.HasUnit(OccupancyType.Ground))
            {
                List<Unit> units = targetCell.GetAllUnits();
                foreach (Unit unit in units)
                {
                    if (EnumMask.Contains(_attackMask, unit.CurrentOccupancyType))
                    {
                        targetUnit = unit;
                        break;
                    }
                }
            }
        }

        // Set before the target type is checked, so even a target that ends in the exception uses
        // up this turn's attack.
        _hasAttackedThisTurn = true;

        if (targetUnit != null)
        {
            if (_ammoConsumer != null)
            {
                _ammoConsumer.ConsumeGoods(1);
            }

            // Reveals the attacker to the owner of the target unit.
            RevealWhileAtLocation.TryAdd(_unit.Detectable, DetectionType.Combat, targetUnit.Player);

            // Go to the performing unit if necessary
            if (_unit.Player.IsEnemy)
            {
                // The camera moves only for enemy attackers.
                yield return GameCamera.Instance.GoTo(_unit.Cell.Position);
            }

            // The attack runs as a CommandManager coroutine and this routine waits for it to
            // finish.
            yield return CommandManager.Instance.StartCoroutine(AttackRoutine(targetUnit.Health, target));
        }
        else
        {
            Structure targetStructure = target as Structure;

            if (targetStructure != null)
            {
                if (_ammoConsumer != null)
                {
                    _ammoConsumer.ConsumeGoods(1);
                }

                RevealWhileAtLocation.TryAdd(_unit.Detectable, DetectionType.Combat, targetStructure.Player);

                // Go to the performing unit if necessary
                if (_unit.Player.IsEnemy)
                {
                    yield return GameCamera.Instance.GoTo(_unit.Cell.Position);
                }

                yield return CommandManager.Instance.StartCoroutine(AttackRoutine(targetStructure.Health, target));
            }
            else
            {
                throw new UnityException("Target is not a unit or a structure: " + target);
            }
        }
    }

    protected virtual IEnumerator AttackRoutine(Health targetHealth, ITargetable target)
    {
        UIManager.Instance.AttackPrompt.Clear();

        if (_unit.Player.IsHuman)
        {
            // Human attackers lose all remaining action points; other players keep theirs.
            _unit.ActionPoints.ConsumeAllPoints();
        }

        yield return FollowCamera.Instance.View(transform.position, 0.5f);

        IDefenderAction defender = targetHealth.GetComponent<IDefenderAction>();
        Unit targetUnit = targetHealth.Unit;

        // The outcome is rolled before the animation so the animation can be told whether the shot
        // hits.
        float combatChance = GetCombatChance(defender);
        bool victory = RandomUtils.Chance(combatChance);

        if (defender.CellObject.PlayerType == PlayerType.Human && _unit.HasDetectable)
        {
            RevealWhileAtLocation.TryAdd(_unit.Detectable, DetectionType.Combat, PlayerManager.Instance.HumanPlayer);
        }

        // Instant execution is chosen when a non-human attacker the human cannot detect fires on a
        // non-human defender; the listener calls and animation below are then skipped, but the
        // result still applies.
        CommandManager.Instance.SetInstantExecution(
            _unit.PlayerType != PlayerType.Human && _unit.HasDetectable
            && !_unit.Detectable.IsDetectedBy(PlayerType.Human)
            && defender.CellObject.PlayerType != PlayerType.Human);

        if (!CommandManager.Instance.InstantExecution)
        {
            List<ICombatListener> combatListeners = new List<ICombatListener>();
            GetComponents<ICombatListener>(combatListeners);

            // Listeners are told of the attack before the animation and of the hit after it; both
            // calls happen only outside instant execution.
            combatListeners.ForEach(c => c.OnIndirectCombatAction(_unit, targetHealth.CellObject));
           
            if (_animator != null)
            {
                yield return StartCoroutine(_animator.PlayIndirectAttackAnimation(this, target, victory));
            }

            combatListeners.ForEach(c => c.OnIndirectCombatActionHit(_unit, targetHealth.CellObject));
        }
        
        if (victory)
        {
            // The army that won the roll is passed first: the attacker on a hit, the defender on a
            // miss.
            History.Instance.LogEngagement(Unit.Army, defender.CellObject.Army);

            if (defender.CellObject is Unit)
            {
                _unit.Player.OnEnemyDefeated(defender.CellObject as Unit, this);
            }

            // A successful hit always deals exactly one point of damage.
            yield return targetHealth.TakeHit(1, Unit);
        }
        else
        {
            History.Instance.LogEngagement(defender.CellObject.Army, Unit.Army);
        }

        // Apply retreat mechanic if available.
        if (_retreatAfterCombat != null)
        {
            // The attacker's retreat runs before the target's.
            yield return _retreatAfterCombat.TryRetreat(_unit);
        }

        // Attacking unit will always retreat first.
        if (targetUnit != null && targetUnit.IsAlive && targetHealth.IsAlive)
        {
            RetreatAfterCombat targetRetreatBehaviour = targetUnit.GetComponent<RetreatAfterCombat>();
            if (targetRetreatBehaviour != null)
            {
                yield return targetRetreatBehaviour.TryRetreat(_unit);
            }
        }
    }

    public float GetCombatChance(IDefenderAction defender)
    {
        // The debug modes only decide fights where one side is human; two non-human sides fall
        // through to the normal odds. GodMode is checked first, so it wins if both are set.
        if (DebugOptions.GodMode)
        {
            if (_unit.Player.IsHuman)
            {
                return 1f;
            }
            else if (defender.CellObject.Player.IsHuman)
            {
                return 0f;
            }
        }
        else if (DebugOptions.WimpMode)
        {
            if (_unit.Player.IsHuman)
            {
                return 0f;
            }
            else if (defender.CellObject.Player.IsHuman)
            {
                return 1f;
            }
        }

        float attackStrength = GetCombatStrength();
        float defenceStrength = defender.GetCombatStrength();

        // Apply unit modifiers.
        if (defender.CombatStrengthModifiers != null)
        {
            for (int i = 0; i < defender.CombatStrengthModifiers.Count; i++)
            {
                // Modifiers apply in list order, each to the previous result; the attacker's
                // strength gets no modifiers here.
                defenceStrength = defender.CombatStrengthModifiers[i].ModifyCombatStrength(defenceStrength);
            }
        }

        // Checked before attack strength, so a defender at zero or below always loses, even to an
        // attacker at zero.
        if (defenceStrength <= 0)
        {
            return 1f;
        }

        if (attackStrength <= 0)
        {
            return 0f;
        }

        // Attack 3 against defence 1 gives 3 / (3 + 1) = 0.75.
        return Mathf.Clamp01(attackStrength / (attackStrength + defenceStrength));
    }

#region ITurnListener implementation
    public void OnTurnStart()
    {
        // Cleared at both turn start and turn end so the flag never carries over into the next
        // turn.
        _hasAttackedThisTurn = false;
    }

    public void OnTurnEnd()
    {
        _hasAttackedThisTurn = false;
    }
#endregion

    public override void OnDeselect()
    {
        base.OnDeselect();
        UIManager.Instance.AttackPrompt.Clear();
	}

#region IMouseOverInfo implementation
    public void MouseOverInfo(Cell targetCell)
    {
        ITargetable target = GetTargetAtCell(targetCell);
        // GetTargetAtCell only returns a Unit, a Structure or null, so the else branch covers the
        // no-target case.
        if (target is Unit || target is Structure)
        {
            IDefenderAction defender = (target as CellObject).GetComponent<IDefenderAction>();
            // A target without an IDefenderAction leaves the prompt as it was.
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
#endregion
}
