/*
 * Moves a unit along the part of its planned path that fits in the coming turn, one cell at a
 * time, and handles hidden units and structures it finds on the way. Traversal rates come from
 * serialized data or from the first sibling override that supplies its own. They feed the cost,
 * stopping and occupancy checks that are shared by execution, cell highlighting, targeting and
 * path drawing. Clicking a target turns the prepared order into commands or a mission.
 * CalculatePath must have built _order first, and PreCellRegistration must have cached the sibling
 * components. The execution loop polls _isInterrupted, which only OnInterrupt sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Retro.Collections;
using UnityEngine;

[RequireComponent(typeof(Unit))]
public class MoveAction : PathedUnitAction, IOmissionSource, IMouseOverInfo, IInterruptListener
{
    /// <summary>
    /// Indexed by the TerrainType value cast to int, so the array needs an entry for every terrain
    /// type the unit can meet.
    /// </summary>
    [Tooltip("The amount of traversal that this unit gets for each movement point for every terrain type. Example:\n\n0 - Means this unit cannot traverse that terrain type\n3 - Means this unit can move across 3 hexes of this terrain type for each movement point consumed.")]
    [SerializeField, EnumIndexed(typeof(TerrainType))]
    private int[] _traversalRates;
    [Tooltip("The number of poilitcal points it costs (per cell traversed) to move this unit."), SerializeField, NotNegative]
    private int _movementPoliticalCost = 1;

    private DirectCombatAction _directCombat;
    private IMoveAnimator _animator;
    private bool _isInterrupted;
    private bool _isMoving;
    private ITargetable _currentTarget;
    /// <summary>
    /// Repath budget: -1 means no budget is running, the first hidden obstacle sets it to 5, each
    /// repath uses one, and any cell passed without interruption resets it to -1. It is a field, so
    /// it carries over between executions.
    /// </summary>
    private int repathingAttempts = -1;

    private List<IPathMovementListener> _movementListeners = new List<IPathMovementListener>();
    private List<ITraversalRateOverride> _traversalRateOverrides = new List<ITraversalRateOverride>();

    public override bool ShowButton { get { return false; } }
    public bool IsMoving { get { return _isMoving; } }
    public int[] TraversalRates { get { return _traversalRates; } }
    /// <summary>
    /// Clamped at zero: a scenario modifier of -2 with a base cost of 1 gives max(-1, 0) = 0, so
    /// the cost never turns into a gain.
    /// </summary>
    public int ModifiedMovementPoliticalPointsCost => Mathf.Max(Scenario.Instance.PoliticalPointsMovementCostModifier + _movementPoliticalCost, 0);
    public DirectCombatAction DirectCombat { get { return _directCombat; } }
    public bool HasDirectCombat { get { return _directCombat != null; } }
    public IMoveAnimator Animator { get { return _animator; } }
    public ITargetable CurrentTarget { get { return _currentTarget; } }
    public bool HasCurrentTarget { get { return _currentTarget != null; } }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        // Stays null when the unit has no DirectCombatAction; every attack branch below checks
        // this before using it.
        _directCombat = GetComponent<DirectCombatAction>();
        GetComponents(_traversalRateOverrides);
        GetComponentsInChildren(_movementListeners);
    }

    public override void ApplyCost()
    {
        // No initial cost for this action
    }

    private void Start()
    {
        _animator = GetComponentInChildren<IMoveAnimator>();
    }

    public override string GetCommandIssuedSoundCue(ITargetable target)
    {
        return "Bark_Move_Ordered";
    }

    public override string GetTooltipText()
    {
        return "Move unit";
    }

    public int[] GetTraversalRatesOverride()
    {
        // Overrides are asked in component order and the first non-null array wins, replacing the
        // whole rate table rather than single entries.
        for (int i = 0; i < _traversalRateOverrides.Count; i++)
        {
            int[] traversalRatesOverride = _traversalRateOverrides[i].GetTraversalRatesOverride();
            if (traversalRatesOverride != null) return traversalRatesOverride;
        }
        return _traversalRates;
    }

    public float GetTerrainTraversalCost(TerrainType terrain)
    {
        int[] rates = GetTraversalRatesOverride();
        // A rate of 0 means impassable, which the pathfinder cost reports as infinite.
        if (rates[(int)terrain] == 0) return Mathf.Infinity;
        if (rates[(int)terrain] == Mathf.Infinity) return 0;
        // Cost per cell is the inverse of the rate: a rate of 3 gives 1/3, so three such cells add
        // up to one movement point.
        return 1f / rates[(int)terrain];
    }

    public int GetTerrainTraversalRate(TerrainType terrain)
    {
        // No bounds check here, so a rate array shorter than the enum throws for the missing
        // terrain types.
        int[] rates = GetTraversalRatesOverride();
        return rates[(int)terrain];
    }

    public bool CanTraverseTerrain(TerrainType terrain)
    {
        int[] rates = GetTraversalRatesOverride();
        return rates[(int)terrain] > 0;
    }

    private CellObject CheckForUndetectedObject(Cell cell)
    {
        // Only objects the moving unit's player has not detected are returned here. Visible
        // occupants are handled by the occupancy checks in the execution loop instead.
        Unit unit = cell.GetUnit(_unit.CurrentOccupancyType);

        if (unit != null && unit.HasDetectable && !unit.Detectable.IsDetectedBy(_unit.Player))
        {
            var enemyAI = unit.AI as EnemyUnitAI;

            // An enemy AI unit that manages to step aside is not reported, and the check moves on
            // to the cell's structure.
            if (enemyAI == null || !enemyAI.TryDodgeMovingUnit(_unit))
            {
                return unit;
            }
        }

        if (cell.HasStructure && cell.Structure.HasDetectable && !cell.Structure.Detectable.IsDetectedBy(_unit.Player))
        {
            return cell.Structure;
        }

        return null;
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        // Execution state is set up first, so IsMoving and CurrentTarget are valid while the
        // coroutine yields.
        _currentTarget = target;
        _isMoving = true; _isInterrupted = false;

        Cell lastEmptyCell = null;

        // Reads the order built by CalculatePath. Index 0 of the per-turn cell list is treated as
        // the starting cell, and the steps begin at index 1.
        UnitPath path = _order.CurrentAction.Path;

        var cells = path.GetNextTurnPath();
        var costs = path.GetNextTurnCosts();

        int totalPoliticalPointCost = 0;
        float accumulatedActionPoints = 0;

        StartCameraFollow();
        // Leaving the stance is awaited before any step is taken.
        if (_unit.IsInStance)
        {
            yield return _unit.CurrentStance.ExitStance();
        }

        // Find first valid cell to stop at moving from the back.
        for (int i = cells.Count - 1; i >= 1; i--)
        {
            // Trims the path from the end back to the last cell the unit may stop on, and index 0
            // is never removed. For example, if the last cell of [A,B,C,D] holds a visible
            // friendly unit, D is dropped and C is tested next.
            if (CanStopOnCell(cells[i]))
                break;

            cells.RemoveAt(i);
        }

        // lastEmptyCell is the latest cell whose primary occupancy layer is free or holds this
        // unit. It is where an interrupted unit in the alternate layer backs out to.
        if (cells[0].GetUnit(_unit.PrimaryOccupancyType) == null || cells[0].GetUnit(_unit.PrimaryOccupancyType) == _unit)
        {
            lastEmptyCell = cells[0];
        }

        // After trimming, fewer than two cells leaves nothing to move into, so the move ends at
        // once. This path still reaches MovementEnded and the point charges below.
        if (cells.Count < 2)
        {
            _unit.InterruptAction();

            if (_unit.PlayerType == PlayerType.Human)
            {
                UIManager.Instance.EventLog.AddMessage("Path obstructed", transform.position);
            }
        }
        else
        {
            // Listeners receive the trimmed list, before any obstacle causes a repath.
            _movementListeners.ForEach(l => l.MovementStarted(cells));

            for (int i = 1; i < cells.Count; i++)
            {
                if (_unit.Player.IsHuman && !path.IsFree)
                {
                    // Political cost is only summed here, once per attempted cell, and is charged
                    // when the move ends.
                    totalPoliticalPointCost += ModifiedMovementPoliticalPointsCost;
                }

                var obstacle = CheckForUndetectedObject(cells[i]);
                bool obstacleHandled = false;
                if (obstacle != null)
                {
                    // An obstacle counts unless it is a structure that lets this unit category
                    // pass through.
                    if (!(obstacle is Structure) || !(obstacle as Structure).AllowsTraversal(this.Unit.UnitCategory))
                    {
                        // TryAdd is only called for an obstacle owned by another player, and its
                        // result decides whether the attack branch is taken. When it returns
                        // false, the branches below are tried instead.
                        if (obstacle.Player != _unit.Player && RevealWhileAtLocation.TryAdd(obstacle.Detectable, DetectionType.Combat, _unit.Player) && obstacle is ITargetable && _directCombat != null)
                        {
                            _unit.InterruptAction();

                            // Checks both directions so that no second combat command is queued
                            // between the same pair.
                            if (!CommandManager.Instance.HasTargetActionCommand(this.Unit, obstacle as ITargetable) && !CommandManager.Instance.HasTargetActionCommand(obstacle as Unit, this.Unit))
                            {
                                Debug.LogFormat("{0} DirectAttack from MoveAction (hidden)", name);
                                CommandManager.Instance.AddCommand(new TargetableUnitActionCommand(_directCombat, obstacle as ITargetable), _unit.Player);
                            }
                        }
                        else if (_unit.Player.IsHuman && obstacle is Unit)
                        {
                            // Check if the unit can alt occupy.
                            if (!_unit.AllowAlternateOccupancy || cells[i].HasUnit(_unit.AlternateOccupancyType))
                            {
                                // A human unit stops when the hidden unit's layer is taken and it
                                // cannot use the alternate layer, or when the alternate slot is
                                // also full.
                                _unit.InterruptAction();

                                if (_unit.PlayerType == PlayerType.Human)
                                {
                                    UIManager.Instance.EventLog.AddMessage("Path obstructed", cells[i].Position);
                                }

                                Debug.LogFormat("Interrupted by {0}", obstacle);
                            }
                        }
                        else
                        {
                            // This branch handles every case the branches above did not, including
                            // a human unit blocked by a structure it cannot attack.
                            Debug.LogWarningFormat(Unit.gameObject, "ENEMY: {0} has obstructed Movement Action for {1}: Repathing", obstacle.name, _unit.name);
                            if (repathingAttempts < 0)
                            {
                                repathingAttempts = 5;
                            }
                            if (repathingAttempts > 0)
                            {
                                // Rebuilds _order from the unit's current cell and swaps in the
                                // new cell and cost lists.
                                CalculatePath(target);
                                cells = _order.CurrentAction.Path.GetNextTurnPath();
                                costs = _order.CurrentAction.Path.GetNextTurnCosts();
                                // Setting i to 0 makes the loop's increment resume at index 1 of
                                // the new path.
                                i = 0;
                                repathingAttempts--;
                                continue;
                            }
                            else if (repathingAttempts == 0)
                            {
                                // Once the budget is spent, the move stops and the unit's AI is
                                // cast to EnemyUnitAI so it can drop its primary mission.
                                _unit.InterruptAction();
                                var enemyAI = _unit.AI as EnemyUnitAI;
                                enemyAI.AbandonPrimaryMission();
                            }
                        }
                        // Marks the obstacle as dealt with, so the visible-occupant and last-cell
                        // attack checks below are skipped for this cell.
                        obstacleHandled = true;
                    }
                }

                // A visible unit in the same occupancy layer blocks the step unless this unit can
                // take the free alternate layer of that cell.
                if (!obstacleHandled && cells[i].HasUnit(this.Unit.CurrentOccupancyType))
                {
                    // Check if the unit can alt occupy.
                    if (!_unit.AllowAlternateOccupancy || cells[i].HasUnit(_unit.AlternateOccupancyType))
                    {
                        if (_unit.PlayerType == PlayerType.Human)
                        {
                            UIManager.Instance.EventLog.AddMessage("Path obstructed", cells[i].Position);
                        }

                        _unit.InterruptAction();
                    }
                }
                else if (!obstacleHandled && i == cells.Count - 1 && _directCombat != null && cells[i].HasStructure && _directCombat.CanAttackStructure(cells[i].Structure))
                {
                    // The last cell has a targetable structure; go boom.
                    obstacle = cells[i].Structure;
                    // The move stops one cell short and the attack on the structure is queued as a
                    // separate command instead.
                    _unit.InterruptAction();
                    if (!CommandManager.Instance.HasTargetActionCommand(this.Unit, obstacle as ITargetable))
                    {
                        Debug.LogFormat("{0} DirectAttack from MoveAction (last cell)", name);
                        CommandManager.Instance.AddCommand(new TargetableUnitActionCommand(_directCombat, obstacle as ITargetable), _unit.Player);
                    }
                }

                // Once the flag is set, the unit never enters cells[i]. Everything done before
                // returning is bookkeeping for the cells already crossed.
                if (_isInterrupted)
                {
                    if (_animator != null && !CommandManager.Instance.InstantExecution)
                    {
                        _animator.InteruptMoveAnimation();
                    }

                    // A unit stopped in the alternate layer is walked back to lastEmptyCell so it
                    // no longer stays in that layer.
                    if (_unit.AllowAlternateOccupancy && _unit.CurrentOccupancyType == _unit.AlternateOccupancyType && lastEmptyCell != null)
                    {
                        var reverseAnimator = _animator as IReversibleMoveAnimator;

                        if (!CommandManager.Instance.InstantExecution)
                        {
                            if (reverseAnimator != null)
                            {
                                reverseAnimator.SetReverse(true);
                            }

                            var reverseCells = new List<Cell>();

                            // Walks the path backwards from the current cell. For example, with
                            // path [A,B,C,D], the unit on C (index 2) and lastEmptyCell A (index
                            // 0), reverseCells is [C,B,A], animated as C to B and then B to A.
                            int startIndex = cells.FindIndex(c => c == _unit.Cell);
                            int endIndex = cells.FindIndex(c => c == lastEmptyCell);

                            for (int j = startIndex; j >= endIndex; j--)
                            {
                                reverseCells.Add(cells[j]);
                            }

                            for (int k = 1; k < reverseCells.Count; k++)
                            {
                                if (_animator != null)
                                {
                                    yield return StartCoroutine(_animator.PlayMoveAnimation(reverseCells, reverseCells[k - 1], reverseCells[k]));
                                }

                                _unit.ChangeCell(reverseCells[k]);
                            }

                            if (reverseAnimator != null)
                            {
                                reverseAnimator.SetReverse(false);
                            }
                        }
                        else
                        {
                            // In instant execution the unit is placed on lastEmptyCell directly,
                            // with no animation.
                            _unit.ChangeCell(lastEmptyCell);
                        }
                    }

                    _isMoving = false;
                    // Camera follow is not stopped here because OnInterrupt already did that.
                    _movementListeners.ForEach(l => l.MovementEnded(_isInterrupted));

                    Debug.LogFormat("Consume accumulated points (Interrupted {1}): {0}", accumulatedActionPoints, _isInterrupted);
                    // Any leftover fraction is rounded up, so a remainder of 0.4 still costs one
                    // action point.
                    _unit.ActionPoints.ConsumePoints(Mathf.CeilToInt(accumulatedActionPoints));

                    if (totalPoliticalPointCost > 0 && _unit.Player.IsHuman)
                    {
                        (_unit.Player as HumanPlayer).LosePoliticalPoints(totalPoliticalPointCost, PoliticalPointsCause, _unit);
                    }
                    _currentTarget = null;

                    yield break;
                }

                // Resetting the budget here means a repath only uses up attempts while no cell is
                // being crossed.
                repathingAttempts = -1; // Successfully moved
                // The FreeMovement debug option only waives action point costs for human players.
                if (!DebugOptions.FreeMovement || !_unit.Player.IsHuman)
                {
                    // Whole points are charged as soon as they build up. With costs of 0.5 per
                    // cell, the first cell leaves 0.5 and the second reaches 1.0, so one point is
                    // consumed and 0 carries over.
                    accumulatedActionPoints += costs[i];
    
                    int moveAmount = Mathf.FloorToInt(accumulatedActionPoints);

                    if (moveAmount > 0)
                    {
                        _unit.ActionPoints.ConsumePoints(moveAmount);
                        accumulatedActionPoints -= moveAmount;
                    }
                }

                // Checked before the unit enters cells[i], so lastEmptyCell can already point at
                // the cell being entered.
                if (cells[i].GetUnit(_unit.PrimaryOccupancyType) == null || cells[i].GetUnit(_unit.PrimaryOccupancyType) == _unit)
                {
                    lastEmptyCell = cells[i];
                }

                if (CommandManager.Instance.InstantExecution)
                {
                    // Instant execution only stays on while the unit is non-human and undetected
                    // by the human player. Once it is seen, playback slows and the camera pans to
                    // the unit.
                    CommandManager.Instance.SetInstantExecution(_unit.PlayerType != PlayerType.Human && _unit.HasDetectable && !_unit.Detectable.IsDetectedBy(PlayerType.Human));
                    if (!CommandManager.Instance.InstantExecution)
                    {
                        yield return FollowCamera.Instance.View(transform.position, 0.5f); 
                        FollowCamera.Instance.Target = transform;
                    }
                    else if (FollowCamera.Instance.Target == transform)
                        FollowCamera.Instance.Target = null;
                }

                if (_animator != null)
                {
                    // Listeners only get per-step Move calls when an animator exists.
                    _movementListeners.ForEach(l => l.Move(cells[i-1], cells[i]));
                    yield return StartCoroutine(_animator.PlayMoveAnimation(cells, cells[i - 1], cells[i]));
                }

                // The cell changes only after the animation finishes, then the unit is snapped to
                // the ground height.
                _unit.ChangeCell(cells[i]);
                PositionOnTerrain();
            }
        }

        _movementListeners.ForEach(l => l.MovementEnded(_isInterrupted));

        // The fraction left at the end is rounded up: a remaining 1/3 costs one action point.
        _unit.ActionPoints.ConsumePoints(Mathf.CeilToInt(accumulatedActionPoints));
        accumulatedActionPoints = 0;

        // The cast is only reached for human players, because only they add to
        // totalPoliticalPointCost.
        if (totalPoliticalPointCost > 0)
        {
            ((HumanPlayer)_unit.Player).LosePoliticalPoints(totalPoliticalPointCost, global::PoliticalPointsCause.Logistics, _unit);
        }

        _isMoving = false;
        StopCameraFollow();

        // An idle unit that is neither selected nor on a mission tries to garrison where it
        // stopped.
        if (SelectionManager.Instance.SelectedUnit != _unit && !_unit.AI.HasMission)
        {
            _unit.TryGarrison();
        }
        _currentTarget = null;
    }

    public bool CanStopOnCell(Cell cell)
    {
        // A unit standing on a Headquarters structure may not stop on the cells returned within
        // radius 1 of that cell.
        if (_unit.Cell.HasStructure && _unit.Cell.Structure.HasComponent<Headquarters>())
        {
            var cells = new List<Cell>();
            CellManager.Instance.GetCellsInRadius(cells, _unit.Cell, 1, false);
            if (cells.Contains(cell))
                return false;
        }

        var unit = cell.GetUnit(_unit.CurrentOccupancyType);
        if (unit != null && unit != _unit)
        {
            // A hidden enemy does not block here, so stopping rules reveal nothing. A visible
            // unit, an undetectable unit, or a unit of the same player type does block.
            if (!unit.HasDetectable || unit.Detectable.IsDetectedBy(_unit.PlayerType) || unit.PlayerType == _unit.PlayerType)
            {
                return false;
            }
        }

        return CanOccupyCell(cell);
    }

    public bool CanOccupyCell(Cell cell, bool ignoreOccupancy = false)
    {
        // Hack, first turn move actions will get executed early, before unit has set component references in Awake
        if (_unit == null)
        {
            // Fills _unit when this runs before the unit's own references are set.
            _unit = GetComponent<Unit>();
        }

        // Can always stop to reload
        if (cell == _unit.Cell)
            return true;

        // Check traversal rates
        if (!CanTraverseTerrain(cell.TerrainType))
            return false;

        if (cell.HasStructure)
        {
            // Undetected enemy structures are treated as absent, so they do not give themselves
            // away.
            if (!cell.Structure.HasDetectable || cell.Structure.Detectable.IsDetectedBy(_unit.PlayerType) || cell.Structure.Player == _unit.Player)
            {
                // Check if we can traverse over the structure - this takes precedence 
                // over the direct combat because units can only destroy structures 
                // they can traverse through, i.e, recon can 
                if (_directCombat != null && _directCombat.CanAttackStructure(cell.Structure))
                {
                    // For a structure this unit can attack, traversal alone decides the answer.
                    return cell.Structure.AllowsTraversal(_unit.UnitCategory);
                }

                // Check if the structure allows for the structure.
                if (!cell.Structure.AllowsTraversal(_unit.UnitCategory))
                {
                    return false;
                }
            }
        }

        if (!ignoreOccupancy)
        {
            var unit = cell.GetUnit(_unit.CurrentOccupancyType);
            if (unit != null)
            {
                if (!unit.HasDetectable || unit.Detectable.IsDetectedBy(_unit.PlayerType))
                {
                    // Another unit may share the cell only when it is not an opponent, it is not
                    // in this unit's alternate layer, and that alternate slot is empty.
                    bool isNotOpponent = !unit.Player.IsOpponentOf(_unit.PlayerType);
                    // Check for Alt Occupancy
                    if (_unit.AllowAlternateOccupancy && isNotOpponent)
                    {
                        var otherUnit = cell.GetUnit(_unit.AlternateOccupancyType);
                        if (unit.CurrentOccupancyType != _unit.AlternateOccupancyType && otherUnit == null)
                        {
                            return true;
                        }
                    }

                    // Occlized by another unit, cannot stop here
                    return false;
                }
            }
        }

        return true;
    }

    public void PositionOnTerrain()
    {
        if (_animator != null)
        {
            _animator.SnapToTerrainHeight();
        }
        else
        {
            // Without an animator, the position is snapped straight to the terrain height at the
            // unit's x and z.
            transform.position = transform.position.WithY(TerrainManager.Instance.GetHeightAtPoint(transform.position));
        }
    }

    void Update()
    {
        // Editor-only key for triggering an interrupt while testing.
        if (Runtime.IsEditor && Keyboard.GetKeyDown(KeyCode.I))
        {
            _unit.InterruptAction();
        }
    }

    public bool CanAttackCellWithDirectCombat(Cell cell)
    {
        return _directCombat != null && _directCombat.GetTargetAtCell(cell) != null;
    }

    public override void HighlightCells()
    {
        // The lists are taken from a pool and must be released below after the markers are added.
        var reachableCells = ListPool<Cell>.Get();
        var attackableCells = ListPool<Cell>.Get();

        Pathfinder.Instance.GetReachableAndAttackableCells(this, false, reachableCells, attackableCells);
        // Keeps only the cells the unit can stop on, and removes attackable cells so they show the
        // attack marker alone.
        reachableCells.RemoveAll(c => !CanStopOnCell(c) || attackableCells.Contains(c));

        GameCamera.Instance.HighlightWorld.AddMarkers(reachableCells, CellMarkerType.Target);
        GameCamera.Instance.HighlightWorld.AddMarkers(attackableCells, CellMarkerType.Attack);

        ListPool<Cell>.Release(reachableCells);
        ListPool<Cell>.Release(attackableCells);
    }

    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
        // Priority order: the unit's own cell is never a target, then a direct combat target, then
        // a cell the unit can stop on.
        if (targetCell == _unit.Cell)
            return null;

        if (_directCombat != null)
        {
            ITargetable target = _directCombat.GetTargetAtCell(targetCell);
            if (target != null)
                return target;
        }

        if (!CanStopOnCell(targetCell))
            return null;

        return targetCell;
    }

    public override bool CalculatePath(ITargetable target)
    {
        // The final flag tells the order whether the target cell holds something direct combat can
        // attack.
        _order = new UnitOrder(this, Unit.Cell, target.GetCell(), target, HasDirectCombat && DirectCombat.GetTargetAtCell(target.GetCell()) != null);

        return _order.IsValid;
    }

    public override void DrawPath(Cell targetCell)
    {
        if (CanAttackCellWithDirectCombat(targetCell))
        {
            UIManager.Instance.PathDrawer.AddPath(_order, InkPot.Instance.CurrentAttackColor);
        }
        else
        {
            UIManager.Instance.PathDrawer.AddPath(_order, InkPot.Instance.CurrentPathColor);
        }
    }

    public override void OnTargetClicked(ITargetable target)
    {
        // Cancel any current AI mission
        if (_unit.AI.HasMission)
        {
            _unit.AI.CancelCurrentMission();
        }

        // If the unit is training, cancel it
        var trainers = _unit.GetComponents<UnitTrainer>();
        for (int i = 0; i < trainers.Length; i++)
        {
            if (trainers[i].IsCurrentlyTraining)
            {
                trainers[i].CancelTraining();
            }
        }

        // Fly helicopter in air if it's launching a move action
        HelicopterLanding helicopterLanding;
        if (Unit.UnitCategory == UnitCategory.Aircraft && Unit.CurrentOccupancyType == OccupancyType.Ground && _unit.TryGetComponent(out helicopterLanding))
        {
            // Move order will queue for next turn so no need to start execution right now, leave that to CommandManager
            CommandManager.Instance.AddCommand(new SelfTargetingUnitActionCommand(helicopterLanding), _unit.Player);
        }

        if (_unit.IsInStance)
        {
            // The stance exit is queued when the unit tracks no action points at all, or when it
            // still has points to spend.
            if (!_unit.HasActionPoints || _unit.ActionPoints.HasAvailablePoints)
            {
                // Must be before the TargetableUnitActionCommand below as it determines if the direct combat should happen next turn or
                // right now.
                CommandManager.Instance.AddCommand(new ExitStanceCommand(_unit), _unit.Player);
            }
        }

        if (_order.CurrentAction.Path.IsSingleTurn)
        {
            if (target is Cell)
            {
                CommandManager.Instance.AddCommand(new TargetableUnitActionCommand(this, (Cell)target), _unit.Player);
                return;
            }

            // A target that is not a Cell is an attack target here. A path longer than 2 has an
            // intermediate cell, so the mission moves to the second-to-last cell and then attacks.
            // For example, with path [S,X,T] of length 3, it moves to X at index 1 and then
            // attacks T.
            if (_order.CurrentAction.Path.TotalLength > 2)
            {
                // Find adjacent cell and prep an attack if this is a single turn move
                var mission = new UnitMission(_unit);

                Debug.LogFormat("{0} DirectAttack from MoveAction", name);
                mission.AddCommand(new TargetableUnitActionCommand(this, _order.CurrentAction.Path[_order.CurrentAction.Path.TotalLength - 2]));
                mission.AddCommand(new TargetableUnitActionCommand(_directCombat, target));

                _unit.AI.StartMission(mission);
                return;
            }

            // A path of length 2 or less means the target is next to the unit, so the attack is
            // queued directly unless one is already queued.
            if (!CommandManager.Instance.HasTargetActionCommand(this.Unit, target))
            {
                Debug.LogFormat("{0} DirectAttack from MoveAction (immediate)", name);
                CommandManager.Instance.AddCommand(new TargetableUnitActionCommand(_directCombat, target), _unit.Player);
                return;
            }
        }
        else
        {
            // Issue the move as a multi-turn mission
            var mission = new UnitMission(_unit);
            // A multi-turn move becomes a mission so that it can continue across turns.
            mission.AddCommand(new TargetableUnitActionCommand(this, target));
            _unit.AI.StartMission(mission);
        }
    }

    public void OnInterrupt()
    {
        // Only sets the flag. The execution loop reacts to it before its next step.
        _isInterrupted = true;
        StopCameraFollow();
    }

    private void StartCameraFollow()
    {
        if (_unit.Player.IsHuman)
        {
            FollowCamera.Instance.Target = transform;
        }
    }

    private void StopCameraFollow()
    {
        // Clears the camera target only when it still points at this unit, so another unit's
        // camera follow is left alone.
        if (_unit.Player.IsHuman && FollowCamera.Instance.Target == transform)
        {
            FollowCamera.Instance.Target = null;
        }
    }

    public override void OnDeselect()
    {
        base.OnDeselect();
        UIManager.Instance.AttackPrompt.Clear();
    }

    public void MouseOverInfo(Cell targetCell)
    {
        // Without direct combat there is never an attack prompt to show.
        if (_directCombat == null)
            return;
        // Our order is destroy any target in this cell, return if nothing to destroy
        var targetAtCell = GetTargetAtCell(targetCell);
        if (targetAtCell is Unit || targetAtCell is Structure)
        {
            // A target counts as attackable for the prompt only when it has an IDefenderAction.
            var defender = ((CellObject)targetAtCell).GetComponent<IDefenderAction>();
            if (defender != null)
            {
                UIManager.Instance.AttackPrompt.Set(_directCombat, defender);
            }
        }
        else
        {
            UIManager.Instance.AttackPrompt.Clear();
        }
    }

    /// <summary>
    /// Maps the interface's name member to the Unity object's name.
    /// </summary>
    string IOmissionSource.name => base.name;
}
