/*
 * Describes a decal volume sized by a radius across local X and Y and a length along local Z, and
 * builds its mesh from a list of already clipped triangles. The bounds getter turns that volume
 * into a world-space box, using Scale to map unit-box corners onto radius and length.
 * BuildMeshFromTriangles copies each triangle into unshared vertices, fills colours, wraps channel
 * 0 UVs around the Z axis, welds and offsets, then writes everything to the target mesh.
 * AlignAndRecalculate repeatedly turns the transform against the decal mesh's average normal and
 * calls CalculateLocalDecal again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("bbDecals/Decals/Cylinder")]
public class BBDecalCylinder : BBDecalBase
{
    [InspectorNote("Cylinder", "")]
    [SerializeField]
    float _radius = 1f;
    [SerializeField]
    float _length = 1f;

    public float radius
    {
        get { return _radius; }
        set
        {
            float last = _radius;
            _radius = value;
            // Marks the decal dirty only on a real change and only when updates are not left to
            // script; in ByScript mode the caller must start the rebuild.
            if (_radius != last && DecalUpdateType != BBDecalUpdateInterval.ByScript)
            {
                SetDirty();
            }
        }
    }

    public float length
    {
        get { return _length; }
        set
        {
            float last = _length;
            _length = value;
            // Same rule as radius: dirty only on a change, and never in ByScript mode.
            if (_length != last && DecalUpdateType != BBDecalUpdateInterval.ByScript)
            {
                SetDirty();
            }
        }
    }

    private void DoNothing()
    { }

    public override Bounds bounds
    {
        get
        {
            // Starting from a zero-size box at the transform position keeps the origin inside the
            // result even when CenterOffset moves the volume away from it.
            Bounds newBounds = new Bounds(transform.position, Vector3.zero);
            Vector3 offset = (Vector3)CenterOffset;
            // The offset is halved and X is mirrored: CenterOffset (1, 0) moves the unit box from
            // [-0.5, 0.5] to [-1, 0] in X before scaling.
            offset.x *= -0.5f;
            offset.y *= 0.5f;
            offset.z = 0f;

            // The eight corners span X and Y from -0.5 to 0.5 and Z from 0 to 1; with radius 2,
            // length 3 and no offset they become (±1, ±1, 0) and (±1, ±1, 3) locally, and
            // encapsulating their world positions gives an axis-aligned box around the rotated
            // volume.
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(0.5f, 0.5f, 0f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(-0.5f, 0.5f, 0f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(-0.5f, -0.5f, 0f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(0.5f, -0.5f, 0f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(0.5f, 0.5f, 1f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(-0.5f, 0.5f, 1f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(-0.5f, -0.5f, 1f))));
            newBounds.Encapsulate(transform.TransformPoint(Scale(offset + new Vector3(0.5f, -0.5f, 1f))));
            return newBounds;
        }
    }

    /// <summary>
    /// X and Y scale by radius and Z by length, so the box is radius wide, not twice the radius.
    /// </summary>
    private Vector3 Scale(Vector3 value)
    {
        return new Vector3(value.x * radius, value.y * radius, value.z * length);
    }

    public override void CalculateLocalDecal()
    {
    }

    public override void BuildMeshFromTriangles(Mesh targetMesh, List<BBDecalTriangle> tris)
    {
        // Vertices are not shared: triangle i owns slots i*3 to i*3+2, so the index buffer is just
        // 0, 1, 2, ... and every per-vertex array holds three entries per triangle.
        var verts = new Vector3[tris.Count * 3];
        var normals = new Vector3[tris.Count * 3];

        var uv_0 = new Vector2[tris.Count * 3];
        var uv_1 = new Vector2[tris.Count * 3];
        var tangents = new Vector4[tris.Count * 3];
        var colors = new Color[tris.Count * 3];

        var tris_0 = new int[tris.Count * 3];

        int id = 0;

        // Despite its name this holds maxAngle as a fraction of a half-turn: 90 degrees gives 0.5.
        float maxAngleInRadians = maxAngle * Mathf.Deg2Rad / Mathf.PI;

        for (int i = 0; i < tris.Count; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                id = i * 3 + j;
                tris_0[id] = id;
                verts[id] = tris[i].verts[j].position;
                normals[id] = tris[i].verts[j].normal;
                tangents[id] = tris[i].verts[j].tangent;
                // Colours stay transparent black when colourOperation matches none of the three
                // cases.
                if (colourOperation == BBDecalColourOperation.ReceiverColour)
                {
                    colors[id] = tris[i].verts[j].colour;
                } else if (colourOperation == BBDecalColourOperation.UserColour)
                {
                    colors[id] = colour;
                } else if (colourOperation == BBDecalColourOperation.UserColourXReceiverColour)
                {
                    colors[id] = tris[i].verts[j].colour * colour;
                }

                // The angle between the normal and -Z, as a fraction of a half-turn, is divided by
                // that fraction and raised to fadeAtMaxAngle: with maxAngle 90, fade 1 and a unit
                // normal 45 degrees off -Z, alpha is 1 - 0.25/0.5 = 0.5; a normal straight along
                // -Z keeps alpha 1.
                if (fadeAtMaxAngle > 0f)
                {
                    colors[id].a = 1f - Mathf.Pow(Mathf.Acos(Vector3.Dot(normals[id], -Vector3.forward)) / Mathf.PI / maxAngleInRadians, fadeAtMaxAngle);
                }
            }
        }


        // Wraps U around the Z axis: each triangle takes a base U from its centroid's direction in
        // the XY plane, and each vertex adds its signed angular distance from that centroid, so
        // the three corners of one triangle get nearby U values.
        if (uvOperations[0] == BBDecalUVOperation.TransformUV)
        {
            Vector3 localPoint = Vector3.zero;
            Plane test = new Plane();
            for (int i = 0; i < tris.Count; i++)
            {
                Vector3 center;
                float angle;

                center = (verts[i * 3] + verts[i * 3 + 1] + verts[i * 3 + 2])/3.0f;
                center.z = 0f;
                center.Normalize();
                // Vector3.Angle returns 0 to 180 degrees, so a2 starts in [0, 0.5]; negative X
                // mirrors it into [0.5, 1] for the full turn, and the next line turns it into 1 -
                // a2. A centroid along +X gives 0.25, kept, then 0.75.
                float a2 = (Vector3.Angle(Vector3.up, center) / 360.0f);
                if (center.x < 0f) a2 = 1.0f - a2;
                a2 = (a2 - 0.5f) * -1.0f + 0.5f;
                angle = 0.5f;
                for (int k = 0; k < 3; k++)
                {
                    localPoint = verts[i * 3 + k];
                    localPoint.z = 0f;
                    localPoint.Normalize();

                    angle = Vector3.Angle(center, localPoint) / 360.0f;

                    // The plane contains the Z axis and the centroid direction, so GetSide tells
                    // on which side of the centroid the vertex lies and sets the sign of its
                    // offset.
                    test.Set3Points(Vector3.zero, center, Vector3.forward);
                    if (test.GetSide(localPoint))
                    {
                        angle = -angle;
                    }


                    uv_0[i * 3 + k].x = a2 + angle;
                    // V runs from 1 at z = 0 to 0 at z = length; InverseLerp clamps, so vertices
                    // beyond either end get exactly 1 or 0.
                    uv_0[i * 3 + k].y = 1.0f - Mathf.InverseLerp(0f, length, verts[i * 3 + k].z);

                    if (DecalData != null)
                    {
                        uv_0[i * 3 + k] = DecalData.TransformPoint(uv_0[i * 3 + k]);
                    }
                }
            }
        } else if (uvOperations[0] == BBDecalUVOperation.UseReceiverUV1)
        {
            for (int i = 0; i < tris.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    uv_0[i * 3 + j] = tris[i].verts[j].uv;
                }
            }
        } else if (uvOperations[0] == BBDecalUVOperation.UseReceiverUV2)
        {
            for (int i = 0; i < tris.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    uv_0[i * 3 + j] = tris[i].verts[j].uv2;
                }
            }
        }

        if (uvOperations[1] == BBDecalUVOperation.UseReceiverUV1)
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

        // Runs after colours and UVs are filled; verts and normals are passed by ref, so the call
        // can replace them before they reach the mesh.
        WeldAndOffset(ref verts, ref normals);

        // Clearing first keeps the new vertex arrays from being checked against the old triangle
        // indices.
        targetMesh.Clear();
        targetMesh.vertices = verts;
        targetMesh.normals = normals;
        targetMesh.tangents = tangents;
        targetMesh.uv = uv_0;
        targetMesh.uv2 = uv_1;
        targetMesh.colors = colors;
        targetMesh.triangles = tris_0;
    }

    public void AlignAndRecalculate()
    {
        if (decalMesh == null)
        {
            CalculateLocalDecal();
        }

        // Each pass re-aims the transform and rebuilds, which changes the normals read on the next
        // pass; 20 is a fixed cap, and the loop ends early only when there is no mesh.
        for (int j = 0; j < 20; j++)
        {
            if (decalMesh == null)
            {
                return;
            }

            Vector3[] normals = decalMesh.normals;
            Vector3 average = new Vector3();
            for (int i = 0; i < normals.Length; i++)
            {
                average += transform.TransformDirection(normals[i]);
            }
            // Normals are treated as local to this transform; dividing the world-space sum by the
            // negated count gives an average pointing into the surface, which LookRotation uses as
            // the new forward with the current up as a hint.
            average /= -normals.Length;
            transform.rotation = Quaternion.LookRotation(average, transform.up);
            CalculateLocalDecal();
        }
    }
}
