/*
 * Editor helper that keeps its object on hex cell centers and draws a gizmo for a named
 * object-factory prototype. Because of ExecuteInEditMode, Update also runs in the editor and calls
 * Snap whenever the transform has changed. OnDrawGizmos draws a unit cube in the object's local
 * space. While preview is on and no handler is set, it also draws a faint wire mesh of the
 * prototype, and it turns the cube red when the prototype can't be found. GetPreviewMesh builds
 * one combined mesh per prototype name from the prototype's mesh filters and skinned renderers,
 * and caches it in a static dictionary.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DebugSpawner : MonoBehaviour {

	[SerializeField, ObjectFactoryPrototype]
	private string _prototype;
    [SerializeField]
    private bool _preview;

    ObjectFactorySpawnHandler _handler;

    /// <summary>
    /// Static cache keyed by prototype name, shared by all spawners. An entry whose mesh has been
    /// destroyed reads as null and is rebuilt by GetPreviewMesh.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, Mesh> _prefabMeshes = new System.Collections.Generic.Dictionary<string, Mesh>();

    void Snap()
	{
		// Height is set to 0 before the conversion to a hex coordinate and back to a cartesian
		// point, which puts the object on a cell center.
		transform.position = HexCoordinate.FromCartesian (transform.position.WithY(0f)).GetCartesian ();
		// Writing the position marks the transform changed again, so the flag is cleared after
		// that write; otherwise Update would snap on every frame.
		transform.hasChanged = false;
	}

	void Update()
	{
		if (transform.hasChanged)
			Snap ();
	}

	void OnDrawGizmos()
	{
        // Nothing, not even the cube, is drawn until a prototype name is set.
        if (string.IsNullOrEmpty(_prototype))
            return;

	    Mesh prototype = null;
		if (_preview && _handler == null) {
            prototype = GetPreviewMesh(_prototype);

		    if (prototype != null) {
                Gizmos.color = new Color (1, 1, 1, 0.1f);
		        // Quaternion.Euler(0, 0, 0) is the identity rotation, so the wire mesh uses the
		        // transform's own rotation.
		        Gizmos.DrawWireMesh (prototype, transform.position, Quaternion.Euler (0f, 0f, 0f) * transform.rotation);
		    }

            GameObject go = ObjectFactory.GetResourceFactory ().FindPrototype (_prototype);

            if (go == null) {
                // color red
                Gizmos.color = new Color (1, 0, 0, 0.5f);
            } else {
                // color yellow
                Gizmos.color = new Color (1, 1, 0, 0.5f);
            }
		} else {
            // color yellow
            Gizmos.color = new Color (1, 1, 0, 0.5f);
		}

        // draw default bounds
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube (Vector3.zero, Vector3.one);
	}

    public static Mesh GetPreviewMesh(string prefabName)
    {
        Mesh prototype = null;

        // Rebuilds when the name is missing from the cache, or when its cached mesh was destroyed.
        if (!_prefabMeshes.TryGetValue(prefabName, out prototype) || prototype == null) {
            System.Collections.Generic.List<MeshFilter> meshFilters = new System.Collections.Generic.List<MeshFilter> ();
            System.Collections.Generic.List<SkinnedMeshRenderer> skinnedMeshFilters = new System.Collections.Generic.List<SkinnedMeshRenderer> ();

            GameObject root = ObjectFactory.GetResourceFactory ().FindPrototype (prefabName);

            // Unknown prototypes return null and are not cached, so the lookup is tried again on
            // the next call.
            if (root == null)
                return null;

            // Passing true also collects components on inactive children.
            root.GetComponentsInChildren (true, meshFilters);
            root.GetComponentsInChildren(true, skinnedMeshFilters);

            System.Collections.Generic.List<CombineInstance> combineInstances = new System.Collections.Generic.List<CombineInstance>();

            CombineInstance instance;

            // Multiplying the root's worldToLocal by each child's localToWorld expresses every
            // part relative to the root. The preview therefore does not depend on where the
            // prototype sits in the world.
            Matrix4x4 rootTransform = root.transform.worldToLocalMatrix;

            for (int i = 0; i < meshFilters.Count; i++) {

                // Parts with no mesh, or whose Renderer is disabled, are left out of the preview.
                if (meshFilters[i].sharedMesh == null || !meshFilters[i].GetComponent<Renderer>().enabled)
                    continue;

                instance = new CombineInstance();
                instance.mesh = meshFilters[i].sharedMesh;
                instance.transform = rootTransform * meshFilters[i].transform.localToWorldMatrix;

                combineInstances.Add(instance);
            }

            Mesh mesh;
            System.Collections.Generic.List<Mesh> tempMeshes = new System.Collections.Generic.List<Mesh>();

            for (int i = 0; i < skinnedMeshFilters.Count; i++) {

                if (!skinnedMeshFilters[i].enabled)
                    continue;

                mesh = new Mesh();
                // BakeMesh writes the skinned renderer's current pose into a new mesh, which is
                // tracked in tempMeshes so it can be destroyed after combining.
                skinnedMeshFilters[i].BakeMesh (mesh);

                if (mesh == null)
                    continue;

                instance = new CombineInstance();
                instance.mesh = mesh;
                instance.transform = rootTransform * skinnedMeshFilters[i].transform.localToWorldMatrix;

                tempMeshes.Add (mesh);

                combineInstances.Add(instance);
            }

            prototype = new Mesh ();
            prototype.name = prefabName;
            // The true arguments merge all parts into one submesh and apply each CombineInstance
            // transform.
            prototype.CombineMeshes(combineInstances.ToArray(), true, true);

            // Object.Destroy is for play mode, and DestroyImmediate is needed in edit mode, where
            // this also runs through the gizmo drawing.
            if (Application.isPlaying) {
                tempMeshes.ForEach ((m) => Object.Destroy (m));
            } else {
                tempMeshes.ForEach ((m) => Object.DestroyImmediate (m));
            }

            // Replaces an entry whose mesh was destroyed, or adds a new one.
            if (_prefabMeshes.ContainsKey (prefabName))
                _prefabMeshes [prefabName] = prototype;
            else
                _prefabMeshes.Add (prefabName, prototype);
        }

        return prototype;
    }
}
