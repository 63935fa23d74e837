/*
 * Refills the unit's goods at once from the closest resupply point in range. CanBePerformedNow
 * runs the search in CheckNearbyResupplyPoints and caches the winning point in a field, which
 * ExecutionRoutine then uses after panning the camera, so the check has to run before execution.
 * Selecting the action highlights the radius of every resupply point with a positive instant
 * radius, and deselecting clears the world pings.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(RationConsumer))]
public class InstantResupplyAction : SelfTargetingUnitAction, ISelectable
{
    ResupplyPoint _nearestResupplyPoint;
    RationConsumer _rationConsumer;

    public override string GetTooltipText()
    {
        return "Instantly resupply from a nearby base";
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        // RequireComponent makes sure the consumer exists; CanBePerformedNow uses it to refuse the
        // action when the unit's goods are already full.
        _rationConsumer = GetComponent<RationConsumer>();
    }

    protected override IEnumerator ExecutionRoutine()
    {
        // Focus on the unit first.
        yield return FollowCamera.Instance.View(transform.position, 0.5f);

        if (!CommandManager.Instance.InstantExecution)
        {
            yield return new WaitForSeconds(0.25f);
        }

        // Uses the point cached by the most recent CheckNearbyResupplyPoints call.
        _nearestResupplyPoint.TryFullyResupplyUnit(_unit);
    }

    public override bool CanBePerformedNow()
    {
        return
            _unit.IsAlive &&
            _unit.Cell != null &&
            !_unit.IsStored &&
            !_rationConsumer.IsGoodsFull &&
            CheckNearbyResupplyPoints();
    }

    /// <summary>
    /// Only resupply points owned by the unit's player are scanned. A point qualifies when its
    /// radius is positive, the unit is within that radius and it has rations; strict less-than
    /// keeps the first of equally near points. Example: radii 3 and 5 at distances 4 and 2 pick the
    /// second point, since 4 exceeds 3.
    /// </summary>
    bool CheckNearbyResupplyPoints()
    {
        ResupplyPoint[] resupplyPoints = _unit.Player.GetStructureBehaviours<ResupplyPoint>();
        _nearestResupplyPoint = null;
        int nearestDistance = int.MaxValue;

        for (int i = 0; i < resupplyPoints.Length; i++)
        {
            int distance = _unit.Cell.Coordinate.DistanceTo(resupplyPoints[i].Structure.Cell.Coordinate);
            if (resupplyPoints[i].InstantResupplyActionRadius > 0 && distance <= resupplyPoints[i].InstantResupplyActionRadius
                && resupplyPoints[i].HasRations && distance < nearestDistance)
            {
                nearestDistance = distance;
                _nearestResupplyPoint = resupplyPoints[i];
            }
        }
        return _nearestResupplyPoint != null;
    }

#region ISelectable implementation

    public void OnSelected()
    {
        // Unlike the search, this highlights qualifying points of every player, not only the
        // unit's own.
        ResupplyPoint[] resupplyPoints = FindObjectsOfType<ResupplyPoint>();
        for(int i = 0; i < resupplyPoints.Length; i++)
        {
            if (resupplyPoints[i].InstantResupplyActionRadius > 0)
            {
                resupplyPoints[i].HighlightInstantResupplyRadius();
            }
        }
    }

    public void OnDeselected()
    {
        GameCamera.Instance.HighlightWorld.ClearPings();
    }

#endregion ISelectable implementation
}
