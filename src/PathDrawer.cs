/*
 * Draws a unit's planned order as coloured lines and numbered turn markers. Awake makes three line
 * builders: one for the first turn, one for later turns, and one adjacency segment from where the
 * unit stops to a target beside it. It also makes a single marker for that segment. Per-turn
 * markers come from a pool that grows on demand and is walked by an index. Only ClearPaths rewinds
 * that index, so it should run before AddPath draws a new order.
 */
using System.Collections.Generic;
using QuariVik;
using UnityEngine;

public class PathDrawer : MonoBehaviour
{
	[SerializeField]
	private UnitPathBuilder _lineSegmentPrefab;
    [SerializeField]
    private TurnMarker _multiTurnMarkerPrefab;

    private UnitPathBuilder _currentPath;
    private UnitPathBuilder _multiTurnPath;
    private UnitPathBuilder _adjacencyPath;

    private TurnMarker _adjacentMarker;

    /// <summary>
    /// Next free slot in _multiTurnMarkers; each drawn marker advances it.
    /// </summary>
    private int _currentMultiTurnMarkerIndex = 0;
    private List<TurnMarker> _multiTurnMarkers = new List<TurnMarker>();

    void Awake()
    {
        _currentPath = NewSegment();
        _multiTurnPath = NewSegment();
        _adjacencyPath = NewSegment();

        _adjacentMarker = Instantiate(_multiTurnMarkerPrefab, new Vector3(0,-5,0), Quaternion.identity);

        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
    }

    UnitPathBuilder NewSegment()
    {
        var obj = Instantiate(_lineSegmentPrefab);
        obj.transform.SetParent(transform);
        obj.transform.Reset();
        return obj;
    }

    public void DrawAdjacentSegment(Vector3 pointA, Vector3 pointB, int turn)
    {
        _adjacencyPath.gameObject.SetActive(true);
        // Turn 1 or lower uses the adjacent colour, later turns the multi-turn colour.
        _adjacencyPath.Set(turn <= 1 ? InkPot.Instance.AdjacentPathColor : InkPot.Instance.MultiTurnColor, pointA, pointB);
        _adjacentMarker.gameObject.SetActive(true);
        _adjacentMarker.SetAdjacentMarker(turn, TurnMarkerType.Action);
        _adjacentMarker.transform.position = pointB;
    }

    public void HideAdjacentSegment()
    {
        _adjacencyPath.gameObject.SetActive(false);
        _adjacentMarker.gameObject.SetActive(false);
    }

