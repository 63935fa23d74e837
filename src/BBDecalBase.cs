/*
 * Base decal component that keeps projection settings, tracks the receiver meshes it touches and
 * rebuilds its mesh whenever it is marked dirty. Most setters either reapply the decal data's
 * property block through Validate or run the update delegate. Update runs that delegate, which is
 * set only for the OnUpdate interval and marks the decal dirty when the transform has moved, then
 * calls CalculateDecal while dirty. CalculateDecal calls the virtual CalculateLocalDecal once
 * every receiver is ready, then notifies dependants and the callback. Subclasses get helpers to
 * pull receiver triangles into local space, weld and offset vertices, split triangles into
 * lightmapped fragments and solve tangents.
 */
using UnityEngine;
using System.Collections.Generic;
using Retro.Collections;

[ExecuteInEditMode]
[AddComponentMenu("bbDecals/Internals (here be dragons)/Decal Base")]
public class BBDecalBase : MonoBehaviour
{
	/// <summary>
	/// Compared against a squared distance, so points closer than about 0.00316 units (the square
	/// root of 0.00001) count as equal.
	/// </summary>
	public const float epsilon = .00001f;

	/// <summary>
	/// Gets a face normal and centre in decal local space; returning true rejects that face in
	/// DecalTrianglesFromMesh.
	/// </summary>
	public delegate bool BBFaceFilter(Vector3 normal, Vector3 center);
	public delegate void UpdateDecal();

	[SerializeField]
	protected BBDecalUVOperation[] uvOperations = new BBDecalUVOperation[4];

	public BBDecalUVOperation[] UvOperations
	{
		get { return uvOperations; }
		set
		{
			uvOperations = value;
			Validate();
		} 
	}

	[SerializeField]
	protected bool useLightmap = true;
	public bool UseLightmap
	{
		get { return useLightmap; }
		set 
		{
			useLightmap = value;

			if(update != null)
			{
				update();
			}
		}
	}

	#region UVTransforms
	[SerializeField]
	protected BBDecalUVTransform[] uvTransforms = new BBDecalUVTransform[4];

	public BBDecalUVTransform Uv1Transform
	{
		get { return GetUVTransform(0); }
		set { SetUVTransform(0, value); }
	}

	[SerializeField]
	public BBDecalUVTransform Uv2Transform
	{
		get { return GetUVTransform(1); }
		set { SetUVTransform(1, value); }
	}

	[SerializeField]
	public BBDecalUVTransform Uv3Transform
	{
		get { return GetUVTransform(2); }
		set { SetUVTransform(2, value); }
	}

	[SerializeField]
	public BBDecalUVTransform Uv4Transform
	{
		get { return GetUVTransform(3); }
		set { SetUVTransform(3, value); }
	}
	#endregion

	[SerializeField]
	protected BBDecalColourOperation colourOperation;
	[SerializeField]
	protected Color colour = Color.white;

	[SerializeField]
	protected BBDecalData decalData;

	private MaterialPropertyBlock materialProperty;

	public BBDecalColourOperation ColourOperation
	{
		get { return colourOperation; }
		set 
		{
			colourOperation = value;
			Validate();
		}
	}

	public Color Colour
	{
		get { return colour; }
		set
		{
			colour = value;
			UpdateColour();
		}
	}

	public BBDecalData DecalData
	{
		get{ return decalData;}
		set
		{
			decalData = value;
			Validate();
			if(decalUpdateType != BBDecalUpdateInterval.ByScript)
			{
				SetDirty();
			}
		}
	}

	public Vector2 CenterOffset
	{
		get
		{
			// Falls back to zero when no decal data is assigned.
			return DecalData != null ? DecalData.centerOffset : (Vector2)Vector3.zero;
		}
	}

	[SerializeField]
	protected float maxAngle = 88f;
	public float MaxAngle
	{
		get {return maxAngle;}
		set 
		{
			// Limited to -180..180; the sign also sets which way face normals point before
			// filtering in DecalTrianglesFromMesh.
			maxAngle = Mathf.Clamp(value, -180f, 180f);
			if(update != null)
			{
				update();
			}
		}
	}

