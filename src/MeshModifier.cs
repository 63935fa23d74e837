using QuariVik;
using UnityEngine;

/**
 * Mesh builder that copies the vertices of the attached mesh into its own mesh and applies the result
 * as additional vertex streams on the attached MeshRenderer.
 */
public class MeshModifier : MeshBuilderBehaviour {

	//-------------------------------------------------------
	// Ctor.
	//-------------------------------------------------------
	public MeshModifier() {

	}

    /**
	 * Return the type of MeshBuilder script this is.
	 **/
    public override string Type
	{
		get {
			return "Mesh Modifier";
		}
	}

	/**
	 * Actually build the mesh since we have to modify a mesh.
	 **/
	public override void BuildMesh() {

		MeshFilter sourceMesh = GetComponent<MeshFilter>();
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		// Without both components there is nothing to read from or apply to, so the method returns
		// and leaves _mesh and the renderer as they were.
		if (sourceMesh == null || meshRenderer == null) {
			return;
		}
		ValidateMesh();
		_mesh.vertices = sourceMesh.sharedMesh.vertices;
		OnMeshBuilt(_mesh);
		// Assigned only after OnMeshBuilt has run on _mesh, so the renderer receives the finished
		// data rather than bare copied positions.
		meshRenderer.additionalVertexStreams = _mesh;
	}
}
