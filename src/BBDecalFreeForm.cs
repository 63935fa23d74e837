/*
 * Describes a decal volume as a polygon in the local XY plane, extruded from z = 0 to Depth, and
 * projects receiver meshes into it. CalculatePlanes turns the polygon into one outward plane per
 * edge; CalculateLocalDecal adds back and front planes, gathers triangles from every target mesh
 * into a BBDecalVertexHelper, then culls, clips, optimizes, colours and generates UVs through the
 * Colorize and GenerateUVs callbacks, welds, and fills decalMesh. BuildMeshFromTriangles builds a
 * mesh straight from a triangle list using the same colour and UV rules. The gizmo methods draw
 * the outline and its extrusion.
 */
using System.Collections.Generic;
using UnityEngine;
using FastPlane = ReliefMap.FastPlane;

[AddComponentMenu("bbDecals/Decals/Free Form")]
public class BBDecalFreeForm : BBDecalBase
{
    /// <summary>
    /// Polygon corners in local space; CalculatePlanes may move some of them in place.
    /// </summary>
    [SerializeField]
    Vector3[] points;
    /// <summary>
    /// One plane normal per edge from point i to point i+1, rebuilt by CalculatePlanes.
    /// </summary>
    [SerializeField]
    Vector3[] normals;
    /// <summary>
    /// Midpoint of each edge, used as the point through which that edge's plane passes.
    /// </summary>
    [SerializeField]
    Vector3[] centers;
    [SerializeField]
    float _depth = 1f;

    public float Depth
    {
        get { return _depth; }
        set
        {
            float last = _depth;
            _depth = value;
            if (_depth != last && DecalUpdateType != BBDecalUpdateInterval.ByScript)
            {
                SetDirty();
            }
        }
    }

    public Vector3[] Points
    {
        // Returns a copy, so a caller can change the corners only through the setter.
        get { return (Vector3[])points.Clone(); }
        set
        {
            // The given array itself is stored and the planes are rebuilt at once; unlike Depth,
            // the decal is marked dirty even when the new points equal the old ones.
            points = value;
            CalculatePlanes();
            if (DecalUpdateType != BBDecalUpdateInterval.ByScript)
            {
                SetDirty();
            }
        }
    }