	[SerializeField]
	protected float fadeAtMaxAngle = 0f;
	public float FadeAtMaxAngle
	{
		get {return fadeAtMaxAngle;}
		set 
		{
			fadeAtMaxAngle = Mathf.Max(0f, value);
			if(update != null)
			{
				update();
			}
		}
	}

	[SerializeField]
	protected float offsetDistance = .001f;
	public float OffsetDistance
	{
		get {return offsetDistance;}
		set 
		{
			offsetDistance = value;
			if(update != null)
			{
				update();
			}
		}
	}

	[SerializeField]
	protected bool smoothNormals = true;
	public bool SmoothNormals
	{
		get {return smoothNormals;}
		set 
		{
			smoothNormals = value;
			if(update != null)
			{
				update();
			}
		}
	}

	[SerializeField]
	protected int lightmapIndex = 0;
	public int LightmapIndex
	{
		get { return lightmapIndex; }
		set
		{
			lightmapIndex = value;
			if(update != null)
			{
				update();
			}
		}
	}

	private bool _dirty;
	/// <summary>
	/// Set by SetDirty and cleared only after a successful build in CalculateDecal.
	/// </summary>
	public virtual bool IsDirty 
	{
		get { return _dirty;} 
	}

	public bool HasBeenBuilt
	{
		get;
		private set;
	}

	protected List<BBDecalFragment> fragments;
	public List<BBDecalReceiver> targetMeshes;

	protected Mesh decalMesh;

	public virtual Bounds bounds
	{
		// Unit cube at the decal position; subclasses override it with their real projection
		// volume.
		get { return new Bounds(transform.position, Vector3.one); }
	}

	protected MeshFilter meshFilter;
	protected MeshRenderer meshRenderer;

	public bool showTargetMeshes = false; 
	public BBDecalFindTargetMeshes findTargetMeshesMethod;
	public LayerMask affectLayers;

	/// <summary>
	/// World matrix at the last CalculateDecal; UpdateDecalStep compares against it to detect
	/// movement.
	/// </summary>
	protected Matrix4x4 lastTm;

	public bool Batchable
	{
		// Caches the MeshFilter lazily; the decal counts as batchable only if its mesh has at
		// least one vertex and UVs.
		get
		{
			if(meshFilter == null)
			{
				meshFilter = GetComponent<MeshFilter>();	
			}

			return meshFilter != null && meshFilter.sharedMesh != null && meshFilter.sharedMesh.vertexCount > 0 && meshFilter.sharedMesh.uv.Length > 0;
		}
	}

	public Mesh DecalMesh
	{
		get { return decalMesh; }
	}

	/// <summary>
	/// Non-null only for the OnUpdate interval (see ValidateUpdateType), so setters that call it do
	/// nothing for other intervals.
	/// </summary>
	protected UpdateDecal update;
	[SerializeField]
	private BBDecalUpdateInterval decalUpdateType;

	public BBDecalUpdateInterval DecalUpdateType
	{
		get { return decalUpdateType; }
		set
		{
			decalUpdateType = value;
			ValidateUpdateType();
			if(update != null)
			{
				update();
			}
		}
	}

	public static bool Approximately(Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		float dz = a.z - b.z;

		// Squared length of the difference against epsilon, which avoids a square root.
		return ( (dx * dx) + (dy * dy) + (dz * dz) ) < BBDecalBase.epsilon;
	}

	public static void CalculateAll()
	{
		BBDecalBase[] decals = (BBDecalBase[])FindObjectsOfType(typeof(BBDecalBase));

		foreach(BBDecalBase d in decals)
		{
			// Changing one matrix entry makes lastTm differ from the transform, so each decal with
			// an OnUpdate step marks itself dirty on its next Update.
			d.lastTm.m00 ++;
		}
	}

