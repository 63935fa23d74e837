/*
 * Holds per-instance placement records and a MonoBehaviour that reacts to decal updates.
 * OnDecalUpdated calls CalculateDetails, which copies lightmapTilingOffset and lightmapIndex from
 * the target mesh's Renderer and then calls CalculateDetailsLocal, which is empty in this class.
 * Subclasses that override it therefore see current lightmap values. GetHashCode combines
 * instanceCount, the seed and the transform matrix.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

using System;

[Serializable]
public struct DetailCloudInstanceData
{
    public Vector3 position;
    public Vector3 direction;
    public int seed;
    public Vector2 uv;
    public Vector2 uv2;
    public Color color;
    public float alpha;

    /// <summary>
    /// Copies every field one by one; the next constructor does the same but substitutes a new
    /// seed.
    /// </summary>
    public DetailCloudInstanceData(DetailCloudInstanceData other)
    {
        this.position = other.position;
        this.direction = other.direction;
        this.seed = other.seed;
        this.uv = other.uv;
        this.uv2 = other.uv2;
        this.color = other.color;
        this.alpha = other.alpha;
    }

    public DetailCloudInstanceData(DetailCloudInstanceData other, int seed)
    {
        this.position = other.position;
        this.direction = other.direction;
        this.seed = seed;
        this.uv = other.uv;
        this.uv2 = other.uv2;
        this.color = other.color;
        this.alpha = other.alpha;
    }

    public DetailCloudInstanceData(Vector3 position, Vector3 direction, int seed, Vector2 uv, Vector2 uv2, float alpha)
    {
        this.position = position;
        this.direction = direction;
        this.seed = seed;
        this.uv = uv;
        this.uv2 = uv2;
        // Color defaults to white here, while alpha is kept as a separate field.
        this.color = Color.white;
        this.alpha = alpha;
    }

}

[ExecuteInEditMode]
public class DetailCloud : MonoBehaviour, IDecalDependant
{
    public MeshFilter targetMesh;
    [SerializeField, FormerlySerializedAs("seed")]
    protected int _seed = 1234;
    public int instanceCount = 10;
    

    public Vector4 lightmapTilingOffset;
    public int lightmapIndex;

    protected int hash;
    public List<DetailCloudInstanceData> instanceData;

    public Action buildDetailMesh;

    public override int GetHashCode()
    {
        int result = 0;
        // Shift binds tighter than XOR, so this is (instanceCount << 2) ^ seed; with 10 and 1234
        // that gives 40 ^ 1234 = 1274, and the world matrix hash is then XORed in, shifted by 5.
        result = instanceCount.GetHashCode() << 2 ^ _seed.GetHashCode();
        if (transform != null)
        {
            result ^= transform.localToWorldMatrix.GetHashCode() << 5;
        }
        return result;
    }

    public void CalculateDetails()
    {
        if (targetMesh != null)
        {
            // Lightmap values are refreshed only when targetMesh is set; otherwise the previous
            // values stay.
            lightmapTilingOffset = targetMesh.GetComponent<Renderer>().lightmapScaleOffset;
            lightmapIndex = targetMesh.GetComponent<Renderer>().lightmapIndex;
        }
        CalculateDetailsLocal();
    }

    public void OnDecalUpdated()
    {
        CalculateDetails();
    }

    protected virtual void CalculateDetailsLocal()
    {

    }
}
