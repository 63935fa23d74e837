using System;
using System.Collections.Generic;
using Retro.Collections;
using UnityEngine;
using FastPlane = ReliefMap.FastPlane;

/// <summary>
/// Builds a decal's mesh: collects the receivers' triangles in decal space, culls and clips them to the decal's volume,
/// then colours them, generates UVs, welds and offsets them and writes the mesh.
/// </summary>
public class BBDecalVertexHelper
{
    private readonly BBDecalBase _decal;
    private List<BBDecalTriangle> _triangles = ListPool<BBDecalTriangle>.Get();
    private readonly Vector2[][] _uvChannels = new Vector2[2][];

    public BBDecalVertexHelper(BBDecalBase decal)
    {
        _decal = decal;
    }

    /// <summary>Adds the triangles of a receiver's mesh, moved into the decal's space.</summary>
    public void AddMesh(Transform source, Mesh mesh, MeshRenderer renderer)
    {
        Matrix4x4 localToWorld = source.localToWorldMatrix;
        Matrix4x4 worldToLocal = _decal.transform.worldToLocalMatrix;
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector4[] tangents = mesh.tangents;
        Vector2[] uv = mesh.uv;
        Vector2[] uv2 = mesh.uv2;
        Color[] colours = mesh.colors;
        int[] triangles = mesh.triangles;

        BBDecalVertex[] converted = new BBDecalVertex[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 normal = i < normals.Length ? worldToLocal.MultiplyVector(localToWorld.MultiplyVector(normals[i])).normalized : Vector3.back;
            Vector4 tangent = i < tangents.Length ? (Vector4)worldToLocal.MultiplyVector(localToWorld.MultiplyVector(tangents[i])) : new Vector4(1f, 0f, 0f, 1f);
            tangent.w = i < tangents.Length ? tangents[i].w : 1f;
            converted[i] = new BBDecalVertex(
                worldToLocal.MultiplyPoint(localToWorld.MultiplyPoint(vertices[i])),
                normal,
                i < uv.Length ? uv[i] : Vector2.zero,
                i < uv2.Length ? uv2[i] : Vector2.zero,
                i < colours.Length ? colours[i] : Color.white,
                tangent);
        }

        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            _triangles.Add(new BBDecalTriangle(converted[triangles[i]], converted[triangles[i + 1]], converted[triangles[i + 2]], renderer));
        }
    }

    /// <summary>Drops the triangles wholly outside one of the planes (normals point out) and those the filter rejects.</summary>
    public void CullTriangles(List<FastPlane> planes, BBDecalBase.BBFaceFilter filter)
    {
        float sign = _decal.MaxAngle > 0f ? -1f : 1f;
        _triangles.RemoveAll(t =>
        {
            Vector3 a = t.verts[0].position, b = t.verts[1].position, c = t.verts[2].position;
            for (int i = 0; i < planes.Count; i++)
            {
                if (planes[i].GetDistanceToPoint(a) > 0f && planes[i].GetDistanceToPoint(b) > 0f && planes[i].GetDistanceToPoint(c) > 0f)
                {
                    return true;
                }
            }
            return filter != null && filter(sign * Vector3.Cross(a - b, b - c).normalized, (a + b + c) / 3f);
        });
    }

    /// <summary>Cuts the triangles at the planes, keeping the parts inside all of them.</summary>
    public void ClipTriangles(List<FastPlane> planes)
    {
        List<BBDecalTriangle> clipped = ListPool<BBDecalTriangle>.Get();
        List<BBDecalVertex> polygon = new List<BBDecalVertex>();
        List<BBDecalVertex> next = new List<BBDecalVertex>();

        for (int t = 0; t < _triangles.Count; t++)
        {
            polygon.Clear();
            polygon.AddRange(_triangles[t].verts);

            for (int p = 0; p < planes.Count && polygon.Count >= 3; p++)
            {
                next.Clear();
                for (int i = 0; i < polygon.Count; i++)
                {
                    BBDecalVertex current = polygon[i];
                    BBDecalVertex following = polygon[(i + 1) % polygon.Count];
                    float currentDistance = planes[p].GetDistanceToPoint(current.position);
                    float followingDistance = planes[p].GetDistanceToPoint(following.position);

                    if (currentDistance <= 0f)
                    {
                        next.Add(current);
                    }
                    if ((currentDistance <= 0f) != (followingDistance <= 0f))
                    {
                        next.Add(BBDecalVertex.Lerp(current, following, currentDistance / (currentDistance - followingDistance)));
                    }
                }

                List<BBDecalVertex> swap = polygon;
                polygon = next;
                next = swap;
            }

            for (int i = 1; i + 1 < polygon.Count; i++)
            {
                clipped.Add(new BBDecalTriangle(polygon[0], polygon[i], polygon[i + 1], _triangles[t].sourceRenderer));
            }
        }

        ListPool<BBDecalTriangle>.Release(_triangles);
        _triangles = clipped;
    }

    /// <summary>Drops degenerate triangles.</summary>
    public void Optimize()
    {
        _triangles.RemoveAll(t => Vector3.Cross(t.verts[1].position - t.verts[0].position, t.verts[2].position - t.verts[0].position).sqrMagnitude < BBDecalBase.epsilon * BBDecalBase.epsilon);
    }

    public void Colorize(Func<Vector3, Vector3, Color> colorize, BBDecalColourOperation operation)
    {
        if (operation == BBDecalColourOperation.ReceiverColour)
        {
            return;
        }

        for (int t = 0; t < _triangles.Count; t++)
        {
            BBDecalVertex[] verts = _triangles[t].verts;
            for (int j = 0; j < 3; j++)
            {
                Color colour = colorize(verts[j].position, verts[j].normal);
                verts[j].colour = operation == BBDecalColourOperation.UserColourXReceiverColour ? colour * verts[j].colour : colour;
            }
        }
    }

    /// <summary>Fills UV channel 0 or 1: from the receiver's UV channels, or from the generator.</summary>
    public void GenerateUVs(int channel, Func<int, Vector3, Vector2> generate, BBDecalUVOperation operation)
    {
        Vector2[] uvs = new Vector2[_triangles.Count * 3];
        for (int t = 0; t < _triangles.Count; t++)
        {
            for (int j = 0; j < 3; j++)
            {
                BBDecalVertex vertex = _triangles[t].verts[j];
                switch (operation)
                {
                    case BBDecalUVOperation.UseReceiverUV1:
                        uvs[t * 3 + j] = vertex.uv;
                        break;
                    case BBDecalUVOperation.UseReceiverUV2:
                        uvs[t * 3 + j] = vertex.uv2;
                        break;
                    default:
                        uvs[t * 3 + j] = generate(channel, vertex.position);
                        break;
                }
            }
        }
        _uvChannels[channel] = uvs;
    }

    /// <summary>Gives coincident vertices one normal (when the decal smooths normals) and lifts all vertices off the receiver.</summary>
    public void WeldAndOffset()
    {
        if (_triangles.Count == 0)
        {
            return;
        }

        Vector3[] positions = new Vector3[_triangles.Count * 3];
        Vector3[] normals = new Vector3[positions.Length];
        Bounds bounds = new Bounds(_triangles[0].verts[0].position, Vector3.zero);
        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] = _triangles[i / 3].verts[i % 3].position;
            normals[i] = _triangles[i / 3].verts[i % 3].normal;
            bounds.Encapsulate(positions[i]);
        }

        if (_decal.SmoothNormals)
        {
            GridSpace gridSpace = new GridSpace(bounds, positions, 10);
            List<int> nearby = new List<int>();
            List<int> group = new List<int>();
            bool[] processed = new bool[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                if (processed[i])
                {
                    continue;
                }

                group.Clear();
                Vector3 normal = Vector3.zero;
                gridSpace.GetIndices(i, nearby);
                for (int j = 0; j < nearby.Count; j++)
                {
                    int k = nearby[j];
                    if (!processed[k] && BBDecalBase.Approximately(positions[i], positions[k]))
                    {
                        processed[k] = true;
                        group.Add(k);
                        normal += normals[k];
                    }
                }

                normal.Normalize();
                for (int j = 0; j < group.Count; j++)
                {
                    normals[group[j]] = normal;
                }
            }
        }

        float offset = _decal.OffsetDistance / _decal.transform.localScale.z;
        for (int i = 0; i < positions.Length; i++)
        {
            _triangles[i / 3].verts[i % 3].normal = normals[i];
            _triangles[i / 3].verts[i % 3].position = positions[i] + normals[i] * offset;
        }
    }

    /// <summary>Computes each triangle's tangent from its positions and UV channel 0.</summary>
    public void SolveTangents()
    {
        for (int t = 0; t < _triangles.Count; t++)
        {
            BBDecalVertex[] verts = _triangles[t].verts;
            Vector2 w0 = GetUV(0, t, 0), w1 = GetUV(0, t, 1), w2 = GetUV(0, t, 2);
            Vector3 e1 = verts[1].position - verts[0].position;
            Vector3 e2 = verts[2].position - verts[0].position;
            Vector2 d1 = w1 - w0;
            Vector2 d2 = w2 - w0;
            float determinant = d1.x * d2.y - d2.x * d1.y;
            float r = Mathf.Abs(determinant) < BBDecalBase.epsilon ? 0f : 1f / determinant;
            Vector3 sDirection = (e1 * d2.y - e2 * d1.y) * r;
            Vector3 tDirection = (e2 * d1.x - e1 * d2.x) * r;

            for (int j = 0; j < 3; j++)
            {
                Vector3 n = verts[j].normal;
                Vector3 tangent = (sDirection - n * Vector3.Dot(n, sDirection)).normalized;
                float handedness = Vector3.Dot(Vector3.Cross(n, tangent), tDirection) < 0f ? -1f : 1f;
                verts[j].tangent = new Vector4(tangent.x, tangent.y, tangent.z, handedness);
            }
        }
    }

    public void FillMesh(Mesh mesh)
    {
        int count = _triangles.Count * 3;
        Vector3[] vertices = new Vector3[count];
        Vector3[] normals = new Vector3[count];
        Vector4[] tangents = new Vector4[count];
        Color[] colours = new Color[count];
        Vector2[] uv = new Vector2[count];
        Vector2[] uv2 = new Vector2[count];
        int[] triangles = new int[count];

        for (int i = 0; i < count; i++)
        {
            BBDecalVertex vertex = _triangles[i / 3].verts[i % 3];
            vertices[i] = vertex.position;
            normals[i] = vertex.normal;
            tangents[i] = vertex.tangent;
            colours[i] = vertex.colour;
            uv[i] = GetUV(0, i / 3, i % 3);
            uv2[i] = GetUV(1, i / 3, i % 3);
            triangles[i] = i;
        }

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.tangents = tangents;
        mesh.colors = colours;
        mesh.uv = uv;
        mesh.uv2 = uv2;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
    }

    public void Dispose()
    {
        ListPool<BBDecalTriangle>.Release(_triangles);
        _triangles = null;
    }

    private Vector2 GetUV(int channel, int triangle, int corner)
    {
        Vector2[] uvs = _uvChannels[channel];
        if (uvs != null)
        {
            return uvs[triangle * 3 + corner];
        }
        return channel == 0 ? _triangles[triangle].verts[corner].uv : _triangles[triangle].verts[corner].uv2;
    }
}