	public static void SplitTrianglesBySourceRenderer(List<BBDecalTriangle> triangles, List<BBDecalFragment> fragments, BBDecalBase decal)
	{
		// Groups triangles by source renderer in order of first appearance: renderers A, A, B, A,
		// C give groups [A, A, A], [B], [C]. The first group stays on this decal and the others
		// become child fragments. Needs at least one triangle, since split[0] is read.
		List<BBDecalTriangle> remaining = ListPool<BBDecalTriangle>.Get();
		remaining.AddRange(triangles);

		List<List<BBDecalTriangle>> split = new List<List<BBDecalTriangle>>();

		List<BBDecalTriangle> tris = null;

		MeshRenderer refRenderer;

		while(remaining.Count > 0)
		{
			tris = ListPool<BBDecalTriangle>.Get();

			refRenderer = remaining[0].sourceRenderer;

			for(int i = 0; i < remaining.Count; i++)
			{
				if(remaining[i].sourceRenderer == refRenderer)
				{
					tris.Add(remaining[i]);
				}
			}

			split.Add(tris);

			// Drops the whole group just collected, so each pass of the loop handles one renderer.
			remaining.RemoveAll(s => { return s.sourceRenderer == refRenderer; });
		}

		List<BBDecalTriangle> first = ListPool<BBDecalTriangle>.Get();
		first.AddRange(split[0]);
		ListPool<BBDecalTriangle>.Release(split[0]);

		// Starts at 1 because the first group is not made into a fragment; only its lightmap
		// settings are used below.
		for(int i = 1; i < split.Count; i++)
		{
			fragments.Add(BBDecalFragment.CreateFragment(decal, split[i]));
			ListPool<BBDecalTriangle>.Release(split[i]);
		}

		Renderer dr = decal.GetComponent<Renderer>();

		// The decal renderer takes the first group's lightmap index and scale/offset so it samples
		// the same lightmap.
		dr.lightmapIndex = first[0].sourceRenderer.lightmapIndex;
		dr.lightmapScaleOffset = first[0].sourceRenderer.lightmapScaleOffset;

		ListPool<BBDecalTriangle>.Release(remaining);
		ListPool<BBDecalTriangle>.Release(first);
	}

	private void Fill<T>(List<T> list, T value, int count)
	{
		// Only pads; a list already at or above count is left alone.
		while(list.Count < count)
		{
			list.Add(value);
		}
	}
	
	protected void SetUVTransform(int index, BBDecalUVTransform transform)
	{
		uvTransforms[index] = transform;

		Validate();
	}

	protected BBDecalUVTransform GetUVTransform(int index)
	{
		// A null slot yields a fresh default that is not stored, so edits to it are lost unless
		// passed back through the setter.
		BBDecalUVTransform transform = uvTransforms[index];

		if(transform != null)
		{
			return transform;
		}

		// Return a default transform
		return new BBDecalUVTransform();
	}

