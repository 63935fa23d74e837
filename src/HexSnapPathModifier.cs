/*
 * Snaps an extrusion path onto hex cell centres and then rebuilds it from those cells. ModifyPath
 * fills the public cells list, prunes sharp turns with PointAngle, and looks up each kept cell on
 * the original path with ClosestSegmentOnPath. This lookup interpolates scale, up axis and colour
 * for the new points.
 */
using QuariVik;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class HexSnapPathModifier : ExtrusionBehaviour, IPathModifier
{
    [SerializeField]
    [Range(0, 180)]
    private float               _angleThreshold = 120.0f;
    [SerializeField]
    [Range(0, 1)]
    private float               _heightOffset = 0.1f;

    public List<Vector3>        cells = new List<Vector3>();

    protected override void OnEnable()
    {
        Builder.DirtyPathModifiers();
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        Builder.DirtyPathModifiers();
        base.OnDisable();
    }

    void Start()
    {

    }

    /// <summary>
    /// Brute-force scan of every segment by squared distance; returns the clamped alpha on the
    /// nearest one, with segment -1 if the path has fewer than two points. Ties keep the earlier
    /// segment.
    /// </summary>
    private float ClosestSegmentOnPath(Vector3 testPoint, List<ExtrusionPathPoint> path, out int segment)
    {
        float dist = float.PositiveInfinity;
        segment = -1;
        float testDist = 0.0f;
        float path_t = 0.0f;
        float closest_t = 0.0f;

        for (int i = 1; i < path.Count; ++i)
        {
            path_t = RetroMath.LinePointIntersectionAlphaClamped(path[i - 1].position, path[i].position, testPoint);
            Vector3 p = Vector3.Lerp(path[i - 1].position, path[i].position, path_t);

            // Raw check - Path segments or corners only for now
            testDist = (testPoint - p).sqrMagnitude;
            if (testDist < dist)
            {
                dist = testDist;
                segment = i - 1;
                closest_t = path_t;
            }
        }

        return closest_t;
    }

    public void ModifyPath(bool closed, List<ExtrusionPathPoint> path)
    {
        if (path.Count < 2)
        {
            return;
        }

        cells.Clear();

        Vector3 p;
        for (int i = 0; i < path.Count; ++i)
        {
            // Snapping happens in world space, and the height offset is added after snapping.
            p = HexCoordinate.GetNearestHexPosition(transform.TransformPoint(path[i].position));
            p.y += _heightOffset;

            // Exact duplicates are skipped, so neighbouring points inside one hex collapse to a
            // single cell.
            if(cells.Contains(p))
            {
                continue;
            }

            cells.Add(p);
        }

        // Remove offending points
        bool outOfRange = true;
        // Vector3.Angle never exceeds 180, so a threshold of 180 skips pruning entirely. Each pass
        // removes one cell and rescans, since a removal changes its neighbours' angles.
        while (outOfRange && _angleThreshold < 180.0f)
        {
            outOfRange = false;
            float angle;
            for (int i = cells.Count - 1; i >= 0; --i)
            {
                angle = PointAngle(cells, i, closed);
                if (angle > _angleThreshold)
                {
                    cells.RemoveAt(i);
                    outOfRange = true;
                    break;
                }
            }
        }

        // Rebuild the points using the closest points
        List<ExtrusionPathPoint> input = new List<ExtrusionPathPoint>(path);

        path.Clear();

        int segment;
        float lerp;
        for(int i = 0; i < cells.Count; ++i)
        {
            cells[i] = transform.InverseTransformPoint(cells[i]);
            lerp = ClosestSegmentOnPath(cells[i], input, out segment);
            path.Add(new ExtrusionPathPoint(cells[i], Vector3.Lerp(input[segment].scale, input[segment + 1].scale, lerp), Vector3.Lerp(input[segment].upAxis, input[segment + 1].upAxis, lerp), Color.Lerp(input[segment].color, input[segment + 1].color, lerp)));
        }
    }

    float PointAngle(List<Vector3> path, int index, bool closed)
    {
        int prev = index - 1;
        int current = index;
        int next = index + 1;

        if (closed)
        {
            if (index == 0)
            {
                prev = path.Count - 1;
            }
            if (index >= path.Count - 1)
            {
                next = 0;
            }
        }
        else
        {
            // Open paths never prune their endpoints.
            if (index <= 0 || index >= path.Count - 1)
            {
                return 0;
            }
        }
        
        // Straight gives 0 and a full reversal gives 180. For example, (0,0,0)→(1,0,0)→(0,0,1)
        // turns 135 degrees, above the default 120, so the middle cell is removed.
        return Vector3.Angle(path[current] - path[prev], path[next] - path[current]);
    }
}
