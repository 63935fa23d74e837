using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for unit actions that wish to engage the enemy in direct combat.
/// </summary>
public class DirectCombatAction : PathedUnitAction, ICombatAction, IDefenderAction, ITurnListener, IRangedAttacker
{
    // PUBLIC FIELDS

    /// <summary>
    /// Affects what occupancy types can be attacked (direct combat) with this unit.
    /// </summary>
    [Tooltip("Affects what occupancy types can be attacked (direct combat) with this unit.")]
    [SerializeField, EnumMask]
    private OccupancyType _attackMask = (OccupancyType)EnumMask.Everything;

    /// <summary>
    /// The base combat strength of this unit in direct combat.
    /// </summary>
    [Tooltip("The base combat strength of this unit in direct combat.")]
    [SerializeField]
    private int _combatStrength = 1;

    [SerializeField, BitField(typeof(StructureType))]
    private int _structureAttackMask;

    // PRIVATE MEMBERS
    
    private IDirectCombatAnimator _animator;
    private List<ICombatStrengthModifier> _combatStrengthModifiers = new List<ICombatStrengthModifier>();
    private RetreatAfterCombat _retreatAfterCombat;

    /// <summary>
    /// Whether the unit has already attacked this turn.
    /// </summary>
    private bool _hasAttackedThisTurn = false;

    /// <summary>
    /// Gets whether or not this action should create and add a button for the unit to perform this action.
    /// </summary>
    public override bool ShowButton
    {
        get { return false; }
    }

    /// <summary>
    /// Gets the cell object that is the target of the attack and may be required to defend.
    /// </summary>
    public CellObject CellObject
    {
        get { return _unit; }
    }

    /// <summary>
    /// Gets the Health script to be affected by this attack.
    /// </summary>
    public Health Health
    {
        get { return _unit.Health; }
    }

    /// <summary>
    /// Gets the unit action to be associated with the attack and defense.
    /// </summary>
    public DirectCombatAction Combatant
    {
        get { return this; }
    }

    /// <summary>
    /// Gets the icon of the ICombatAction (should map to an enemy marker if appropriate).
    /// </summary>
    public Sprite Icon
    {
        get { return Unit.PortraitIcon; }
    }

    /// <summary>
    /// Gets the unit that is responsible for doing the attack (or null if the action was not started by a unit).
    /// </summary>
    public Unit AttackingUnit
    {
        get { return Unit; }
    }

    /// <summary>
    /// Gets the EnumMask specifying which occupancy types are affected by the attack.
    /// </summary>
    public OccupancyType AttackMask
    {
        get { return _attackMask; }
    }

    /// <summary>
    /// Gets the base combat strength of the unit in direct combat.
    /// </summary>
    public int CombatStrength
    {
        get { return _combatStrength; }
    }

    /// <summary>
    /// Gets the list of ICombatStrengthModifier's that are providing bonuses for this unit (or null
    /// if there are no modifiers).
    /// </summary>
    public List<ICombatStrengthModifier> CombatStrengthModifiers
    {
        get { return _combatStrengthModifiers; }
    }

