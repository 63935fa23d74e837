/*
 * Links units into a convoy where each follower moves into the cell its leader has just left.
 * Follow/Lead and ClearFollower/ClearLeader call each other so that both sides of a link stay in
 * agreement. When a leader moves, path-listener callbacks pass down the chain. MovementStarted
 * gives each follower a trimmed copy of the path, Move raises the follower's _maxCell allowance
 * and starts FollowRoutine, and MovementEnded sets the flags that end it. In instant-execution
 * mode, cell changes pass down the chain instead through OnMyCellOccupationChanged and UpdateCell.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Retro.Collections;

public class FollowAction : TargetableUnitAction, IPathMovementListener, IUnitStance, IOmissionSource, ICellObjectOccupationListener, IUnitStoredListener
{
	[SerializeField]
	private bool _canFollow;
	public bool CanFollow { get { return _canFollow; } }

	[SerializeField]
	private bool _canLead;
	public bool CanLead { get { return _canLead; } }

	/// <summary>
	/// The unit this one trails. OnTargetClicked, Follow and Lead set it; ClearLeader and
	/// ExitStance null it.
	/// </summary>
	private FollowAction _leader;
	public FollowAction Leader { get { return _leader; } }
	public bool HasLeader { get { return _leader != null; } }
	/// <summary>
	/// IsLeader is the same test as HasFollower, and IsFollower is the same test as HasLeader.
	/// </summary>
	public bool IsLeader { get { return _follower != null; } }

	private FollowAction _follower;
	public FollowAction Follower { get { return _follower; } }
	public bool HasFollower { get { return _follower != null; } }
	public bool IsFollower { get { return _leader != null; } }

	/// <summary>
	/// Text set by FollowRoutine to show which wait or step it is in.
	/// </summary>
	public string status;

	private bool _isFollowing;
	/// <summary>
	/// Fractional terrain cost carried between UpdateCell calls, so that only whole action points
	/// are consumed.
	/// </summary>
	private float _actionPointAccumulation;
    /// <summary>
    /// The cell this unit most recently vacated, which is the cell its follower steps into next.
    /// </summary>
    private Cell _trailCell;
	public Cell TrailCell { get { return _trailCell; } }

	private IMoveAnimator _animator;
	public IMoveAnimator Animator { get { return _animator; } }

	public override string GetTooltipText() { return string.Empty; }
	public override bool ShowButton { get { return false; } }

    public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);

		// Fills the list created by the field initializer at the bottom of the class.
		GetComponentsInChildren<IFollowListener>(_followListeners);
		_animator = GetComponentInChildren<IMoveAnimator>();
	}

	public override void OnTargetClicked(ITargetable target)
    {
		base.OnTargetClicked(target);

		// Only a Unit carrying a FollowAction becomes the leader, and only this side's link is set
		// here.
		if (!(target is Unit))
			return;

		FollowAction targetAction = (target as Unit).GetComponent<FollowAction>();

		if (targetAction == null)
			return;

		_leader = targetAction;
	}

	/// <summary>
	/// Offers the primary-occupancy unit on the cell only when that unit has a ConvoyAction.
	/// </summary>
	public override ITargetable GetTargetAtCell(Cell targetCell)
	{
		if (targetCell.HasUnit(Unit.PrimaryOccupancyType))
		{
			Unit unit = targetCell.GetUnit(Unit.PrimaryOccupancyType);
			if (unit.HasComponent<ConvoyAction>())
				return unit;
		}

		return null;
	}

	/// <summary>
	/// Follow and Lead call each other, and each guard stops once the other side already points
	/// back. For example, A.Follow(B) sets A's leader, then B.Lead(A) sets B's follower, and B's
	/// call back ends because A.Leader is already B.
	/// </summary>
	public void Follow(FollowAction leader)
	{
		_leader = leader;

		if (_leader.Follower != this)
			_leader.Lead(this);
	}
	public void Lead(FollowAction follower)
	{
		_follower = follower;

		if (_follower.Leader != this)
			_follower.Follow(this);
	}

    /// <summary>
    /// Waits one frame when the unit has a move action, then enters the follow stance.
    /// </summary>
    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
		if (Unit.HasMoveAction)
			yield return null;
		
		Unit.EnterStance(this);
    }

	public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
	{
		// With no previous cell, a trail cell is picked from the neighbours instead.
		_trailCell = oldCell;

		if (_trailCell == null)
		{
			List<Cell> neighbours = ListPool<Cell>.Get();
			CellManager.Instance.GetNeighbours(newCell, neighbours);
			// The plane's normal is the unit's forward, so neighbours with signed distance up to
			// 0.1 (beside or behind the unit) are kept.
			Plane movePlane = new Plane(transform.forward, transform.position);
			neighbours.RemoveAll((Cell n) =>
			{
				return movePlane.GetDistanceToPoint(n.Position) > 0.1f;
			});

			neighbours.ForEach((Cell n) =>
			{
				Debug.DrawRay(n.Position, Vector3.up * 80, Color.yellow, 5);
			});

			// Highway is preferred, then Road.
			_trailCell = neighbours.Find((Cell n) =>
			{
				return n.TerrainType == TerrainType.Highway;
			});

			if (_trailCell == null)
			{
				_trailCell = neighbours.Find((Cell n) =>
				{
					return n.TerrainType == TerrainType.Road;
				});
			}

			if (_trailCell == null)
			{
				neighbours.Sort(delegate(Cell a, Cell b)
				{
					Vector3 aSort = newCell.FlatPosition - a.FlatPosition; float aSortDot = Vector3.Dot(aSort, transform.forward.WithY(0).normalized);
					return aSortDot.CompareTo(Vector3.Dot(newCell.FlatPosition - b.FlatPosition, transform.forward.WithY(0).normalized));
				});

				_trailCell = neighbours.Find((Cell n) =>
				{
					return n.TerrainType == TerrainType.Road;
				});
			}

			ListPool<Cell>.Release(neighbours);
		}

        // A unit without Health always passes the step on; a unit with Health passes it on only
        // while alive.
        if (_follower != null)
		{
            if (!_unit.HasHealth || _unit.Health.IsAlive)
                _follower.UpdateCell(this);
		}
	}

	/// <summary>
	/// Puts this follower into its leader's trail cell and charges action points for the terrain.
	/// Without a leader it only logs.
	/// </summary>
	public void UpdateCell(FollowAction leader)
	{
		if (Leader == null)
		{
			Debug.LogFormat("<color=red>{0}</color> is trying to move {1}", leader, this);
		}

		if (HasLeader)
		{
			Cell cell = Leader.TrailCell;
	
			if (cell == null)
				return;
	
			if (Unit.HasActionPoints && Unit.HasMoveAction)
			{
				// Example: at a cost of 0.6 per cell, the first step leaves 0.6, and the second
				// reaches 1.2, consuming 1 point and keeping 0.2. Because the test is strictly
				// greater than 1, a total of exactly 1.0 waits for the next step.
				_actionPointAccumulation += Unit.MoveAction.GetTerrainTraversalCost(cell.TerrainType);
				if (_actionPointAccumulation > 1f)
				{
                    int pointsToConsume = Mathf.FloorToInt(_actionPointAccumulation);
                    Unit.ActionPoints.TryConsumePoints(pointsToConsume);
					_actionPointAccumulation -= pointsToConsume;
				}
			}

			// The cell changes here only in instant-execution mode; otherwise FollowRoutine moves
			// the unit.
			if (CommandManager.HasInstance && CommandManager.Instance.InstantExecution)
			{
				_unit.ChangeCell(Leader.TrailCell);

				// Faces the leader's current cell with height flattened out.
				if (Leader.Unit.Cell != null)
					_unit.transform.rotation = Quaternion.LookRotation(VectorExtensions.WithY(Leader.Unit.Cell.Position - _unit.Cell.Position, 0f), Vector3.up);
			}

			// When the leader is inside a storage, the follower tries to garrison as well.
			if (_leader.Unit.CurrentStorage != null)
				Unit.TryGarrison();
		}
	}

	public bool IsStopped { get { return _stopped; } }

	/// <summary>
	/// Path this unit walks, with index 0 as its starting cell. FollowRoutine moves from cells[i-1]
	/// to cells[i].
	/// </summary>
	private List<Cell> cells = new List<Cell>();
	private int _index;
	/// <summary>
	/// Highest path index FollowRoutine may advance to. Move raises it, as does the leader's own
	/// routine; it is reset to 0 when a routine ends or a movement starts.
	/// </summary>
	private int _maxCell;
	private bool _interrupted;
	public bool _stopped;

    /// <summary>
    /// Copies the leader's path. A follower then makes the path start at its own cell, either by
    /// cutting the path at its position or by prepending its cell.
    /// </summary>
    public void MovementStarted(List<Cell> pathCells)
    {
		cells.Clear();
		cells.AddRange(pathCells);
		_maxCell = 0;
		_interrupted = false;
		_stopped = false;

		if (HasLeader)
		{
			int startIndex = cells.FindIndex((Cell c) => { return c == _unit.Cell; });
			// A startIndex of 0 (already first) or -1 (not on the path) both take the else branch.
			if (startIndex > 0)
			{
				cells.RemoveRange(0, startIndex);
			}
			else
			{
				List<Cell> neighbours = ListPool<Cell>.Get();
				CellManager.Instance.GetNeighbours(_unit.Cell, neighbours);
				if (neighbours.Contains(cells[0]))
				{
					cells.Insert(0, _unit.Cell);
				}
				else
				{
					// When the path start is not adjacent, a path is requested; its cells are only
					// drawn, and the current cell is still prepended if the path is non-empty.
					UnitPath path = Pathfinder.Instance.GetPath(Unit.Cell, cells[0], _unit, false, false);
					if (path.AllCells.Count > 0)
					{
						List<Cell> _allCells = new List<Cell>(path.AllCells);
						startIndex = _allCells.FindIndex((Cell c) => { return c == cells[0]; });
						_allCells.ForEach((Cell c) => { Debug.DrawRay(c.Position, Vector3.up * 100, Color.magenta, 1000f); });
						cells.Insert(0, Unit.Cell);
					}
				}
				
				ListPool<Cell>.Release(neighbours);
			}
		}

		if (HasFollower)
		{
			// A middle unit drops its last cell before handing the path on. The head leader hands
			// on its full list, which the follower copies.
			Follower.MovementStarted(HasLeader ? cells.GetRange(0, cells.Count - 1) : cells);
		}
    }
	private Coroutine _followRoutine;
	private int _waitCount;
    private Cell _startCell;
	private Cell _endCell;

	/// <summary>
	/// Advances i from 1 up to cells.Count - 2, so the unit stops one cell short of the path's end.
	/// Before each step it waits until i is within _maxCell and a cell it can stop on is within
	/// reach.
	/// </summary>
	private IEnumerator FollowRoutine()
	{
		int i = 1;
		bool stopFollowing = false;
		while (i < cells.Count - 1)
		{
			_index = i;
			// An interruption ends this wait; a plain stop does not.
			while (i > _maxCell)
			{
				status = String.Format("Waiting for cell i: {0} maxCell: {1} ({2})", i, _maxCell, _waitCount++);
				if(_interrupted)
				{
					stopFollowing = true;
					break;
				}

				yield return null;
			}

			if (stopFollowing)
				break;

			if (_maxCell <= cells.Count)
			{
				bool waitForOpenCell = true;
				bool anyOpenCells = false;
				// Loops until some cell from i to _maxCell allows stopping, giving up only once
				// the movement has stopped or been interrupted.
				while (waitForOpenCell)
				{
					status = "Checking any open cells";

					for(int n = i; n < cells.Count; ++n)
					{
						if (_unit.MoveAction.CanStopOnCell(cells[n]))
						{
							anyOpenCells = true;
							break;
						}
					}

					if (anyOpenCells)
					{
						status = String.Format("Waiting for open cell {0}", _waitCount);

						for (int n = i; n <= _maxCell && n < cells.Count; ++n)
						{
							if (_unit.MoveAction.CanStopOnCell(cells[n]))
							{
								waitForOpenCell = false;
								break;
							}
						}
					}
					if (waitForOpenCell && (_stopped || _interrupted))
					{
						stopFollowing = true;
						break;
					}

					if (waitForOpenCell)
						yield return null;
				}
			}

			if (stopFollowing)
				break;

			_startCell = cells[i - 1];
			_endCell = cells[i];

			status = "Moving to next cell";
			// The animation runs on CommandManager's coroutine host, and the cell changes only
			// after it finishes.
			yield return CommandManager.Instance.StartCoroutine(_animator.PlayMoveAnimation(cells, cells[i - 1], cells[i]));

			// A middle unit lets its follower advance one more cell per completed step.
			if (HasLeader && HasFollower)
				Follower._maxCell++;

			_unit.ChangeCell(_endCell);
			i++;
		}

		status = "Stopped";
		_maxCell = 0;
		cells.Clear();
		// Clearing the handle lets Move start a fresh routine.
		_followRoutine = null;
	}

	/// <summary>
	/// Called for each leader step. A follower that is not moving itself gains one step of
	/// allowance when its leader is the head or is moving, and starts its routine if none is
	/// running. The call then passes down the chain.
	/// </summary>
	public void Move(Cell startCell, Cell endCell)
	{
		if (HasLeader && !_unit.MoveAction.IsMoving)
        {
			if(!Leader.HasLeader || Leader.Unit.MoveAction.IsMoving)
				_maxCell++;

			if (_followRoutine == null)
				_followRoutine = CommandManager.Instance.StartCoroutine(FollowRoutine());
		}

		if (HasFollower)
			Follower.Move(TrailCell, startCell);
	}

	public void MovementEnded(bool wasInterrupted)
	{
		// Passing the end down first makes the whole chain receive the stop flags.
		if (HasFollower)
			Follower.MovementEnded(wasInterrupted);

		_interrupted = wasInterrupted;
		_stopped = true;
	}

	/// <summary>
	/// Cyan marks the current index, green the start cell, blue the end cell, red the last cell and
	/// yellow all others. A larger magenta sphere marks _maxCell.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		if (HasLeader)
		{
			for (int n = 0; n < cells.Count; ++n)
			{
				if (n == _index)
				{
					Gizmos.color = Color.cyan;
				}
				else
				if (cells[n] == _startCell)
				{
					Gizmos.color = Color.green;
				}
				else
				if(cells[n] == _endCell)
				{
					Gizmos.color = Color.blue;
				}
				else
				if(n == cells.Count - 1)
				{
					Gizmos.color = Color.red;
				}
				else
				{
					Gizmos.color = Color.yellow;
				}

				Gizmos.DrawSphere(cells[n].Position + Vector3.up * 10, 3);
				if (n > 0)
					Gizmos.DrawLine(cells[n].Position + Vector3.up * 10, cells[n - 1].Position + Vector3.up * 10);

				if (_maxCell == n)
				{
					Gizmos.color = Color.magenta;
					Gizmos.DrawSphere(cells[n].Position + Vector3.up * 15, 5f);
				}
			}
		}
	}

    /// <summary>
    /// Registers this component as an omission source and notifies the follow listeners; it returns
    /// no coroutine for the caller to wait on.
    /// </summary>
    public Coroutine EnterStance()
    {
		_isFollowing = true;
        _unit.AddOmissionSource(this);

		for (int n = 0; n < _followListeners.Count; ++n)
		{
			_followListeners[n].OnEnterFollow();
		}

        return null;
    }

    public Coroutine ExitStance()
    {
		_isFollowing = false;
        _unit.RemoveOmissionSource(this);

		for (int n = 0; n < _followListeners.Count; ++n)
		{
			_followListeners[n].OnExitFollow();
		}

		// Nulls this unit's own links directly, without the ClearLeader/ClearFollower handshake.
		_leader = null;
		_follower = null;

        return null;
    }

	/// <summary>
	/// The field is nulled before the call back, so the partner's reverse call fails its equality
	/// check and the recursion ends.
	/// </summary>
	public void ClearFollower(FollowAction follower)
	{
		if (Follower == follower)
		{
			_follower = null;
			follower.ClearLeader(this);
		}
	}
	public void ClearLeader(FollowAction leader)
	{
		if (Leader == leader)
		{
			_leader = null;
			leader.ClearFollower(this);
		}
    }

	/// <summary>
	/// The follower tries to garrison alongside this unit before both links are detached.
	/// </summary>
	public void OnStored(UnitStorage storage)
	{
		if(_follower != null)
		{
			_follower.Unit.TryGarrison();
			ClearFollower(_follower);
		}

		if (_leader != null)
			ClearLeader(_leader);
	}

	public void OnUnstored(Cell newCell) { }

    /// <summary>
    /// Returns the Unity object name through base.name.
    /// </summary>
    string IOmissionSource.name
    {
		get
		{
			return base.name;
		}
    }

	private List<IFollowListener> _followListeners = new List<IFollowListener>();
}