	/// <summary>
	/// Copies the receiver mesh into pooled lists, moves positions, normals and tangents from the
	/// target's local space into this decal's local space, and adds one triangle per index triple
	/// that the filter does not reject.
	/// </summary>
	protected void DecalTrianglesFromMesh(Transform targetTransform, Mesh mesh, int[] tris, BBFaceFilter filterFaces, List<BBDecalTriangle> result)
	{
		List<Vector3> vertices = ListPool<Vector3>.Get();
		vertices.AddRange(mesh.vertices);

		List<Vector3> normals = ListPool<Vector3>.Get();
		normals.AddRange(mesh.normals);

		List<Vector4> tangents = ListPool<Vector4>.Get();
		tangents.AddRange(mesh.tangents);

		List<Vector2> uv = ListPool<Vector2>.Get();
		uv.AddRange(mesh.uv);

		List<Vector2> uv2 = ListPool<Vector2>.Get();
		uv2.AddRange(mesh.uv2);

		List<Color> colours = ListPool<Color>.Get();
		colours.AddRange(mesh.colors);

		// UV, UV2 and colour channels a mesh lacks are padded to the vertex count, so indexing
		// them per vertex below stays in range.
		Fill(uv, Vector2.zero, vertices.Count);
		Fill(uv2, Vector2.zero, vertices.Count);
		Fill(colours, Color.white, vertices.Count);

		// Normals are bust, get outta here
		if(normals.Count != vertices.Count)
		{
			Debug.LogWarningFormat("Normals array unaligned, got: {0} need {1}", normals.Count, vertices.Count);
			return;
		}
		
		if(tangents.Count != vertices.Count)
		{
			Debug.LogWarningFormat("Tangents array unaligned, got: {0} need {1}", tangents.Count, vertices.Count);
			return;
		}

		// Convert origin of space
		Matrix4x4 worldToLocal = transform.worldToLocalMatrix;
		Matrix4x4 localToWorld = targetTransform.localToWorldMatrix;
		Vector4 tangent;

		for(int i = 0; i < vertices.Count; i ++)
		{
			// Target local to world, then world to decal local.
			vertices[i] = worldToLocal.MultiplyPoint(localToWorld.MultiplyPoint(vertices[i]));
			normals[i] = worldToLocal.MultiplyVector(localToWorld.MultiplyVector(normals[i]));

			// Safety first
			if(tangents != null && tangents.Count > 0)
			{
				tangent = worldToLocal.MultiplyVector(localToWorld.MultiplyVector(tangents[i]));
				// MultiplyVector works on the xyz part and drops w, so the handedness sign is
				// copied back.
				tangent.w = tangents[i].w;
				tangents[i] = tangent;
			}
		}

		// Then build triangles from mesh
		int v0, v1, v2;
		Vector3 a, b, c;

        // For a positive maxAngle the cross product is negated before being passed to the filter.
        float sign = maxAngle > 0f ? -1f : 1f;

		result.Clear();
		for(int i = 0; i < tris.Length; i += 3)
		{
			v0 = tris[i];
			v1 = tris[i+1];
			v2 = tris[i+2];

			a = vertices[v0];
			b = vertices[v1];
			c = vertices[v2];

			if(filterFaces != null)
			{
                // The normal comes from the cross product of two edges and the centre is the
                // average of the three corners; a filter returning true skips the face.
                if(filterFaces(sign * Vector3.Cross(a - b, b - c).normalized, (a+b+c)/3f))
				{
					continue;
				}		
			}

			result.Add(new BBDecalTriangle(
				new BBDecalVertex(a, normals[v0], uv[v0], uv2[v0], colours[v0], tangents[v0]),
				new BBDecalVertex(b, normals[v1], uv[v1], uv2[v1], colours[v1], tangents[v1]),
				new BBDecalVertex(c, normals[v2], uv[v2], uv2[v2], colours[v2], tangents[v2]),
				targetTransform.GetComponent<Renderer>() as MeshRenderer));
		}

		ListPool<Vector3>.Release(vertices);
		ListPool<Vector3>.Release(normals);
		ListPool<Vector4>.Release(tangents);
		ListPool<Vector2>.Release(uv);
		ListPool<Vector2>.Release(uv2);
		ListPool<Color>.Release(colours);
	}

	public static void SolveTangents(Mesh mesh)
	{
		// For each triangle, solves the UV deltas against the edge vectors to get the directions
		// of increasing U (sdir) and V (tdir), adds them to all three corners, then makes the sum
		// orthogonal to each normal.
		int numTriangles = mesh.triangles.Length / 3;
		int numVertices = mesh.vertices.Length;
		Vector3[] tan1 = new Vector3[numVertices];
		Vector3[] tan2 = new Vector3[numVertices];
		Vector4[] tangents = new Vector4[numVertices];
		
		for(long a = 0; a < numTriangles * 3; a += 3)
		{
			long i1 = mesh.triangles[a];
			long i2 = mesh.triangles[a + 1];
			long i3 = mesh.triangles[a + 2];
			
			Vector3 v1 = mesh.vertices[i1];
			Vector3 v2 = mesh.vertices[i2];
			Vector3 v3 = mesh.vertices[i3];
			
			Vector2 w1 = mesh.uv[i1];
			Vector2 w2 = mesh.uv[i2];
			Vector2 w3 = mesh.uv[i3];
			
			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;
			
			float s1 = w2.x - w1.x;
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y;
			float t2 = w3.y - w1.y;
			
			// Inverse of the UV determinant. With UV deltas (1,0) and (0,1), r is 1, sdir equals
			// the first edge and tdir the second. Collinear UVs make the determinant zero and r
			// infinite.
			float r = 1.0f / (s1 * t2 - s2 * t1);
			
			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
			
			tan1[i1] += sdir;
			tan1[i2] += sdir;
			tan1[i3] += sdir;
			
			tan2[i1] += tdir;
			tan2[i2] += tdir;
			tan2[i3] += tdir;
		}
		
		for(long a = 0; a < numVertices; a++)
		{
			Vector3 n = mesh.normals[a];
			Vector3 t = tan1[a];
			
			// Removes the part of the summed tangent along the normal and normalises what is left.
			Vector3 ortho = (t - n * Vector3.Dot(n, t)).normalized;
			tangents[a] = new Vector4(ortho.x, ortho.y, ortho.z);
			
			// w is -1 when the V direction points against cross(normal, tangent), marking mirrored
			// UVs.
			tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
		}

		mesh.tangents = tangents;
	}

