using System.Collections.Generic;
using QuariVik;
using UnityEngine;

/// <summary>
/// Shapes the ends of a river path: scales its width near the start and the end, and fades the ends out.
/// </summary>
public class RiverPathModifier : ExtrusionBehaviour, IPathModifier
{
    [SerializeField]
    private bool _isRiver = true;
    [SerializeField]
    private bool _fadeStart;
    [SerializeField]
    private bool _fadeEnd;
    [SerializeField]
    private float _startScale = 1f;
    [SerializeField, MinValue(0f)]
    private float _startScaleDistance;
    [SerializeField]
    private float _endScale = 1f;
    [SerializeField, MinValue(0f)]
    private float _endScaleDistance;

    public bool IsRiver { get { return _isRiver; } set { _isRiver = value; Builder.DirtyMesh(); } }
    public bool FadeStart { get { return _fadeStart; } set { _fadeStart = value; Builder.DirtyMesh(); } }
    public bool FadeEnd { get { return _fadeEnd; } set { _fadeEnd = value; Builder.DirtyMesh(); } }
    public float StartScale { get { return _startScale; } set { _startScale = value; Builder.DirtyMesh(); } }
    public float StartScaleDistance { get { return _startScaleDistance; } set { _startScaleDistance = value; Builder.DirtyMesh(); } }
    public float EndScale { get { return _endScale; } set { _endScale = value; Builder.DirtyMesh(); } }
    public float EndScaleDistance { get { return _endScaleDistance; } set { _endScaleDistance = value; Builder.DirtyMesh(); } }

    public void ModifyPath(bool closed, List<ExtrusionPathPoint> path)
    {
        if (!_isRiver || closed || path.Count < 2)
        {
            return;
        }

        float[] distances = new float[path.Count];
        for (int i = 1; i < path.Count; i++)
        {
            distances[i] = distances[i - 1] + Vector3.Distance(path[i - 1].position, path[i].position);
        }
        float length = distances[path.Count - 1];

        for (int i = 0; i < path.Count; i++)
        {
            float scale = 1f;
            if (distances[i] < _startScaleDistance)
            {
                scale *= Mathf.Lerp(_startScale, 1f, distances[i] / _startScaleDistance);
            }
            float fromEnd = length - distances[i];
            if (fromEnd < _endScaleDistance)
            {
                scale *= Mathf.Lerp(_endScale, 1f, fromEnd / _endScaleDistance);
            }
            path[i].scale *= scale;
        }

        if (_fadeStart)
        {
            path[0].color.a = 0f;
        }
        if (_fadeEnd)
        {
            path[path.Count - 1].color.a = 0f;
        }
    }
}
