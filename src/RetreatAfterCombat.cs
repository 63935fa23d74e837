/*
 * Makes a unit leave the field after combat or a finished mission. In Retreat mode it walks to a
 * random reachable cell east of itself; otherwise, or when no such cell is found, it plays a
 * disband animation and is removed. Candidate cells are recomputed whenever the unit changes cell,
 * so the list is ready when TryRetreat starts the coroutine on CommandManager. IsRetreating stays
 * true while the coroutine runs and is cleared on removal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RetreatAfterCombat : UnitBehaviour, ICellObjectOccupationListener, IMissionComplete, ICellObjectLifetime
{
	[Tooltip("Whether or not the unit will completely disband when retreating, or just retreat a few cells to the east.")]
	[SerializeField]
	private RetreatMode _retreatMode;

	[Tooltip("Whether or not the unit will disband/retreat after completing it's mission")]
	[SerializeField]
	private bool _retreatAfterMission;

	[Tooltip("The number of cells to the east that the unit will retreat after combat. (Only applicable if the retreat mode is Retreat)")]
	[ExposeIf("_retreatMode", RetreatMode.Retreat)]
	[SerializeField]
	private IntRange _retreatDistance;

	[Tooltip("Whether or not this unit should retreat after being attacked. Otherwise it will only retreat after it has attacked.")]
	[SerializeField]
	private bool _retreatWhenAttacked;

	[Tooltip("Show Retreatable cells in scene view")]
	[SerializeField]
	private bool _debug;

	/// <summary>
	/// Set at the start of a retreat; cleared after the move finishes, after removal, or in
	/// OnRemove.
	/// </summary>
	private bool _isRetreating;

	private IDisbandAnimator _animator;

	/// <summary>
	/// Reused buffer filled by FindPossibleRetreatPositions and shuffled before each retreat.
	/// </summary>
	private List<Cell> _possibleCells = new List<Cell>();

	public bool IsRetreating => _isRetreating;

	private void Start()
	{
		_animator = GetComponentInChildren<IDisbandAnimator>();
	}

	public Coroutine TryRetreat(Unit attackingUnit)
	{
		// attackingUnit equal to this unit means it was the attacker. The AI's primary mission is
		// abandoned here, before RetreatRoutine repeats the same condition and exits at once when
		// it fails.
		if ((attackingUnit == _unit || _retreatWhenAttacked) && _unit.TryGetComponent<EnemyUnitAI>(out var component))
		{
			component.AbandonPrimaryMission();
		}
		// The returned Coroutine lets callers yield until the move or disband completes.
		return CommandManager.Instance.StartCoroutine(RetreatRoutine(attackingUnit));
	}

	private IEnumerator RetreatRoutine(Unit attackingUnit)
	{
		if (!(attackingUnit == _unit) && !_retreatWhenAttacked)
		{
			yield break;
		}
		_isRetreating = true;
		if (_unit.AI.HasMission)
		{
			_unit.AI.CancelCurrentMission();
		}
		if (_retreatMode == RetreatMode.Retreat)
		{
			UpdateRetreatCells();
			_possibleCells.Shuffle();
			int distance = 1000;
			Cell targetCell = null;
			float time = Time.realtimeSinceStartup;
			if (_unit.IsInStance)
			{
				yield return _unit.CurrentStance.ExitStance();
			}
			// Cells are tried in shuffled order, and the first one whose path length is at most
			// 1.5 × the maximum retreat distance is taken; with Max 4, paths up to 6 qualify.
			for (int i = 0; i < _possibleCells.Count; i++)
			{
				time = Time.realtimeSinceStartup;
				if (_unit.MoveAction.CalculatePath(_possibleCells[i]))
				{
					if (_unit.MoveAction.Order.TotalLength < distance)
					{
						distance = _unit.MoveAction.Order.TotalLength;
					}
					if ((float)_unit.MoveAction.Order.TotalLength <= (float)_retreatDistance.Max * 1.5f)
					{
						targetCell = _possibleCells[i];
						break;
					}
				}
				targetCell = null;
				// When one path calculation has taken over half a frame's unscaled delta, wait a
				// frame so the search is spread out.
				if (Time.realtimeSinceStartup - time > Time.unscaledDeltaTime * 0.5f)
				{
					yield return null;
					time = Time.realtimeSinceStartup;
				}
			}
			// With no qualifying cell, control falls through to the disband path even in Retreat
			// mode.
			if (targetCell != null)
			{
				// The path is recalculated for the chosen cell; if the order is then missing or
				// invalid, the unit is removed without an animation.
				_unit.MoveAction.CalculatePath(targetCell);
				if (_unit.MoveAction.Order != null && _unit.MoveAction.Order.IsValid)
				{
					_unit.MoveAction.Order.CurrentAction.Path.MakeFree();
					yield return _unit.MoveAction.Execute(targetCell);
					_unit.MakeUnavailableThisTurn();
					_isRetreating = false;
				}
				else
				{
					_unit.Remove();
				}
				yield break;
			}
		}
		_unit.MakeUnavailableThisTurn();
		// Under instant execution the animation is skipped, and a single frame is yielded instead.
		if (_animator != null && !CommandManager.Instance.InstantExecution)
		{
			yield return CommandManager.Instance.StartCoroutine(_animator.PlayDisbandAnimation());
		}
		else
		{
			yield return null;
		}
		_unit.Remove();
		yield return null;
		_isRetreating = false;
	}

	/// <summary>
	/// Takes cells within maxDistance, drops those inside radius minDistance - 1, then keeps only
	/// cells not west of the unit and within 60° of +X. With min 2 and max 4, this leaves rings 2
	/// to 4 inside an eastward cone.
	/// </summary>
	private List<Cell> FindPossibleRetreatPositions(int minDistance, int maxDistance, List<Cell> possibleCells)
	{
		possibleCells.Clear();
		CellManager.Instance.GetCellsInRadius(possibleCells, _unit.Cell, maxDistance, false);
		Vector3 position = _unit.Cell.FlatPosition;
		if (minDistance > 0)
		{
			List<Cell> excludeCells = new List<Cell>();
			CellManager.Instance.GetCellsInRadius(excludeCells, _unit.Cell, minDistance - 1, false);
			possibleCells.RemoveAll((Cell c) => excludeCells.Contains(c));
		}
		possibleCells.RemoveAll((Cell c) => c.FlatPosition.x < position.x || Vector3.Angle((c.Position - position).normalized, Vector3.right) > 60f);
		return possibleCells;
	}

	private void UpdateRetreatCells()
	{
		if (_unit != null && _unit.Cell != null)
		{
			FindPossibleRetreatPositions(_retreatDistance.Min, _retreatDistance.Max, _possibleCells);
			if (_possibleCells.Count == 0)
			{
				// Fallback when the min..max band is empty: search 1..Min instead.
				FindPossibleRetreatPositions(1, _retreatDistance.Min, _possibleCells);
			}
		}
	}

	public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
	{
		// Keeps the candidate list current as the unit moves.
		UpdateRetreatCells();
	}

	public void OnMissionComplete()
	{
		if (_retreatAfterMission)
		{
			TryRetreat(_unit);
		}
	}

	public void OnRemove()
	{
		_isRetreating = false;
	}
}