    /// <summary>
    /// Called by the CellObject after it has been assigned to a cell before it happens
    /// physically in the world. This is where CellObjects can obtain references to required
    /// components implementing ICellObjectScripts and CellObjectOptions before any logic
    /// is activated.
    /// </summary>
    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        GetComponents(_combatStrengthModifiers);
        _retreatAfterCombat = GetComponent<RetreatAfterCombat>();
    }

    /// <summary>
    /// Gets whether or not the action can be performed from adjacent cells.
    /// This is hardcoded to true because we don't use adjacent cells in direct combat.
    /// </summary>
    /// <param name="cell">The cell to test.</param>
    /// <returns>A value indicating whether or not the action can be performed from adjacent cells.</returns>
    public override bool CanPerformFromAdjacentCells(Cell cell)
    {
        return true;
    }

    void Start()
    {
        _animator = GetComponentInChildren<IDirectCombatAnimator>();
    }

    /// <summary>
    /// Gets the tooltip text to display when hovering over the UI button for this action.
    /// </summary>
    /// <returns>The requested text.</returns>
    public override string GetTooltipText()
    {
        return "Engage the target directly";
    }

    /// <summary>
    /// Gets the (pure) combat strength of the unit in this certain DirectCombatAction (that combat 
    /// strength modifiers need to modify further).
    /// </summary>
    /// <returns>The pure combat strength of this DirectCombatAction</returns>
    public float GetCombatStrength()
    {
        if (_unit.Player.IsEnemy && SingletonBehaviour<Scenario>.HasInstance)
        {
            return _combatStrength + SingletonBehaviour<Scenario>.Instance.EnemyCombatModifier;
        }
        return _combatStrength;
    }

    /// <summary>
    /// Gets whether the action can be performed by the unit at this moment in time.
    /// </summary>
    /// <returns>A value indicating whether or not the action can be performed.</returns>
    public override bool CanBePerformedNow()
    {
        return base.CanBePerformedNow() && !_hasAttackedThisTurn;
    }

    /// <summary>
    /// Gets whether the unit can attack the specified unit.
    /// </summary>
    /// <param name="unit">The unit to attack.</param>
    /// <returns>The requested value.</returns>
    public bool CanAttackUnit(Unit unit)
    {
        return _attackMask.Contains(unit.CurrentOccupancyType);
    }

    /// <summary>
    /// Gets whether the unit can attack the specified structure.
    /// </summary>
    /// <param name="structure">The structure to attack.</param>
    /// <returns>The requested value.</returns>
    public bool CanAttackStructure(Structure structure)
    {
        return _structureAttackMask.Contains(structure.StructureType) && structure.HasHealth && structure.PlayerType.IsOpponentOf(Unit.PlayerType);
    }

    /// <summary>
    /// Gets the combat chance for this combat action against the defender. This is a chance between 0 and 1, 
    /// where 0 means absolutely no chance 'this' unit will win, and 1 means certain victory.
    /// </summary>
    /// <param name="defender">The defender involved in the potential combat.</param>
    /// <returns>A chance between 0 and 1, where 0 is certain defeat, and 1 is guaranteed victory.</returns>
    public float GetCombatChance(IDefenderAction defender)
    {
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

        float unitCombatStrength = GetCombatStrength();
        float defenderCombatStrength = defender.GetCombatStrength();

        // Apply modifiers
        if (_combatStrengthModifiers != null)
        {
            for (int i = 0; i < _combatStrengthModifiers.Count; i++)
            {
                unitCombatStrength = _combatStrengthModifiers[i].ModifyCombatStrength(unitCombatStrength);
            }
        }
        if (defender.CombatStrengthModifiers != null)
        {
            for (int i = 0; i < defender.CombatStrengthModifiers.Count; i++)
            {
                defenderCombatStrength = defender.CombatStrengthModifiers[i].ModifyCombatStrength(defenderCombatStrength);
            }
        }

        if (defenderCombatStrength <= 0)
        {
            return 1;
        }
        if (unitCombatStrength <= 0)
        {
            return 0;
        }

        return Mathf.Clamp01(unitCombatStrength / (unitCombatStrength + defenderCombatStrength));
    }

    /// <summary>
    /// The execution of the main logic of the unit action.
    /// </summary>
    /// <param name="target">The target of the action.</param>
    /// <returns>The IEnumerator performing the execution.</returns>
    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        if (target.GetCell().Coordinate.DistanceTo(_unit.Cell.Coordinate) > 1)
        {
            yield break;
        }

        CellObject targetObject = null;
        if (target is CellObject)
        {
            targetObject = target as CellObject;
        }
        else
        {
            Cell cell = target.GetCell();
            if (cell.HasUnit(OccupancyType.Ground))
            {
                List<Unit> units = cell.GetAllUnits();
                foreach (Unit unit in units)
                {
                    if (CanAttackUnit(unit))
                    {
                        targetObject = unit;
                        break;
                    }
                }
            }
            else if (cell.HasStructure)
            {
                targetObject = cell.Structure;
            }
        }

        if (targetObject != null && targetObject.HasHealth)
        {
            if (_unit.Player.IsEnemy)
            {
                yield return SingletonBehaviour<GameCamera>.Instance.GoTo(_unit.Cell.Position, false);
            }

            if (_unit.ActionPoints.HasAvailablePoints)
            {
                yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(AttackRoutine(targetObject.GetComponent<IDefenderAction>()));
            }
            
            yield break;
        }

        Debug.LogWarningFormat("Target is not a unit or a structure: {0}", target);
    }

    public override ITargetable GetTargetAtCell(Cell cell)
    {
        if (!_unit.ActionPoints.HasAvailablePoints)
        {
            return null;
        }

        var target = cell.GetAttackableTarget(_unit.Player, _attackMask);
        if (target is Structure)
        {
            return _structureAttackMask.Contains((target as Structure).StructureType) ? target : null;
        }

        return target;
    }

    private IEnumerator AttackRoutine(IDefenderAction defender)
    {
        CellObject defenderObject = defender.CellObject;
        Unit.AI.CancelCurrentMission();
        RetreatAfterCombat defenderRetreat = defenderObject.GetComponent<RetreatAfterCombat>();

        // Differentiate between unit attacks and structure attacks
        DirectCombatAction defenderCombatant = defender.Combatant;
        IDirectCombatAnimator defenderAnimator = null;

        if (defenderCombatant != null)
        {
            defenderCombatant.Unit.AI.CancelCurrentMission();
            defenderAnimator = defenderCombatant.GetComponentInChildren<IDirectCombatAnimator>();
            defenderCombatant._hasAttackedThisTurn = true;
        }

        bool defenderCombatantWasGarrisonned = false;

        RevealWhileAtLocation.TryAdd(_unit.Detectable, DetectionType.Combat, defenderObject.Player);

        bool victory = RandomUtils.Chance(GetCombatChance(defender));

        if (victory)
        {
            History.Instance.LogEngagement(Unit.Army, defender.CellObject.Army);
        }
        else
        {
            History.Instance.LogEngagement(defender.CellObject.Army, Unit.Army);
        }
        _hasAttackedThisTurn = true;

        yield return SingletonBehaviour<FollowCamera>.Instance.View(transform.position, 0.2f);

        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
        {
            List<ICombatListener> combatListeners = new List<ICombatListener>();
            GetComponents<ICombatListener>(combatListeners);

            // Allow animation events to set (structure or unit) victory mask.
            if (_animator != null)
            {
                combatListeners.ForEach(c => c.OnDirectCombatAction(_unit, defenderObject));

                if (defenderAnimator != null)
                {
                    // Need to unstore the garrisoned unit, animations are not playing if it's not in view.
                    if (defenderCombatant != null && defenderCombatant.Unit.IsStored)
                    {
                        defenderCombatantWasGarrisonned = true;
                        defenderCombatant.Unit.CurrentStorage.InstantlyUnstore(defenderCombatant.Unit, defenderCombatant.Unit.CurrentStorage.CellObject.Cell);
                        yield return new WaitForSeconds(0.3f);
                    }

                    // Play animation only partially to make unit look like it's firing - real results are played when the attack animation for gets played
                    StartCoroutine(defenderAnimator.PlayDirectAttackAnimation(_unit, !victory));
                }

                if (defenderCombatant != null)
                {
                    yield return StartCoroutine(_animator.PlayDirectAttackAnimation(defenderCombatant.Unit, victory));
                }
                else
                {
                    yield return StartCoroutine(_animator.PlayDirectAttackAnimation(defenderObject as ITargetable, true));
                }
            }
        }

        // Exit ambush during combat
        AmbushAction defenderAmbush = defenderObject.GetComponent<AmbushAction>();
        if (defenderAmbush != null && defenderAmbush.IsInAmbushStance)
        {
            defenderAmbush.ExitStance();
        }
        AmbushAction ambush = GetComponent<AmbushAction>();
        if (ambush != null && ambush.IsInAmbushStance)
        {
            ambush.ExitStance();
        }

        if (victory)
        {
            Cell targetCell = defenderObject.Cell;

            if (defenderCombatant != null)
            {
                defender = defenderCombatant;
            }

            if (defender != null)
            {
                yield return defender.Health.TakeHit(1, _unit);
            }

            if (defenderCombatant != null)
            {
                _unit.Player.OnEnemyDefeated(defenderCombatant.Unit, this);
            }

            if (defender != null && defender.Health.IsDead)
            {
                // Wait a frame for the cell to be unregistered first, just to make sure
                // since cell objects aren't registered AND unregistered at the same time in the same frame.
                yield return null;

                // If this unit can not retreat, move into the vacant cell.
                if (_retreatAfterCombat == null && _unit.MoveAction.CanOccupyCell(targetCell, false) && _moveAction.CalculatePath(targetCell) && defenderObject.HasHealth && defenderObject.Health.IsDead)
                {
                    // If this unit can not ambush, continue along its path.
                    if (ambush == null || !ambush.IsInAmbushStance)
                    {
                        if (_unit.MoveAction.CalculatePath(targetCell) && targetCell != null)
                        {
                            _unit.MoveAction.Order.CurrentAction.Path.MakeFree();
                            yield return _unit.MoveAction.Execute(targetCell);
                        }
                    }
                }
            }
            else
            {
                if (defenderRetreat != null)
                {
                    yield return defenderRetreat.TryRetreat(_unit);
                }
            }
            if (_retreatAfterCombat != null)
            {
                yield return _retreatAfterCombat.TryRetreat(_unit);
            }
        }
        else
        {
            if (defenderCombatant != null)
            {
                yield return _unit.Health.TakeHit(1, defenderObject);

                defenderCombatant.Unit.Player.OnEnemyDefeated(_unit, defenderCombatant);
            }

            if (!_unit.Health.IsDead && _retreatAfterCombat != null)
            {
                yield return _retreatAfterCombat.TryRetreat(_unit);
            }
            if (defenderRetreat != null)
            {
                yield return defenderRetreat.TryRetreat(_unit);
            }
        }

        if (defenderCombatantWasGarrisonned && defenderCombatant.Unit.IsAlive)
        {
            // Check if cell the unit retreated to has a structure
            if (defenderCombatant.Unit.Cell.HasStructure && defenderCombatant.Unit.Cell.Structure.HasGarrison)
            {
                defenderCombatant.Unit.Cell.Structure.Garrison.InstantlyStore(defenderCombatant.Unit, false);
            }
        }

        _unit.ActionPoints.ConsumeAllPoints();
    }

    /// <summary>
    /// Resets whether the unit has attacked when a turn starts.
    /// </summary>
    public void OnTurnStart()
    {
        _hasAttackedThisTurn = false;
    }

    /// <summary>
    /// Resets whether the unit has attacked when a turn ends.
    /// </summary>
    public void OnTurnEnd()
    {
        _hasAttackedThisTurn = false;
    }
}
