/*
 * Moves the parent unit in a straight line from the source cell to the destination cell over a
 * fixed time, ignoring the cells in between. It steps once per physics tick until the time elapses
 * or InteruptMoveAnimation sets the flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BasicPathMovementAnimator : MonoBehaviour, IMoveAnimator
{
	[SerializeField]
	private float _durationPerCell = 0.2f;
	private MoveAction _moveAction;
	private Unit _unit;
	private bool _interrupted;
	public Vector3 VisualOrigin
	{
		get
		{
			return _unit.transform.position;
		}
	}

	private void Awake()
	{
		_moveAction = GetComponentInParent<MoveAction>();
		_unit = GetComponentInParent<Unit>();
	}

	public IEnumerator PlayMoveAnimation(List<Cell> path, Cell sourceCell, Cell destinationCell)
	{
		_interrupted = false;
		Duration duration = new Duration(_durationPerCell, false);
		while (!duration.HasElapsed && !_interrupted)
		{
			_unit.transform.position = Vector3.Lerp(sourceCell.Position, destinationCell.Position, duration.ProportionElapsed);
			yield return new WaitForFixedUpdate();
		}
		// Snaps to the destination even when interrupted early.
		_unit.transform.position = destinationCell.Position;
	}

	public void SnapToTerrainHeight()
	{
	}

	public void InteruptMoveAnimation()
	{
		_interrupted = true;
	}
}
