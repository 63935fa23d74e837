/*
 * Snaps every point of an extrusion path onto the active terrain and lifts it by a height offset,
 * along world up or a blend of up and the terrain normal. Points are taken from local space to
 * world space for sampling and written back in local space. Enabling or disabling the component
 * marks the builder's path modifiers dirty so the path is rebuilt, and a transform notification
 * marks the mesh dirty.
 */
using QuariVik;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ConformToTerrainModifier : ExtrusionBehaviour, IPathModifier, IOnTransformed
{
    [SerializeField]
    [Range(0, 1)]
    private float           _useNormal = 0.0f;
    [SerializeField]
    private float           _heightOffset = 0.1f;

    public List<Vector3>    cells = new List<Vector3>();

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

    /// <summary>
    /// Leaves the path untouched when it is empty or when there is no active terrain with data.
    /// </summary>
    public void ModifyPath(bool closed, List<ExtrusionPathPoint> path)
    {
        if (path.Count < 1)
        {
            return;
        }

        Terrain t = Terrain.activeTerrain;
        if (t == null || t.terrainData == null)
        {
            return;
        }

        float height;
        Vector3 p, normal, terrainUv;
        for (int i = 0; i < path.Count; ++i)
        {
            p = transform.TransformPoint(path[i].position);

            height = t.SampleHeight(p);

            // Try and match the normal, otherwise it can look silly.
            if(_useNormal > 0)
            {
                // Need UV values! damnit
                p.y = height;
                // Terrain-relative position divided by terrain size gives 0..1 coordinates, e.g. x
                // = 250 on a 1000-wide terrain gives 0.25.
                terrainUv = t.transform.InverseTransformPoint(p);
                terrainUv.x /= t.terrainData.size.x;
                terrainUv.z /= t.terrainData.size.z;
                normal = t.terrainData.GetInterpolatedNormal(terrainUv.x, terrainUv.z);

                // With _useNormal 0.5 the offset points halfway between up and the normal;
                // blending two different unit vectors gives a shorter vector, so the lift is
                // slightly below _heightOffset.
                p += Vector3.Lerp(Vector3.up, normal, _useNormal) * _heightOffset;
            }
            else
            {
                p.y = height + _heightOffset;
            }
            
            // Written back in local space because the path points are stored relative to this
            // transform.
            path[i].position = transform.InverseTransformPoint(p);
        }
    }

    // Patch Snapper Changed
    public void OnTransformed(Transform transform)
    {
        Builder.DirtyMesh();
    }
}