	private void Reset()
	{
		affectLayers = LayerMask.NameToLayer("Everything");
	}

	public void SetDirty()
	{
		_dirty = true;
	}

	public virtual void CalculateLocalDecal()
	{

	}

	public void CalculateDecal()
	{
		Validate();
		// Recorded before the build so UpdateDecalStep sees no movement until the transform
		// changes again.
		lastTm = transform.localToWorldMatrix;

		// Rebuilds the update delegate so it follows the current update interval.
		ValidateUpdateType();

		if(targetMeshes == null)
		{
			targetMeshes = new List<BBDecalReceiver>();
		}

		if(targetMeshes.Count == 0 && (int)findTargetMeshesMethod < -1)
		{
			FindTargetMeshes();
		}

		bool doCalc = false;

		if(targetMeshes.Count > 0)
		{
			// Builds only when every receiver is ready; otherwise _dirty stays set and Update
			// retries on the next frame.
			if(targetMeshes.TrueForAll(t => t.IsReady))
			{
				CalculateLocalDecal();
				HasBeenBuilt = true;
				_dirty = false;
				doCalc = true;
			}
		}
		
		// With nothing built, the mesh filter gets the decal mesh just cleared by
		// VerifyComponents, so nothing old stays visible.
		if(!doCalc)
		{
			VerifyComponents();
			meshFilter.sharedMesh = decalMesh;
		}

		// Includes inactive children; dependants are notified whether or not a build happened.
		IDecalDependant[] dependancies = GetComponentsInChildren<IDecalDependant>(true);
		if(dependancies.Length > 0)
		{
			for(int i = 0; i < dependancies.Length; i ++)
			{
				dependancies[i].OnDecalUpdated();
			}
		}

		if(calculateDecalCallback != null)
		{
			calculateDecalCallback();
		}
	}

	public UpdateDecal calculateDecalCallback;

	public bool AffectsObject(GameObject targetObject)
	{
		if(targetMeshes == null)
		{
			targetMeshes = new List<BBDecalReceiver>();
		}

		// Prunes destroyed receivers first; warns only when that pruning empties the list.
		if(targetMeshes.RemoveAll(s => s == null) > 0 && targetMeshes.Count == 0)
		{
			Debug.LogWarning("No target meshes found");
		}
		
		return targetMeshes.FindIndex(s => s.gameObject == targetObject) >= 0;
	}

	public void ClearTargetMeshes()
	{
		targetMeshes.Clear();
		SetDirty();
	}

	/// <summary>
	/// Returns true only when at least one new receiver was added.
	/// </summary>
	public bool FindTargetMeshes()
	{
		if(findTargetMeshesMethod == BBDecalFindTargetMeshes.Locked)
		{
			return false;
		}

		if(targetMeshes == null)
		{
			targetMeshes = new List<BBDecalReceiver>();
		}

		if(findTargetMeshesMethod == BBDecalFindTargetMeshes.FindOnStartReplace)
		{
			// Replace mode clears the list; other modes add to what is already there.
			targetMeshes.Clear();
		}

		bool found = false;

		if (BBDecalReceiver.Receivers != null && BBDecalReceiver.Receivers.Count > 0)
		{
            BBDecalReceiver.Receivers.ForEach(reciever =>
            {
                if (targetMeshes.Contains(reciever))
                {
                    return;
                }
                // Layer masks are compared bitwise: receiver layers 0b0100 and affect layers
                // 0b0110 overlap and go on to Test, while 0b0001 against 0b0110 is skipped.
                if ((reciever.layers.value & affectLayers.value) == 0)
                {
                    return;
                }

                if(reciever.Test(this))
				{
					targetMeshes.Add(reciever);
					found = true;
				}
            });
		}

		// Also marks dirty when no mesh exists yet, so a first build is attempted even with no new
		// receivers.
		if (found || decalMesh == null)
		{
			SetDirty();
		}

		return found;
	}

