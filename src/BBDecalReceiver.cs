using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks a mesh that decals project onto; decals find the receivers they touch through Receivers.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("bbDecals/Decal Receiver")]
public class BBDecalReceiver : MonoBehaviour
{
    private static readonly List<BBDecalReceiver> _receivers = new List<BBDecalReceiver>();

    [Tooltip("Decals affect this receiver when these layers share a layer with the decal's layers.")]
    public LayerMask layers = -1;

    private readonly List<BBDecalBase> _decals = new List<BBDecalBase>();

    public static List<BBDecalReceiver> Receivers { get { return _receivers; } }

    public bool IsReady { get { return GetMesh() != null; } }

    public void AddDecal(BBDecalBase decal)
    {
        if (!_decals.Contains(decal))
        {
            _decals.Add(decal);
        }
    }

    /// <summary>Whether the decal's bounds touch this receiver's bounds.</summary>
    public bool Test(BBDecalBase decal)
    {
        Mesh mesh = GetMesh();
        if (mesh == null)
        {
            return false;
        }

        Bounds local = mesh.bounds;
        Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            world.Encapsulate(transform.TransformPoint(corner));
        }

        Bounds other = decal.bounds;
        return world.min.x <= other.max.x && world.max.x >= other.min.x
            && world.min.y <= other.max.y && world.max.y >= other.min.y
            && world.min.z <= other.max.z && world.max.z >= other.min.z;
    }

    /// <summary>Adds this receiver's triangles to the decal's builder.</summary>
    public void GetMesh(BBDecalBase decal, ref BBDecalVertexHelper builder)
    {
        Mesh mesh = GetMesh();
        if (mesh != null)
        {
            builder.AddMesh(transform, mesh, GetComponent<MeshRenderer>());
        }
    }

    private Mesh GetMesh()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        return filter != null ? filter.sharedMesh : null;
    }

    private void OnEnable()
    {
        _receivers.Add(this);
        _decals.RemoveAll(d => d == null);
        for (int i = 0; i < _decals.Count; i++)
        {
            _decals[i].SetDirty();
        }
    }

    private void OnDisable()
    {
        _receivers.Remove(this);
    }
}
