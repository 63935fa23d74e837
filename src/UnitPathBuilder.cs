using System.Collections.Generic;
using QuariVik;
using UnityEngine;

/// <summary>
/// Feeds the points of a drawn unit path to the extrusion on this object, which builds the path's line mesh.
/// </summary>
[RequireComponent(typeof(Extrusion))]
public class UnitPathBuilder : ExtrusionBehaviour, IPathBuilder
{
    private readonly List<Vector3> _points = new List<Vector3>();

    public void Set(Color colour, Vector3 pointA, Vector3 pointB)
    {
        _points.Clear();
        _points.Add(pointA);
        _points.Add(pointB);
        Rebuild(colour);
    }

    public void Set(Color colour, List<Vector3> points)
    {
        _points.Clear();
        _points.AddRange(points);
        Rebuild(colour);
    }

    public void BuildPath(bool closed, List<ExtrusionPathPoint> path)
    {
        for (int i = 0; i < _points.Count; i++)
        {
            path.Add(new ExtrusionPathPoint(transform.InverseTransformPoint(_points[i])));
        }
    }

    private void Rebuild(Color colour)
    {
        Builder.color = colour;
        Builder.DirtyMesh();
    }
}