    void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor; the default is a 2
        // by 2 square wound counterclockwise with X to the right and Y up.
        points = new Vector3[4];
        points[0] = new Vector3(-1f, -1f, 0f);
        points[1] = new Vector3(1f, -1f, 0f);
        points[2] = new Vector3(1f, 1f, 0f);
        points[3] = new Vector3(-1f, 1f, 0f);
    }

    void CalculatePlanes()
    {
        // Both arrays are reallocated to the point count on each call, so changing the number of
        // corners needs no other step.
        normals = new Vector3[points.Length];
        centers = new Vector3[points.Length];
        int next, prev;
        int count = points.Length;
        Vector3 forward = Vector3.forward;
        for (int i = 0; i < count; i++)
        {
            next = (i + 1) % count;
            prev = (i - 1 + count) % count;
            // The Z sign of this cross product gives the turn direction at corner i. For the
            // default square corner 0 yields -4, so corners turning like the square stay put and
            // only corners turning the other way are replaced by DistancePointLine of the corner
            // and its two neighbours. Later corners see neighbours already moved.
            if (Vector3.Cross(points[next] - points[i], points[i] - points[prev]).z > 0f)
            {
                points[i] = BBDecalFunctions.DistancePointLine(points[i], points[next], points[prev]);
            }
        }
        for (int i = 0; i < count; i++)
        {
            next = (i + 1) % count;
            // Edge direction crossed with +Z gives a normal in the XY plane: the default square's
            // bottom edge, (-1,-1) to (1,-1), gets (0,-1,0), pointing out of the polygon. Two
            // equal consecutive points give a zero edge and so a zero normal.
            normals[i] = Vector3.Cross((points[next] - points[i]).normalized, forward);
            centers[i] = (points[i] + points[next]) * 0.5f;
        }
    }

    public override void CalculateLocalDecal()
    {
        // Planes are rebuilt from the current points on every calculation, not only in the Points
        // setter, so points restored by serialization are covered too.
        CalculatePlanes();


        float cosAngle = Mathf.Cos(maxAngle * Mathf.Deg2Rad);
        // True for faces whose normal lies more than maxAngle away from +Z; the cosine is computed
        // once, outside the lambda.
        BBFaceFilter faceFilter = (normal, center) => { return Vector3.Dot(Vector3.forward, normal) < cosAngle; };
        BBDecalVertexHelper builder = new BBDecalVertexHelper(this);
        for (int i = 0; i < targetMeshes.Count; i++)
        {
            // GetMesh receives the builder by ref and may replace it, which is why it is checked
            // for null afterwards.
            targetMeshes[i].GetMesh(this, ref builder);
        }

        if (builder != null)
        {
            Vector2 half = CenterOffset;
            half.x = half.x * 0.5f + 0.5f;
            half.y = half.y * 0.5f + 0.5f;

            
            var planes = Retro.Collections.ListPool<FastPlane>.Get();

            // The front plane at z = Depth facing +Z and the back plane at z = 0 facing -Z bound
            // the extrusion; the edge planes follow in point order.
            planes.Add(new FastPlane(Vector3.forward, Vector3.forward * _depth));
            planes.Add(new FastPlane(Vector3.back, Vector3.zero));
            for (int i = 0; i < points.Length; i++)
            {
                planes.Add(new FastPlane(normals[i], centers[i]));
            }

            // Colours and both UV channels are computed only after culling, clipping and
            // optimization, and welding runs last.
            builder.CullTriangles(planes, faceFilter);
            builder.ClipTriangles(planes);
            builder.Optimize();
            builder.Colorize(this.Colorize, colourOperation);
            builder.GenerateUVs(0, this.GenerateUVs, uvOperations[0]);
            builder.GenerateUVs(1, this.GenerateUVs, uvOperations[1]);
            builder.WeldAndOffset();

            // The pooled list goes back to the pool once the builder is done with it and must not
            // be touched afterwards.
            Retro.Collections.ListPool<FastPlane>.Release(planes);

            VerifyComponents(true);
            builder.FillMesh(decalMesh);
            builder.Dispose();
        }

        // Runs even when the builder came back null, assigning whatever decalMesh holds at that
        // point.
        meshFilter.sharedMesh = decalMesh;
    }

    private Color Colorize(Vector3 localVertexPosition, Vector3 localVertexNoemal)
    {
        // Always starts from the user colour; the receiver colour is not read in this callback.
        Color colour = this.colour;

        if (fadeAtMaxAngle > 0f)
        {
            // Same fade as BuildMeshFromTriangles: angle from -Z over a half-turn, divided by
            // maxAngle over 180, raised to fadeAtMaxAngle.
            float maxAngleInRadians = maxAngle * Mathf.Deg2Rad / Mathf.PI;
            colour.a = 1f - Mathf.Pow(Mathf.Acos(Vector3.Dot(localVertexNoemal, -Vector3.forward)) / Mathf.PI / maxAngleInRadians, fadeAtMaxAngle);
        }

        return colour;
    }

    private Vector2 GenerateUVs(int channel, Vector3 localVertexPosition)
    {
        Vector2 result = Vector2.zero;

        // Only TransformUV is computed here; for any other operation this returns zero.
        if (uvOperations[channel] == BBDecalUVOperation.TransformUV)
        {
            Vector2 u, v;
            // Four corners are read as a quad in the order 0, 1, 3, 2, and the inverse bilinear u
            // is used when InverseBilerp returns a positive value; otherwise position plus 0.5 is
            // used, so local (0, 0) maps to (0.5, 0.5) before the channel transform.
            if (points.Length == 4 && BBDecalFunctions.InverseBilerp(points[0], points[1], points[3], points[2], localVertexPosition, out u, out v) > 0)
            {
                result = GetUVTransform(channel).TransformUV(u);
            } else
            {
                result = GetUVTransform(channel).TransformUV(new Vector2(localVertexPosition.x + 0.5f, localVertexPosition.y + 0.5f));
            }

            if (DecalData != null)
            {
                result = DecalData.TransformPoint(result);
            }
        }

        return result;
    }

    public override void BuildMeshFromTriangles(Mesh targetMesh, List<global::BBDecalTriangle> tris)
    {
        // Each triangle gets three unshared vertices indexed i*3+j; normals are normalized here,
        // and no tangents are written.
        var verts = new Vector3[tris.Count * 3];
        var normals = new Vector3[tris.Count * 3];

        var uv_0 = new Vector2[tris.Count * 3];
        var uv_1 = new Vector2[tris.Count * 3];
        var colors = new Color[tris.Count * 3];

        var tris_0 = new int[tris.Count * 3];

        int id = 0;

        float maxAngleInRadians = maxAngle * Mathf.Deg2Rad / Mathf.PI;

        for (int i = 0; i < tris.Count; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                id = i * 3 + j;
                tris_0[id] = id;
                verts[id] = tris[i].verts[j].position;
                normals[id] = tris[i].verts[j].normal.normalized;
                // Colours stay transparent black when no colour operation matches.
                if (colourOperation == BBDecalColourOperation.ReceiverColour)
                {
                    colors[id] = tris[i].verts[j].colour;
                }
                else if (colourOperation == BBDecalColourOperation.UserColour)
                {
                    colors[id] = colour;
                }
                else if (colourOperation == BBDecalColourOperation.UserColourXReceiverColour)
                {
                    colors[id] = tris[i].verts[j].colour * colour;
                }

                if (fadeAtMaxAngle > 0f)
                {
                    colors[id].a = 1f - Mathf.Pow(Mathf.Acos(Vector3.Dot(normals[id], -Vector3.forward)) / Mathf.PI / maxAngleInRadians, fadeAtMaxAngle);
                }
            }
        }



        // Both channels use the same quad mapping as GenerateUVs, each through its own UV
        // transform and then DecalData when it is set.
        if (uvOperations[0] == BBDecalUVOperation.TransformUV)
        {
            Vector2 u, v;
            for (int i = 0; i < tris.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (BBDecalFunctions.InverseBilerp(points[0], points[1], points[3], points[2], verts[i * 3 + j], out u, out v) > 0)
                    {
                        uv_0[i * 3 + j] = GetUVTransform(0).TransformUV(u);
                    }
                    else
                    {
                        uv_0[i * 3 + j] = GetUVTransform(0).TransformUV(new Vector2(verts[i * 3 + j].x + 0.5f, verts[i * 3 + j].y + 0.5f));
                    }

                    if (DecalData != null)
                    {
                        uv_0[i * 3 + j] = DecalData.TransformPoint(uv_0[i * 3 + j]);
                    }
                }
            }
        }
        else if (uvOperations[0] == BBDecalUVOperation.UseReceiverUV1)
        {
            for (int i = 0; i < tris.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    uv_0[i * 3 + j] = tris[i].verts[j].uv;
                }
            }
        }
        else if (uvOperations[0] == BBDecalUVOperation.UseReceiverUV2)
        {
            for (int i = 0; i < tris.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    uv_0[i * 3 + j] = tris[i].verts[j].uv2;
                }
            }
        }

        if (uvOperations[1] == BBDecalUVOperation.TransformUV)
        {
            Vector2 u, v;
            for (int i = 0; i < tris.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (BBDecalFunctions.InverseBilerp(points[0], points[1], points[3], points[2], verts[i * 3 + j], out u, out v) > 0)
                    {
                        uv_1[i * 3 + j] = GetUVTransform(1).TransformUV(u);
                    }
                    else
                    {
                        uv_1[i * 3 + j] = GetUVTransform(1).TransformUV(new Vector2(verts[i * 3 + j].x + 0.5f, verts[i * 3 + j].y + 0.5f));
                    }

                    if (DecalData != null)
                    {
                        uv_1[i * 3 + j] = DecalData.TransformPoint(uv_1[i * 3 + j]);
                    }
                }
            }
        }
        else if (uvOperations[1] == BBDecalUVOperation.UseReceiverUV1)
        {
            for (int i = 0; i < tris.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    uv_1[i * 3 + j] = tris[i].verts[j].uv;
                }
            }
        }
        else if (uvOperations[1] == BBDecalUVOperation.UseReceiverUV2)
        {
            for (int i = 0; i < tris.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    uv_1[i * 3 + j] = tris[i].verts[j].uv2;
                }
            }
        }

        // Runs after colours and UVs; verts and normals are passed by ref, so the call can replace
        // them before they are assigned.
        WeldAndOffset(ref verts, ref normals);

        // Clear comes first so the new vertex arrays are not checked against the previous triangle
        // indices.
        targetMesh.Clear();
        targetMesh.vertices = verts;
        targetMesh.normals = normals;
        targetMesh.uv = uv_0;
        targetMesh.uv2 = uv_1;
        targetMesh.colors = colors;
        targetMesh.triangles = tris_0;
    }

    /// <summary>
    /// Drawn in local space through localToWorldMatrix: the back outline at z = 0, the front
    /// outline at z = Depth, and one line per corner joining them, all in white while selected.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.white;
        int next;
        int count = points.Length;
        for (int i = 0; i < count; i++)
        {
            next = (i + 1) % count;
            Gizmos.color = Color.white;
            Gizmos.DrawLine(points[i] + Vector3.forward * _depth, points[next] + Vector3.forward * _depth);
            Gizmos.DrawLine(points[i], points[next]);
            Gizmos.DrawLine(points[i], points[i] + Vector3.forward * _depth);
        }
    }

    /// <summary>
    /// The same outline in half-transparent black, drawn whether or not the object is selected.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        int next;
        int count = points.Length;
        Gizmos.color = new Color(0f, 0f, 0f, 0.5f);
        for (int i = 0; i < count; i++)
        {
            next = (i+1) % count;
            Gizmos.DrawLine(points[i] + Vector3.forward * _depth, points[next] + Vector3.forward * _depth);
            Gizmos.DrawLine(points[i], points[next]);
            Gizmos.DrawLine(points[i], points[i] + Vector3.forward * _depth);
        }
    }
}