	/// <summary>
	/// Runs from both OnEnable and Start, so on the first enable it registers this decal with each
	/// receiver twice through AddDecal.
	/// </summary>
	private void Init()
	{
		if(findTargetMeshesMethod > 0)
		{
			FindTargetMeshes();	
		}

		VerifyComponents();
		meshFilter.sharedMesh = decalMesh;

		HasBeenBuilt = false;


		if(targetMeshes != null)
		{
			// Clean up
			targetMeshes.RemoveAll(target => target == null);
			
			// Add decal to receivers
			targetMeshes.ForEach(target =>
				{
					target.AddDecal(this);
				});

			if(decalUpdateType != BBDecalUpdateInterval.ByScript)
			{
				SetDirty();
			}
		}
	}

	private void Awake()
	{
		if(uvOperations == null)
		{
			uvOperations = new BBDecalUVOperation[4];
		}
		// Keeps exactly four UV operation slots, one for each UV transform.
		if(uvOperations.Length != 4)
		{
			System.Array.Resize(ref uvOperations, 4);
		}
		// ByScript decals start clean and rebuild only when a script calls CalculateDecal or
		// SetDirty.
		if(decalUpdateType == BBDecalUpdateInterval.ByScript)
		{
			_dirty = false;
		}
	}

    private void OnEnable()
    {
        Init();
    }

    private void Start()
    {
        Init();
    }

    private void Update()
    {
        // Runs first so movement seen this frame is rebuilt in the same frame.
        if(update != null)
		{
			update();
		}

		if(_dirty)
		{
			CalculateDecal();
		}
    }

	protected void ProcessLightmappedDecal(List<BBDecalTriangle> triangles)
	{
		// Finds BBDecalFragment components on this object and its active children; each is
		// destroyed before the split creates new fragments.
		fragments = new List<BBDecalFragment>(GetComponentsInChildren<BBDecalFragment>());

		if(fragments != null)
		{
			for(int i = 0; i < fragments.Count; i++)
			{
				if(fragments[i] == null)
				{
					continue;
				}

				Destroy(fragments[i].gameObject);
			}

			fragments.Clear();
		}
		else
		{
			fragments = new List<BBDecalFragment>();
		}

		// Splitting needs at least one triangle; otherwise an index of -1 turns lightmapping off
		// on the decal renderer.
		if(useLightmap && triangles.Count > 0)
		{
			SplitTrianglesBySourceRenderer(triangles, fragments, this);
		}
		else
		{
			GetComponent<Renderer>().lightmapIndex = -1;
		}
	}

	public virtual void BuildMeshFromTriangles(Mesh targetMesh, List<BBDecalTriangle> triangles)
	{

	}

	/// <summary>
	/// Only OnUpdate installs the per-frame movement check; every other interval clears the
	/// delegate.
	/// </summary>
	private void ValidateUpdateType()
	{
		switch(decalUpdateType)
		{
			case BBDecalUpdateInterval.OnUpdate:
				update = new UpdateDecal(UpdateDecalStep);
				break;
			case BBDecalUpdateInterval.OnStart:
				update = null;
				break;
			default:
				update = null;
				break;
		}
	}

	private void UpdateColour()
	{
		// Vertex colour mode writes the colour straight into every vertex of the current mesh
		// without a rebuild.
		if(ColourOperation == BBDecalColourOperation.VertexColour)
		{
			Color[] colours = DecalMesh.colors;

			for(int i = 0; i < colours.Length; i++)
			{
				colours[i] = Colour;
			}

			DecalMesh.colors = colours;
		}
		else if(update != null)
		{
			update();
		}

	}

	private void UpdateDecalStep()
	{
		if(transform.localToWorldMatrix != lastTm)
		{
			SetDirty();
		}
	}

