using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Retro.Collections;

[RequireComponent(typeof(Unit))]
public class EnemyUnitAI : UnitAI, IDetectableListener, IDetectorListener, ICellObjectOccupationListener, ITurnListener
{
	/// <summary>
	/// ExecutingMission runs _currentMission. Waiting holds an ambush until the timeout.
	/// NothingToDo asks the enemy player for a new mission.
	/// </summary>
	public enum AIState
	{
		ExecutingMission,
		Waiting,
		NothingToDo
	}

	// Cache
	private DirectCombatAction _directCombat;
	private IndirectCombatAction _indirectCombat;
	private AmbushAction _ambush;

	private UnitMission _primaryMission;
	private ITargetable _primaryTarget; // Priority target when attacking

	private bool _isInAssaultMode;

	// Save/Load
	[SaveValue]
	private AIState _currentState = AIState.NothingToDo;
	[SaveValue]
	private int _turnsInAmbush;

	[SerializeField]
	protected int _intimidateHMOutcome = 1;

	[SerializeField]
	protected int _ambushTurnsTimeout = 3;

	public int IntimidateHMOutcome { get { return _intimidateHMOutcome; } }

	#region Listener Methods

	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);

		// Any of these may be null when the unit lacks the component, and every later use checks
		// for that.
		_unit = GetComponent<Unit>();
		_directCombat = GetComponent<DirectCombatAction>();
		_indirectCombat = GetComponent<IndirectCombatAction>();
		_ambush = GetComponent<AmbushAction>();
	}

	#endregion

	public override void CancelCurrentMission()
	{
		base.CancelCurrentMission();

		// Clear waiting states
		_currentState = AIState.NothingToDo;
	}

	// Controls how the AI behaves when not executing a mission
	protected override IEnumerator ContinueRoutine()
	{
		// Forcing NothingToDo here means the switch never reads a null _currentMission.
		if (_currentMission == null)
		{
			_currentState = AIState.NothingToDo;
		}

		switch (_currentState)
		{
			case AIState.ExecutingMission:

				// Abort mission without cancelling directives? Set to idle and act on a new mission
				if (_currentMission.Status == UnitMission.MissionStatus.Cancelled)
				{
					_currentState = AIState.NothingToDo;
					yield break;
				}

				// Direct attack mission? Check if we can assault a target instead!
				if (_currentMission is EnemyDirectAttackMission || (_isInAssaultMode && _currentMission == _primaryMission))
				{
					var activeTarget = FindIndirectCombatTarget(_primaryTarget);
					if (activeTarget != null)
					{
						TryAttackRightNow(activeTarget);
						yield break;
					}
				}

				// Otherwise, continue the mission at hand
				if (_currentMission.Status == UnitMission.MissionStatus.Active)
				{
					yield return _currentMission.ExecuteNextTurn();
				}
				else
				{
					// The mission stopped for another reason than being aborted? Must be done now!
					_currentMission = null;
					_currentState = AIState.NothingToDo;
				}
				break;

			case AIState.Waiting:
				// In ambush, just hold position. Mark self as unavailable
				_unit.MakeUnavailableThisTurn();
				break;

			case AIState.NothingToDo:
				// Figure out what to do now
				AssignNewMission();
				break;
		}

		yield break;
	}

	// Sets a new mission on this AI if it has nothing to do; sets it to sleep if it has no new missions to consider
	private bool AssignNewMission()
	{
		if (!FindSomethingToDo())
		{
			_unit.MakeUnavailableThisTurn();
			return false;
		}

		return true;
	}

	private bool FindSomethingToDo()
	{
		UnitMission newMission = null;
		if ((PlayerManager.Instance.EnemyPlayer as A11EnemyPlayer).AssignMission(_unit, out newMission))
		{
			// On success the unit is added back to its player's available units so it acts on the
			// new mission.
			SetPrimaryMission(newMission);
			_unit.Player.AddAvailableUnit(_unit);
			return true;
		}
		else
		{
			Debug.LogFormat("{0} <color=red>still</color> has nothing to do", name);
		}

		return false;
	}

	private Unit FindNearestAttackableUnitInRange(int range)
	{
		Unit nearestTarget = null;
		int nearestDistance = int.MaxValue;

		var cells = new List<Cell>();
		CellManager.Instance.GetCellsInRadius(cells, _unit.Cell, range);

		for (int i = 0; i < cells.Count; i++)
		{
			var cellUnitList = cells[i].GetAllUnits(PlayerManager.Instance.HumanPlayer);
			for (int j = 0; j < cellUnitList.Count; j++)
			{
				// Can attack that?!
				var distance = cellUnitList[j].Cell.Coordinate.DistanceTo(_unit.Cell.Coordinate);
				// Strict less-than keeps the first unit found when distances are equal.
				if (distance < nearestDistance && CanAttackUnit(cellUnitList[j]))
				{
					nearestTarget = cellUnitList[j];
					nearestDistance = distance;
				}
			}
		}

		return nearestTarget;
	}

	/// <summary>
	/// The priority target is returned the moment it is seen. Otherwise the result is the first
	/// attackable human unit in cell order. Structures count only as the priority target.
	/// </summary>
	private ITargetable FindIndirectCombatTarget(ITargetable priorityTarget)
	{
		if (_indirectCombat != null)
		{
			var validTargets = new List<ITargetable>();

			var cells = new List<Cell>();
			CellManager.Instance.GetCellsInRadius(cells, _unit.Cell, _indirectCombat.CombatRange);

			for (int i = 0; i < cells.Count; i++)
			{
				// Is it my priority structure?
				if (cells[i].HasStructure && _indirectCombat.CanAttackStructureNow(cells[i].Structure))
				{
					if (priorityTarget != null && priorityTarget == cells[i].Structure)
					{
						return cells[i].Structure;
					}
				}

				// See if we have units
				var cellUnitList = cells[i].GetAllUnits(PlayerManager.Instance.HumanPlayer);
				for (int j = 0; j < cellUnitList.Count; j++)
				{
					if (CanAttackUnit(cellUnitList[j]))
					{
						if (priorityTarget != null && priorityTarget == cellUnitList[j])
						{
							return cellUnitList[j];
						}
						else
						{
							validTargets.Add(cellUnitList[j]);
						}
					}
				}
			}

			if (validTargets.Count > 0)
			{
				return validTargets[0];
			}
		}

		return null;
	}

	#region Actions

	public void StartAssault()
	{
		_isInAssaultMode = true;
	}

	public void Wait()
	{
		// Resetting the counter gives each ambush the full _ambushTurnsTimeout.
		_turnsInAmbush = 0;
		_currentState = AIState.Waiting;
	}

	public void AbandonPrimaryMission()
	{
		if (_primaryMission != null)
		{
			Debug.LogFormat(gameObject, "<color=red>{0}</color> abandoned mission: {1}", name, _primaryMission.GetType().Name);
		}

		ClearPrimaryMission();
	}

	public void ClearPrimaryMission()
	{
		_primaryMission = null;
		_currentMission = null;
		_currentState = AIState.NothingToDo;
	}

	public void SetPrimaryTarget(ITargetable target)
	{
		_primaryTarget = target;
	}

	public void SetPrimaryMission(UnitMission mission)
	{
		_primaryMission = mission;
		StartMission(mission);
	}

	#endregion

	#region Level Specific

	private bool CanAttackUnit(Unit targetUnit)
	{
		// Does the unit have health?
		if (!targetUnit.HasHealth)
		{
			return false;
		}

		// If it's not detectable, we shouldn't be able to detect it.
		if (!targetUnit.Detectable.IsDetectableBy(DetectionType.Opponent))
		{
			return false;
		}

		// Check if indirect combat is possible
		if (_indirectCombat != null && _indirectCombat.CanAttackUnitNow(targetUnit))
		{
			return true;
		}

		// Check if direct combat is possible (can't attack if already attacking or in combat)
		if (_directCombat != null && _directCombat.CanBePerformedNow())
		{
			return true;
		}

		return false;
	}

	public bool TryAttackRightNow(ITargetable target)
	{
		if (this.Unit == null || !this.Unit.IsAlive)
		{
			return false;
		}

		// Can't attack if there is an attack command targeting this
		if (CommandManager.Instance.HasTargetActionCommand(this.Unit, target))
		{
			return false;
		}

		// Can't attack if retreating
		var retreatAfterCombat = this.Unit.GetComponent<RetreatAfterCombat>();
		if (retreatAfterCombat != null && retreatAfterCombat.IsRetreating)
		{
			return false;
		}

		bool canIndirectAttack = (_indirectCombat != null && _indirectCombat.CanAttackTargetNow(target));
		// A direct attack needs the target at distance 1 and a path to it. When the target is a
		// unit, the direct combat action must also accept it.
		bool canDirectAttack = (_directCombat != null && _directCombat.CanBePerformedNow() && (!(target is Unit) || _directCombat.CanAttackUnit(target as Unit)) && target.GetCell().Coordinate.DistanceTo(_unit.Cell.Coordinate) == 1
			&& ((Pathfinder.Instance.GetPath(_unit.Cell, target.GetCell(), _unit, false, true) != null)));

		var unitTarget = target as Unit;
		if (unitTarget != null)
		{
			// If can attack the target is already targeting this, don't need to attack
			if (CommandManager.Instance.HasTargetActionCommand(unitTarget, this.Unit))
			{
				return false;
			}

			// If target is a unit, will always interrup unit action
			if ((canIndirectAttack || canDirectAttack))
			{
				(target as Unit).InterruptAction();
			}
		}

		var structureTarget = target as CellObject;
		// This unit's action is interrupted even if no attack follows.
		this.Unit.InterruptAction();

		// The target must be detected by this unit's player. Indirect combat is tried before
		// direct combat.
		if (structureTarget.HasDetectable && structureTarget.Detectable.IsDetectedBy(_unit.PlayerType))
		{
			// Indirect combat makes sense from distance
			if (canIndirectAttack)
			{
				Debug.LogFormat("{0} IndirectAttack from TryAttackRightNow", name);
				CommandManager.Instance.AddCommand(new TargetableUnitActionCommand(_indirectCombat, target), _unit.Player);
				return true;
			}

			// Direct attacks on players will trigger animations
			if (canDirectAttack)
			{
				// Instant attack trick for when one of the parts isn't visible
				if (this.Unit.Army == ArmyType.Taliban && _ambush != null && _ambush.Active && unitTarget != null && unitTarget.Cell.HasStructure && unitTarget.Cell.Structure.StructureType == StructureType.Road)
				{
					var road = unitTarget.Cell.Structure.GetComponent<Road>();
					if (road != null && !road.IsHighway)
					{
						// Spawn a roadmine to destroy the road
						ObjectFactory.Prefetch("ExplosionMine", unitTarget.Cell.Position, -1).Spawn();
						road.Structure.Kill();
					}
				}

				Debug.LogFormat("{0} DirectAttack on {1} from TryAttackRightNow", name, structureTarget.name);

				// Instant execution stays on only when nothing involved is visible to the human:
				// this unit is undetected by the human and the target is not human-owned. If it
				// was off, it stays off.
				bool showAttack = !CommandManager.Instance.GetInstantExecution() ||
										(_unit.HasDetectable && _unit.Detectable.IsDetectedBy(PlayerType.Human)) || (unitTarget != null && unitTarget.PlayerType == PlayerType.Human);
				CommandManager.Instance.SetInstantExecution(!showAttack);

				CommandManager.Instance.AddCommand(new TargetableUnitActionCommand(_directCombat, target), _unit.Player);
				return true;
			}
		}
		else
		{
			Debug.LogWarningFormat(_unit, "{0} ({1}) Can't attack objects without detectables: {2}", _unit, _unit.PlayerType, structureTarget);
		}

		return false;
	}

	public bool TryDodgeMovingUnit(Unit unit)
	{
		// Dodging applies only to human units. An attack attempt returns false without moving.
		if (unit.Player.IsHuman)
		{
			// Taliban should automatically attack HQ/VH/ViPR even if not in assault mode
			if (_unit.Army == ArmyType.Taliban || (unit.AI as HumanUnitAI).IsSoftTarget)
			{
				if (CanAttackUnit(unit))
				{
					TryAttackRightNow(unit);
					return false;
				}
			}

			if (!_unit.HasMoveAction)
			{
				return false;
			}

			// Try to evade
			var coordinateArray = new HexCoordinate[]
			{
				unit.Cell.Coordinate.RotatedAround(_unit.Cell.Coordinate, 1),
				unit.Cell.Coordinate.RotatedAround(_unit.Cell.Coordinate, -1),
				unit.Cell.Coordinate.RotatedAround(_unit.Cell.Coordinate, 2),
				unit.Cell.Coordinate.RotatedAround(_unit.Cell.Coordinate, -2)
			};

			// The four cells rotated by ±1 and ±2 around this unit are tried in random order. If
			// none can be occupied, the unit is removed.
			CollectionExtensions.Shuffle(coordinateArray);
			for (int i = 0; i < coordinateArray.Length; i++)
			{
				Cell cell = CellManager.Instance.GetCellAtPosition(coordinateArray[i]);
				if (cell != null && _unit.MoveAction.CanOccupyCell(cell))
				{
					_unit.ChangeCell(cell);
					return true;
				}
			}

			_unit.Remove();
		}

		return false;
	}

	#endregion

	#region AI Implementation

	public override void StartMission(UnitMission mission)
	{
		// Assign a new mission
		_currentMission = mission;

		// Change state
		_currentState = AIState.ExecutingMission;
	}

	#endregion

	#region Detectable Listener

	public void OnMyDetectableBecameDetected(IDetectionSource detectionSource, bool skipAnimation)
	{
		// Must be the human detecting this!
		if (detectionSource.DetectingPlayerType == PlayerType.Human)
		{
			// Show event message to the player
			SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage("Enemy detected!", name + " detected", _unit.Cell.Position);

			// Intro camera
			FollowCamera.Instance.Target = transform;

			// Update history
			UpdateContactState();
		}
	}

	public void OnMyDetectableBecameUndetected(bool skipAnimation)
	{
		// Disable intro camera
		if (FollowCamera.HasInstance && FollowCamera.Instance.Target == transform)
		{
			FollowCamera.Instance.Target = null;
		}
	}

	#endregion

	#region Cell Object Occupation Listener

	public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
	{
		UpdateContactState();
	}

	private void UpdateContactState()
	{
		// From human perspective, update history about this unit being here
		if (SingletonBehaviour<History>.HasInstance && Unit.Detectable.IsDetectedBy(PlayerType.Human) && _unit.Cell != null)
		{
			History.Instance.RegisterContact(_unit.Cell, _unit.Army);
		}
	}

	#endregion

	#region Detector Listener

	public void OnMyDetectorIsDetectingCellObject(CellObject cellObject, bool wasPreviouslyDetectedByPlayer, bool wasPreviouslyDetectedByMyDetector)
	{
		if (Game.Exists && cellObject is Unit)
		{
			// Taliban should automatically engage with humans, even if not in Assault
			if (_unit.Army == ArmyType.Taliban || (cellObject as Unit).IsSoftTarget)
			{
				TryAttackRightNow(cellObject as Unit);
			}
		}
	}
	#endregion

	#region Save/Load

	/// <summary>
	/// Returns null when there is no mission. Targets are stored as cell coordinates, so a loaded
	/// command targets the cell rather than the original object. Commands whose target has no cell
	/// are dropped.
	/// </summary>
	public override string Save()
	{
		// Save current mission status
		if (_currentMission == null)
		{
			return null;
		}

		var savableMission = new SavableMission();
		var commandList = _currentMission.CommandList;
		for (int i = 0; i < commandList.Count; i++)
		{
			if (commandList[i] is SelfTargetingUnitActionCommand)
			{
				var command = commandList[i] as SelfTargetingUnitActionCommand;
				var savableCommand = new SavableMissionCommand();
				savableCommand.action = command.UnitAction.SaveClassName;
				savableMission.Add(savableCommand);
			}
			else if (commandList[i] is TargetableUnitActionCommand)
			{
				var command = commandList[i] as TargetableUnitActionCommand;
				var targetCell = command.Target != null ? command.Target.GetCell() : null;
				if (command.Target != null && targetCell != null)
				{
					// Only save commands with existent targets!
					var savableCommand = new SavableMissionCommand();
					savableCommand.action = command.UnitAction.SaveClassName;
					savableCommand.target = targetCell.Coordinate;
					savableMission.Add(savableCommand);
				}
			}
		}

		return JsonUtility.ToJson(savableMission);
	}

	public override void Load(SaveData saveData)
	{
		var savableMission = JsonUtility.FromJson<SavableMission>(saveData.customData);
		if (savableMission == null || _unit == null)
		{
			return;
		}

		// Saved actions that are neither targetable nor self-targeting are skipped. The rebuilt
		// mission becomes the primary mission in ExecutingMission.
		var newMission = new UnitMission(_unit);
		foreach (var savableCommand in savableMission.Commands)
		{
			var action = SaveController.FindAction(gameObject, savableCommand.action);
			if (action is TargetableUnitAction)
			{
				newMission.AddCommand(new TargetableUnitActionCommand(action as TargetableUnitAction, CellManager.Instance.GetCellAtPosition(savableCommand.target)));
			}
			else if (action is SelfTargetingUnitAction)
			{
				newMission.AddCommand(new SelfTargetingUnitActionCommand(action as SelfTargetingUnitAction));
			}
		}

		SetPrimaryMission(newMission);
	}

	#endregion

	public void OnTurnStart()
	{
		if (_currentState == AIState.Waiting)
		{
			// If too much time ambushing, cancel.
			if (_turnsInAmbush >= _ambushTurnsTimeout)
			{
				CancelCurrentMission();
			}
			_turnsInAmbush++;
		}
		else
		{
			if (_currentState == AIState.NothingToDo)
			{
				AssignNewMission();
			}
		}
	}

	public void OnTurnEnd()
	{
		// Cancelling here resets the counter to 0 as well as leaving the Waiting state.
		if (_currentState == AIState.Waiting && _turnsInAmbush >= _ambushTurnsTimeout)
		{
			// If too much time ambushing, cancel.
			CancelCurrentMission();
			_turnsInAmbush = 0;
		}
	}
}