	public void AddPath(UnitOrder order, Color colour)
	{
        UIManager.Instance.ClearPreviewMesh();

        // One marker per turn with an end cell, typed Move when that end's action is a MoveAction
        // and Action otherwise.
        for (int i = 0; i < order.TotalTurns; ++i)
        {
            if (order.GetTurnPathEndCell(i) != null)
            {
                DrawNextMultiTurnMarker(order.GetTurnPathEndCell(i).Position, i + 1, (order.GetTurnPathEndOrderCell(i).Action is MoveAction) ? TurnMarkerType.Move : TurnMarkerType.Action);
            }
        }

        if (order.TotalLength > 1)
        {
            // When the final action can be done from a cell next to the target, the adjacency
            // segment runs from the stopping cell to the target.
            if (order.Turns[order.TotalTurns - 1].Cells[order.Turns[order.TotalTurns - 1].Cells.Count - 1].Action
                .CanPerformFromAdjacentCells(order.Target.GetCell()))
            {
                Cell EndCell;

                // With more than one cell in the last turn, the stopping cell is the target of the
                // order cell fetched with offset -2. An extra Move marker goes there, flagged as
                // last turn when the order spans more than one turn.
                if (order.Turns[order.TotalTurns - 1].Count > 1)
                {
                    EndCell = order.GetTurnPathEndOrderCell(order.TotalTurns - 1, -2).Target.GetCell();
                    DrawNextMultiTurnMarker(EndCell.Position, order.TotalTurns, TurnMarkerType.Move, order.TotalTurns > 1);
                }
                else
                {
                    EndCell = order[order.TotalLength - 1];
                }

                Cell TargetCell = order.GetTurnPathEndOrderCell(order.TotalTurns - 1).Target.GetCell();

                if (EndCell != TargetCell)
                {
                    DrawAdjacentSegment(EndCell.Position, TargetCell.Position, order.TotalTurns);
                }
            }
            else
            {
                HideAdjacentSegment();
            }
        }
        else
        {
            // For orders of length 1 or less, the segment starts at the unit's own cell.
            var LastStep = order.GetTurnPathEndOrderCell(order.TotalTurns - 1);
            if (LastStep.Target != null)
            {
                Cell PathEndCell = order.Unit.Cell;
                Cell TargetCell = LastStep.Target.GetCell();

                if (PathEndCell != TargetCell)
                {
                    DrawAdjacentSegment(PathEndCell.Position, TargetCell.Position, order.TotalTurns);
                }
            }
        }

        if (order.HasActions && order.CurrentAction.Action is IPreviewAction)
        {
            IPreviewAction action = order.CurrentAction.Action as IPreviewAction;
            
            Mesh previewMesh = action.GetMesh();
            if (previewMesh != null)
            {
                UIManager.Instance.ShowPreviewMesh(previewMesh, order.Target.GetCell().Position);
            }
        }

        // Steps below the first turn's step count go to the first-turn line and the rest to the
        // multi-turn line, which repeats the last first-turn point so the lines join. With 6 cells
        // and 3 in turn one, PathPoints gets the unit cell and cells 1 to 3, and
        // MultiTurnPathPoints gets cells 3 to 5.
        if (order.TotalLength > 1)
        {
            List<Vector3> PathPoints = new List<Vector3>(order.GetTurnPath(0).Count);
            List<Vector3> MultiTurnPathPoints = new List<Vector3>(order.TotalLength - 1);

            var turnOneStepCount = order.GetTurnPath(0).Count;

            if (turnOneStepCount >= 0)
            {
                PathPoints.Add(order.Actions[0].Action.Unit.Cell.Position);
            }
            else
            {
                MultiTurnPathPoints.Add(order.Actions[0].Action.Unit.Cell.Position);
            }

            for (int i = 0; i < order.TotalLength - 1; ++i)
            {
                if (i >= turnOneStepCount)
                {
                    if (MultiTurnPathPoints.Count == 0)
                    {
                        MultiTurnPathPoints.Add(order[i].Position);
                    }

                    MultiTurnPathPoints.Add(order[i + 1].Position);
                }
                else
                {
                    if (PathPoints.Count == 0)
                    {
                        PathPoints.Add(order[i].Position);
                    }

                    PathPoints.Add(order[i + 1].Position);
                }
            }

            // A line needs two points, so a shorter list leaves its segment hidden.
            _currentPath.gameObject.SetActive(PathPoints.Count > 1);
            _currentPath.Set(InkPot.Instance.CurrentPathColor, PathPoints);

            _multiTurnPath.gameObject.SetActive(MultiTurnPathPoints.Count > 1);
            _multiTurnPath.Set(InkPot.Instance.MultiTurnColor, MultiTurnPathPoints);
        }
	}

    /// <summary>
    /// Hides everything and rewinds the marker index, keeping the pooled markers for reuse.
    /// </summary>
    public void ClearPaths()
    {
        _currentPath.gameObject.SetActive(false);
        _multiTurnPath.gameObject.SetActive(false);
        _adjacencyPath.gameObject.SetActive(false);
        _adjacentMarker.gameObject.SetActive(false);

        UIManager.Instance.ClearPreviewMesh();

        _currentMultiTurnMarkerIndex = 0;

        for (int i = 0; i < _multiTurnMarkers.Count; i++)
        {
            _multiTurnMarkers[i].gameObject.SetActive(false);
        }
    }

    private void DrawNextMultiTurnMarker(Vector3 position, int turn, TurnMarkerType markerType, bool lastTurn = false)
    {
        // The pool grows only when the index reaches its end, and new markers are parented to this
        // object.
        while(_multiTurnMarkers.Count <= _currentMultiTurnMarkerIndex)
        {
            var go = Instantiate(_multiTurnMarkerPrefab, new Vector3(0,-5,0), Quaternion.identity);
            go.transform.parent = transform;
            _multiTurnMarkers.Add(go);
        }

        _multiTurnMarkers[_currentMultiTurnMarkerIndex].gameObject.SetActive(true);
        _multiTurnMarkers[_currentMultiTurnMarkerIndex].transform.position = position;
        _multiTurnMarkers[_currentMultiTurnMarkerIndex].SetMarkerTurn(turn, markerType, lastTurn);

        _currentMultiTurnMarkerIndex++;
    }
}