	/// <summary>
	/// Applies the decal data's property block to this object's renderer; does nothing without
	/// decal data.
	/// </summary>
	private void Validate()
	{
		if(decalData != null)
		{
			GetComponent<Renderer>().SetPropertyBlock(decalData.materialProperty);
		}
	}

	public void OnRecycle()
	{
	}

	public void OnSpawn()
	{
		// Marks the decal dirty when spawned, so it is rebuilt on the next Update.
		SetDirty();
	}

	/// <summary>
	/// Finds or adds the MeshFilter and MeshRenderer and creates the decal mesh when missing; by
	/// default it also empties the mesh.
	/// </summary>
	protected void VerifyComponents(bool clear = true)
	{
		if(targetMeshes != null)
		{
			targetMeshes.RemoveAll(s => s == null);
		}

		if(meshFilter == null)
		{
			meshFilter = GetComponent<MeshFilter>();

			if(meshFilter == null)
			{
				meshFilter = gameObject.AddComponent<MeshFilter>();
			}
		}

		if(meshRenderer == null)
		{
			meshRenderer = GetComponent<MeshRenderer>();

			if(meshRenderer == null)
			{
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
				// A renderer added here gets the "DefaultDecal" material from Resources.
				meshRenderer.sharedMaterial = Resources.Load("DefaultDecal", typeof(Material)) as Material;
			}
		}

		if(decalMesh == null)
		{
			decalMesh = new Mesh();
			// The instance ID keeps each decal's mesh name distinct.
			decalMesh.name = "DecalMesh" + this.GetInstanceID().ToString();
		}

		if(clear)
		{
			decalMesh.Clear ();
		}
	}

	/// <summary>
	/// Merges vertices that lie within the Approximately distance of each other into their average
	/// position, averages their normals, and pushes every merged vertex out along that normal by
	/// the offset distance.
	/// </summary>
	protected void WeldAndOffset(ref Vector3[] vertices, ref Vector3[] normals)
	{
		Vector3 min = vertices[0];
		Vector3 max = vertices[0];
		Bounds bounds = new Bounds();

		for(int i = 1; i < vertices.Length; i++)
		{
			min = Vector3.Min(min, vertices[i]);
			max = Vector3.Max(max, vertices[i]);
		}

		bounds.min = min;
		bounds.max = max;

		// Candidate neighbours for each vertex come from this grid; only indices it returns for
		// vertex i are compared.
		GridSpace gridSpace = new GridSpace(bounds, vertices, 10);

		int count = 0;
		int[] indices = new int[vertices.Length];
		List<int> splIndices = new List<int>();

		Vector3 sum, norm;
		// Converts the offset into local units: 0.001 with a z scale of 2 gives 0.0005.
		float offset = offsetDistance / transform.localScale.z;

		int greatestOverlap = 0;

		bool[] processed = new bool[vertices.Length];
		for(int i = 0; i < vertices.Length; i ++)
		{
			processed[i] = false;
		}

		for(int i = 0; i < vertices.Length - 1; i ++)
		{
			if(processed[i])
			{
				continue;
			}

			processed[i] = true;
			
			norm = normals[i];
			sum = vertices[i];
			
			indices[0] = i;
			count = 1;

			gridSpace.GetIndices(i, splIndices);

			greatestOverlap = Mathf.Max(splIndices.Count, greatestOverlap);

			for(int j = 0; j < splIndices.Count; j ++)
			{
				int spl_idx = splIndices[j];

				if(processed[spl_idx])
				{
					continue;
				}

				// Found duplicates
				if(Approximately(vertices[i], vertices[spl_idx]))
				{
					norm += normals[spl_idx];
					sum += vertices[spl_idx];

					indices[count] = spl_idx;
					processed[spl_idx] = true;
					count ++;
				}
			}

			if(count > 0)
			{
				norm = (norm/count).normalized;
				sum /= count;

				for(int j = 0; j < count; j ++)
				{
					// With smoothing off, normals keep their own values, but positions still move
					// along the averaged normal.
					if(smoothNormals)
					{
						normals[indices[j]] = norm;
					}

					vertices[indices[j]] = sum + (norm * offset);	
				}
			}
		}

		Debug.Log (string.Format("========= {0}", greatestOverlap));
	}
}
