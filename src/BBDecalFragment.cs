using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A child piece of a lightmapped decal holding the triangles that lie on one more receiver, lit with that receiver's lightmap.
/// </summary>
public class BBDecalFragment : MonoBehaviour
{
    public static BBDecalFragment CreateFragment(BBDecalBase decal, List<BBDecalTriangle> triangles)
    {
        GameObject fragmentObject = new GameObject(decal.name + " Fragment");
        fragmentObject.transform.SetParent(decal.transform, false);

        Mesh mesh = new Mesh();
        mesh.name = fragmentObject.name;
        decal.BuildMeshFromTriangles(mesh, triangles);
        fragmentObject.AddComponent<MeshFilter>().sharedMesh = mesh;

        MeshRenderer renderer = fragmentObject.AddComponent<MeshRenderer>();
        MeshRenderer decalRenderer = decal.GetComponent<MeshRenderer>();
        if (decalRenderer != null)
        {
            renderer.sharedMaterial = decalRenderer.sharedMaterial;
        }
        renderer.lightmapIndex = triangles[0].sourceRenderer.lightmapIndex;
        renderer.lightmapScaleOffset = triangles[0].sourceRenderer.lightmapScaleOffset;

        return fragmentObject.AddComponent<BBDecalFragment>();
    }
}
