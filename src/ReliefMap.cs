/*
 * Builds a relief-map texture. Child meshes are sliced by horizontal planes at regular heights,
 * the slice edges are chained into contour polylines, and the contours are drawn as lines over a
 * top-down orthographic render of the terrain. UpdateSegments runs whenever the children change.
 * It clears the contour list, slices each child MeshFilter through CreateContours and
 * IntersectMesh, then calls Render, which reads the image back into _resultTexture. Within one
 * slice, Segment objects go into a quad tree and are linked end to end by Connect and Reverse. The
 * Contour constructor then consumes them one chain at a time, removing them from the shared list.
 * Render needs _contours filled first and _bounds set to the world area to map.
 */
using System.Collections.Generic;
using Retro.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class ReliefMap : MonoBehaviour
{
	#region Settings
	/// <summary>
	/// When true, Smooth first moves each point by the (prev + 4*cur + next)/6 rule, before any
	/// spline step.
	/// </summary>
	[SerializeField] bool _catmullClark = false;
	/// <summary>
	/// World XZ rectangle the texture covers. Render sets it from the Scenario grid, and keeps the
	/// previous value when no Scenario exists.
	/// </summary>
	Rect _bounds;

	[SerializeField, FormerlySerializedAs("_texture")] Texture2D _resultTexture = null;
	/// <summary>
	/// Exponent for the multisample count: Pow(2, _antiAlias) gives 1, 2, 4 or 8 samples.
	/// </summary>
	[SerializeField, Range(0, 3)] int _antiAlias = 1;
	[SerializeField] Texture2D _reliefTerrainRamp = null;
	[SerializeField] Texture2D _reliefTerrainBump = null;

	[SerializeField] Shader _terrainShader = null;
	[SerializeField] Shader _linesShader = null;
	[SerializeField] Renderer _referenceRenderer = null;

	Camera _camera;
	Material _material;
	#endregion

	#region Contours
	/// <summary>
	/// _step is the height between slice planes. UpdateSegments does nothing below 0.05, and
	/// CreateContours may raise it for tall meshes.
	/// </summary>
	[Header("Contours")]
	[SerializeField, Range(0.05f, 10)] float _step = 1;
	/// <summary>
	/// Added to the starting slice height, so every contour level shifts by this amount.
	/// </summary>
	[SerializeField] float _offset = 1;
	[SerializeField] List<Contour> _contours = new List<Contour>();

	/// <summary>
	/// Adjacent contour points closer than this are merged by Contour.Optimize; zero disables
	/// merging.
	/// </summary>
	[SerializeField, Range(0f, 0.2f)] float _optimizeRadius = 0.1f;
	/// <summary>
	/// Passed to Contour.Smooth: 1 only closes loops, and larger values run the Catmull-Rom spline.
	/// </summary>
	[SerializeField, Range(1f, 4f)] int _smoothSteps = 2;
	#endregion

	#region Render
	/// <summary>
	/// Side length in pixels of both the temporary render target and _resultTexture.
	/// </summary>
	[SerializeField] int _resolution = 2048;
	[SerializeField] Color _lineColor = Color.black;
	[SerializeField, Range(0, 50)] float _groundBlendDistance = 2.4f;

	/// <summary>
	/// Reused buffer for GetComponentsInChildren across rebuilds.
	/// </summary>
	List<MeshFilter> filters = new List<MeshFilter>();
	/// <summary>
	/// Receives what remains in the pooled list after each slice; IntersectMesh removes every
	/// segment it turns into a contour.
	/// </summary>
	List<Segment> _segments = new List<Segment>();
	#endregion

	#region API
	public Texture2D texture { get { return _resultTexture; } }

	void OnTransformChildrenChanged()
	{
		UpdateSegments();
	}

	void Awake()
	{
	}

	/// <summary>
	/// Rebuilds all contours, then re-renders. One pooled list serves every slice of every mesh,
	/// which works because IntersectMesh clears it on entry.
	/// </summary>
	void UpdateSegments(bool profile = true)
	{
		if (_step < 0.05f)
		{
			return;
		}

		var segments = ListPool<Segment>.Get();
		_contours.Clear();
		GetComponentsInChildren(filters);
		MeshRenderer renderer = null;

		_segments.Clear();
		foreach (var item in filters)
		{
			// Each MeshFilter child needs a MeshRenderer on the same object, whose world bounds
			// set the slice height range.
			renderer = item.GetComponent<MeshRenderer>();
			CreateContours(item.transform, item.sharedMesh, renderer.bounds, segments);
		}
		ListPool<Segment>.Release(segments);

		Render();

		// A property block hands the texture to the reference renderer without touching its shared
		// material.
		if (_referenceRenderer != null)
		{
			var mpb = new MaterialPropertyBlock();
			_referenceRenderer.GetPropertyBlock(mpb);
			mpb.SetTexture("_MainTex", _resultTexture);
			_referenceRenderer.SetPropertyBlock(mpb);
		}
	}
	#endregion

	#region Segments
	/// <summary>
	/// Converts the mesh vertices to world space once, then cuts the mesh at each contour height
	/// from the bottom of the bounds up to max.y.
	/// </summary>
	void CreateContours(Transform transform, Mesh mesh, Bounds bounds, List<Segment> segments)
	{
		var plane = new FastPlane(Vector3.up, bounds.min.y);

		var vertices = mesh.vertices;
		var triangles = mesh.triangles;
		for (int i = 0; i < vertices.Length; ++i)
		{
			vertices[i] = transform.TransformPoint(vertices[i]);
		}
		// Keeps the slice count near 50 at most. With max.y 100 and _step 1, the step becomes 2.
		float step = Mathf.Max(Mathf.Abs(_step), bounds.max.y / 50);

		// The start is the step-aligned level at or below the mesh bottom plus _offset, but never
		// below this object's height plus _offset. For example, min.y 3.4, step 2, offset 1 and
		// own y 0 give floor(1.7)*2+1 = 3.
		float currentHeight = Mathf.Max(Mathf.Floor(bounds.min.y / step) * step + _offset, base.transform.position.y + _offset);
		while (currentHeight < bounds.max.y)
		{
			// With an up normal, this distance makes GetDistanceToPoint return p.y -
			// currentHeight.
			plane.distance = -currentHeight;
			IntersectMesh(plane, triangles, vertices, _optimizeRadius, segments, _contours);
			_segments.AddRange(segments);
			currentHeight += step;
		}
	}

	/// <summary>
	/// Cuts every triangle with one plane, links the resulting segments through a quad tree, and
	/// appends one Contour per connected chain.
	/// </summary>
	public static void IntersectMesh(FastPlane plane, int[] triangles, Vector3[] worldVertices, float optimizeRadius, List<Segment> segments, List<Contour> contours)
	{
		segments.Clear();

		var bounds = new Bounds();
		Bounds segmentBounds = default(Bounds);

		bool isSet = false;
		for (int i = 0; i < triangles.Length; i += 3)
		{
			if (IntersectTriangle(plane, worldVertices[triangles[i]], worldVertices[triangles[i + 1]], worldVertices[triangles[i + 2]], segments, out segmentBounds))
			{
				// The first segment's bounds seed the union; encapsulating into a default Bounds
				// would pull in the world origin.
				if (!isSet)
				{
					bounds.center = segmentBounds.center;
					bounds.size = segmentBounds.size;
					isSet = true;
				}
				else
				{
					bounds.Encapsulate(segmentBounds);
				}
			}
		}

		// If no triangle is cut, bounds stays zero-sized and both loops below do nothing.
		var tree = new QuadTree.Tree(QuadTree.Tree.CalculateMaxDepth(segments.Count, 4), QuadTree.Tree.BoundsToRect(bounds));
		for (int i = 0; i < segments.Count; i++)
		{
			tree.InsertSegment(segments[i]);
		}
		// Linking must follow the insertion of every segment, since Connect searches the leaves
		// for neighbours.
		for (int i = 0; i < segments.Count; i++)
		{
			segments[i].ConnectNeighbours();
		}

		// Each Contour uses at least its start segment, so more than Count + 1 passes means
		// nothing is being removed; the loop then logs and stops.
		int matchRecover = segments.Count;

		while (segments.Count > 0)
		{
			contours.Add(new Contour(segments, bounds, optimizeRadius));

			if (--matchRecover < 0)
			{
				Debug.LogError("Overrun creating contours");
				break;
			}
		}
	}

	/// <summary>
	/// Produces a segment only when the plane crosses the triangle at exactly two distinct points.
	/// </summary>
	static bool IntersectTriangle(FastPlane plane, Vector3 a, Vector3 b, Vector3 c, List<Segment> segments, out Bounds segmentBounds)
	{
		var points = new List<Vector3>(3);
		Vector3 point;
		if (GetSegmentPlaneIntersection(plane, a, b, out point)) points.Add(point);
		// A plane passing exactly through a vertex makes two edges report the same point; Contains
		// drops the repeat.
		if (GetSegmentPlaneIntersection(plane, b, c, out point) && !points.Contains(point)) points.Add(point);
		if (GetSegmentPlaneIntersection(plane, c, a, out point) && !points.Contains(point)) points.Add(point);
		segmentBounds = default(Bounds);
		// A vertex merely touching the plane yields one point, and a triangle lying in the plane
		// yields three, so neither adds a segment.
		if (points.Count != 2) return false;
		segments.Add(new Segment(points[0], points[1]));
		segmentBounds = new Bounds(points[0], Vector3.zero);
		segmentBounds.Encapsulate(points[1]);
		return true;
	}

	static bool GetSegmentPlaneIntersection(FastPlane plane, Vector3 p1, Vector3 p2, out Vector3 result)
	{
		var d1 = plane.GetDistanceToPoint(p1);
		var d2 = plane.GetDistanceToPoint(p2);
		// A positive product means both ends lie strictly on one side. An end exactly on the plane
		// gives 0 and counts as a hit.
		if (d1 * d2 > 0)
		{
			result = Vector3.zero;
			return false;
		}
		// t = -d1/(d2-d1), so d1 = -1 and d2 = 3 give t = 0.25. When both are 0, InverseLerp
		// returns 0 and p1 comes back.
		result = Vector3.Lerp(p1, p2, Mathf.InverseLerp(d1, d2, 0));
		return true;
	}
	#endregion

	#region Rendering
	/// <summary>
	/// Renders the terrain top-down with _terrainShader into a temporary target, draws the smoothed
	/// contours over it with GL lines, then copies the result into _resultTexture.
	/// </summary>
	public Texture2D Render()
	{
		var scenario = SingletonBehaviour<Scenario>.HasInstance ? SingletonBehaviour<Scenario>.Instance : FindObjectOfType<Scenario>();
		if (scenario != null)
		{
			var size = new Vector2(scenario.GridWidth * 12.990379f, scenario.GridHeight * 15f);
			_bounds = new Rect(Vector2.zero, new Vector2(size.x, size.y));
		}

		var rt = RenderTexture.GetTemporary(_resolution, _resolution, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, Pow(2, _antiAlias));
		var extentOrigin = new Vector3(_bounds.x, 0, _bounds.y);
		// Maps world XZ to pixels as (x - _bounds.x) * _resolution / width. With width 300 and
		// resolution 2048, a point 150 from the origin lands 1024 pixels out.
		var extentScale = new Vector3(1 / _bounds.size.x * _resolution, 0, 1 / _bounds.size.y * _resolution);

		Graphics.SetRenderTarget(rt);
		var oldRT = RenderTexture.active;
		RenderTexture.active = rt;

		// Reallocated only when missing or resized; otherwise the same texture is overwritten.
		if (_resultTexture == null ||
			_resultTexture.width != _resolution ||
			_resultTexture.height != _resolution)
		{
			_resultTexture = new Texture2D(_resolution, _resolution);
		}

		if (_material == null)
		{
			_material = new Material(_linesShader);
		}

		// Render Prepare
		GL.PushMatrix();
		GL.Clear(true, true, Color.clear);

		// Reuses a child camera, or creates one parented to this object.
		if (_camera == null)
		{
			_camera = GetComponentInChildren<Camera>();
			if (_camera == null)
			{
				var cameraObj = new GameObject("Relief Map Camera");
				_camera = cameraObj.AddComponent<Camera>();
				cameraObj.transform.SetParent(transform);
			}
		}

		// The negative near plane also captures geometry above the camera. Ortho size and aspect
		// cover ±width/2 and ±height/2 around the bounds origin, matching the ±half pixel matrix
		// used for the lines.
		_camera.cullingMask = LayerMasks.Mountains;
		_camera.targetTexture = rt;
		_camera.orthographic = true;
		_camera.orthographicSize = _bounds.size.y * 0.5f;
		_camera.nearClipPlane = -500;
		_camera.farClipPlane = 100;
		_camera.aspect = _bounds.size.x / _bounds.size.y;
		_camera.transform.position = transform.position + extentOrigin;
		_camera.transform.forward = Vector3.down;

		Shader.SetGlobalTexture("ReliefTerrainRamp", _reliefTerrainRamp);
		Shader.SetGlobalTexture("ReliefTerrainBump", _reliefTerrainBump);
		Shader.SetGlobalFloat("ReliefGroundBlendDistance", _groundBlendDistance);
		_camera.RenderWithShader(_terrainShader, null);
		_camera.targetTexture = null;
		// Disabled after the manual render so it does not draw again on its own.
		_camera.enabled = false;

		var half = _resolution * 0.5f;
		GL.LoadPixelMatrix(-half, half, -half, half);
		_material.SetPass(0);
		GL.Begin(GL.LINES);

		var tempV = Vector3.zero;
		var tempCurve = ListPool<Vector3>.Get();
		for (int i = 0; i < _contours.Count; ++i)
		{
			tempCurve.Clear();
			var contour = _contours[i];
			GL.Color(_lineColor);

			// Fills tempCurve with this contour's points, ready for drawing.
			contour.Smooth(tempCurve, _catmullClark, _smoothSteps);

			// Each pair of Vertex3 calls is one line. The last point only ends a line; closed
			// loops get their closing point from Smooth.
			for (int p = 0; p < tempCurve.Count - 1; ++p)
			{
				tempV = Vector3.Scale(tempCurve[p] - extentOrigin, extentScale);
				// World Z becomes the vertical pixel axis, and height is dropped.
				GL.Vertex3(tempV.x, tempV.z, 0);

				tempV = Vector3.Scale(tempCurve[(p + 1) % tempCurve.Count] - extentOrigin, extentScale);
				GL.Vertex3(tempV.x, tempV.z, 0);
			}
		}
		ListPool<Vector3>.Release(tempCurve);

		GL.End();
		GL.PopMatrix();

		// Save to attached texture
		_resultTexture.ReadPixels(new Rect(0, 0, _resolution, _resolution), 0, 0);
		// ReadPixels copies from the active target, and Apply uploads the pixels.
		_resultTexture.Apply();
		RenderTexture.active = oldRT;
		RenderTexture.ReleaseTemporary(rt);

		return _resultTexture;
	}

	/// <summary>
	/// Integer power by squaring. Pow(2, 3): bit 1 makes ret 2 and x 4, bit 1 again makes ret 8,
	/// then pow reaches 0.
	/// </summary>
	static int Pow(int x, int pow)
	{
		int ret = 1;
		while (pow != 0)
		{
			if ((pow & 1) == 1)
				ret *= x;
			x *= x;
			pow >>= 1;
		}
		return ret;
	}
	#endregion


	#region Classes
	/// <summary>
	/// One edge of a slice. It is linked to neighbours through nextSegment and prevSegment, so that
	/// each Tail meets the next Head.
	/// </summary>
	public class Segment : QuadTree.ISegment
	{
		private Vector3 _point1;
		private Vector3 _point2;

		public Segment nextSegment;
		public Segment prevSegment;

		/// <summary>
		/// Leaves holding each endpoint. Reverse swaps them together with the points, so Leaf1
		/// stays with Head.
		/// </summary>
		private QuadTree.TreeLeaf _leaf1;
		private QuadTree.TreeLeaf _leaf2;
		/// <summary>
		/// Set once a Contour has taken this segment; the Contour's RemoveAll then drops it from
		/// the list.
		/// </summary>
		private bool _used;

		public Segment(Vector3 point1, Vector3 point2)
		{
			_point1 = point1;
			_point2 = point2;

			_used = false;
		}

		public static int Round(Vector3 vec)
		{
			return Mathf.FloorToInt(vec.x) | Mathf.FloorToInt(vec.y) << 16 | Mathf.FloorToInt(vec.z) << 16;
		}

		public Vector3 Head { get { return _point1; } }
		public Vector3 Tail { get { return _point2; } }
		public bool Used { get { return _used; } }

		public QuadTree.TreeLeaf Leaf1 { get { return _leaf1; } set { _leaf1 = value; } }
		public QuadTree.TreeLeaf Leaf2 { get { return _leaf2; } set { _leaf2 = value; } }

		/// <summary>
		/// Key 0 gives Head; any other key gives Tail.
		/// </summary>
		public Vector3 GetPoint(int key)
		{
			if (key == 0)
			{
				return _point1;
			}
			return _point2;
		}

		public void ConnectNeighbours()
		{
			Connect(Leaf1);
			Connect(Leaf2);
		}

		/// <summary>
		/// leaf.points[i] tells which end of leaf.segments[i] (0 Head, 1 Tail) lies in this leaf.
		/// </summary>
		private void Connect(QuadTree.TreeLeaf leaf)
		{
			// Squared-distance limit for Head matches; Tail matches use Mathf.Approximately
			// against 0 instead.
			float CONNECT_TRESHOLD = 0.000000001f;
			if (nextSegment != null && prevSegment != null)
			{
				return;
			}

			Segment neighbour;
			int point;
			Vector3 neighbourPoint;

			for (int i = 0; i < leaf.segments.Count; i++)
			{
				if (leaf.segments[i] == this)
				{
					continue;
				}

				neighbour = leaf.segments[i] as Segment;
				point = leaf.points[i];
				neighbourPoint = leaf.segments[i].GetPoint(point);

				if (nextSegment == null)
				{
					if (Mathf.Approximately((Tail - neighbourPoint).sqrMagnitude, 0))
					{
						nextSegment = neighbour;

						if (point == 0)
						{
							neighbour.prevSegment = this;
						}
						else if (point == 1)
						{
							neighbour.nextSegment = this;

							nextSegment.Reverse(this);
						}

					}
				}

				if (prevSegment == null)
				{
					if ((Head - neighbourPoint).sqrMagnitude < CONNECT_TRESHOLD)
					{
						prevSegment = neighbour;

						// Head meets Head: the neighbour's prev becomes this, and the Reverse call
						// turns that into next, so its Tail meets this Head.
						if (point == 0)
						{
							neighbour.prevSegment = this;

							prevSegment.Reverse(this);
						}
						else if (point == 1)
						{
							neighbour.nextSegment = this;
						}
						else
						{
							continue;
						}

					}
				}
			}
		}

		private void Swap<T>(ref T value1, ref T value2)
		{
			T value = value1;
			value1 = value2;
			value2 = value;
		}

		/// <summary>
		/// Flips the direction of this segment's chain, swapping links, endpoints and leaves. The
		/// first loop follows the old prev side, now reached through nextSegment. The second
		/// follows the old next side. Each stops at null, at head or after 1000 steps.
		/// </summary>
		private void Reverse(Segment head)
		{
			var s = this;
			int recover = 1000;

			while (s != null && s != head)
			{
				if (--recover < 0)
				{
					Debug.Log("Reverse Next");
					break;
				}

				Swap<Segment>(ref s.nextSegment, ref s.prevSegment);
				Swap<Vector3>(ref s._point1, ref s._point2);
				Swap<QuadTree.TreeLeaf>(ref s._leaf2, ref s._leaf1);
				s = s.nextSegment;
			}

			s = prevSegment;
			recover = 1000;
			while (s != null && s != head)
			{
				if (--recover < 0)
				{
					Debug.Log("Reverse Prev");
					break;
				}

				Swap<Segment>(ref s.nextSegment, ref s.prevSegment);
				Swap<Vector3>(ref s._point1, ref s._point2);
				Swap<QuadTree.TreeLeaf>(ref s._leaf2, ref s._leaf1);
				s = s.prevSegment;
			}
		}

		public void Use()
		{
			_used = true;
		}
	}

	[System.Serializable]
	public class Contour
	{
		public bool debugDraw = true;
		/// <summary>
		/// Ordered along the chain; when closed is true, the last point connects back to the first.
		/// </summary>
		public List<Vector3> points;
		public bool closed;
		public QuadTree.Tree tree;

		/// <summary>
		/// Takes the first unused segment, walks back to its chain start, collects the points
		/// forward, removes the used segments from the list, then merges close points.
		/// </summary>
		public Contour(List<Segment> segments, Bounds bounds, float optimizeRadius)
		{
			if (points == null)
			{
				points = new List<Vector3>();
			}
			points.Clear();
			closed = false;

			Bounds = bounds;

			Segment first;
			// Needs at least one unused segment. IntersectMesh calls this only while the list is
			// non-empty, and used segments are removed each time.
			first = segments.Find(s => !s.Used);
			Segment last = first;
			first.Use();

			int recover = segments.Count;

			int p = 0;

			List<int> @processed = new List<int>(segments.Count);
			// A null prev marks an open chain that starts at last. Returning to first marks a
			// loop, and first stays the start.
			while (last != null)
			{
				@processed.Add(last.GetHashCode());
				if (--recover < 0)
				{
					Debug.LogFormat("Find First {0}", p);
					break;
				}
				++p;
				if (last.prevSegment == null)
				{
					closed = false;
					first = last;
					first.Use();
					break;
				}
				if (last.prevSegment == first)
				{
					closed = true;
					break;
				}
				else
				{
					last = last.prevSegment;
				}
				if (last == first)
				{
					closed = true;
					break;
				}
			}
			// Each segment adds its Head, and an open chain also adds its final Tail. A loop stops
			// on reaching first, so the first point is not repeated.
			points.Add(first.Head);

			last = first.nextSegment;
			recover = segments.Count * 2;

			while ((closed && last != first) || (!closed && last != null))
			{
				if (--recover < 0)
				{
					break;
				}

				points.Add(last.Head);

				if (!closed && last.nextSegment == null)
				{
					points.Add(last.Tail);
				}
				last.Use();
				last = last.nextSegment;
			}

			segments.RemoveAll(s => s.Used);

			Optimize(optimizeRadius);
		}

		public Bounds Bounds { get; private set; }

		public static bool Test(Vector3 p1, Vector3 p2)
		{
			// Squared distance against a fixed threshold.
			return DistanceSqr(p1, p2) <= 0.00009020562f;
		}

		public static bool Test(long hash1, long hash2, Vector3 p1, Vector3 p2)
		{
			// Compares positions only when the hashes match.
			if (hash1 == hash2)
			{
				return Test(p1, p2);
			}
			return false;
		}

		public static float DistanceSqr(Vector3 p1, Vector3 p2)
		{
			return (p1.x - p2.x) * (p1.x - p2.x) +
					(p1.y - p2.y) * (p1.y - p2.y) +
					(p1.z - p2.z) * (p1.z - p2.z);
		}

		/// <summary>
		/// Repeatedly replaces the first adjacent pair closer than optimizeRadius with its midpoint
		/// and rescans. With radius 0.1, points 0.05 apart (0.0025 &lt; 0.01) merge. It stops at 3
		/// points or after 1000 passes.
		/// </summary>
		void Optimize(float optimizeRadius)
		{
			if (optimizeRadius > 0)
			{
				float r = optimizeRadius * optimizeRadius;
				bool optimized = false;
				int next;
				int recover = 1000;
				while (!optimized)
				{
					if (--recover < 0)
					{
						Debug.Log("Optimize");
						break;
					}

					if (points.Count <= 3)
					{
						break;
					}

					optimized = true;
					for (int i = 0; i < points.Count; i++)
					{
						// The wrap from the last to the first point is tested even for open
						// contours.
						next = (i + 1) % points.Count;
						if (DistanceSqr(points[i], points[next]) < r)
						{
							points[i] = (points[i] + points[next]) * 0.5f;
							points.RemoveAt(next);
							optimized = false;
							break;
						}
					}
				}
			}
		}


		/// <summary>
		/// Writes the drawable curve into the given list; the parameter shadows the field, hence
		/// this.points.
		/// </summary>
		public void Smooth(List<Vector3> points, bool catmullClark, int steps)
		{
			points.Clear();

			if (this.points == null || this.points.Count == 0)
			{
				return;
			}

			// CatmullClark
			if(catmullClark)
			{
				// Open contours keep both endpoints and move only interior points; closed ones
				// wrap around.
				int startIndex = closed ? 0 : 1;
				int endIndex = closed ? this.points.Count : this.points.Count - 1;
				int prev;
				int next;
				if(!closed)
				{
					points.Add(this.points[0]);
				}
				for (int i = startIndex; i < endIndex; ++i)
				{
					prev = i - 1;
					if (prev < 0)
					{
						prev = this.points.Count - 1;
					}
					next = (i + 1) % this.points.Count;
					// For prev (0,0,0), cur (6,0,0) and next (12,0,6), this gives (36,0,6)/6 =
					// (6,0,1).
					points.Add((this.points[prev] + this.points[i] * 4 + this.points[next]) / 6);
				}
			}
			else
			{
				points.AddRange(this.points);
			}

			// With steps 1, a closed loop repeats its first point; an open one appends the
			// original last point.
			if (closed)
			{
				if (steps == 1)
					points.Add(points[0]);
			}
			else
			{
				points.Add(this.points[this.points.Count - 1]);
			}

			if (steps > 1)
			{
				// With more steps, the spline is given the closed flag.
				var smoothed = RetroPolyLineUtility.CatmullRomSpline(points.ToArray(), steps, closed);
				points.Clear();
				points.AddRange(smoothed);
			}
		}


		public void TransformPoints(Matrix4x4 matrix)
		{
			for (int i = 0; i < points.Count; ++i)
			{
				// Rewrites the points in place.
				points[i] = matrix.MultiplyPoint(points[i]);
			}
		}

		public void DebugDraw()
		{
			if (!debugDraw)
			{
				return;
			}

			if (points != null)
			{
				Gizmos.color = Color.green;

				int countPoints = points.Count;
				if (!closed)
				{
					countPoints--;
				}

				// Starts at 2 because the first two edges are drawn below in black and white to
				// show the start and direction. Open contours stop before the wrap edge.
				for (int i = 2; i < countPoints; ++i)
				{
					Gizmos.DrawLine(points[i], points[(i + 1) % points.Count]);
				}

				if (points.Count > 1)
				{
					Gizmos.color = Color.black;
					Gizmos.DrawLine(points[0], points[1]);
				}

				if (points.Count > 2)
				{
					Gizmos.color = Color.white;
					Gizmos.DrawLine(points[1], points[2]);
				}
			}
		}
	}

	/// <summary>
	/// Plane stored as a unit normal plus offset, where points on the plane satisfy dot(n, p) +
	/// distance = 0.
	/// </summary>
	public class FastPlane
	{
		private Vector3 _normal;
		private float _distance;

		public FastPlane(Vector3 normal, float distance)
		{
			this._normal = normal.normalized;
			_distance = distance;
		}

		/// <summary>
		/// Choosing distance = -dot(n, point) puts the given point exactly on the plane.
		/// </summary>
		public FastPlane(Vector3 normal, Vector3 point) : this(normal, -Vector3.Dot(normal.normalized, point)) { }

		public float distance { get { return _distance; } set { _distance = value; } }
		public Vector3 normal { get { return _normal; } set { _normal = value.normalized; } }

		public float GetDistanceToPoint(Vector3 point)
		{
			// Signed distance, positive on the normal's side; CreateContours' crossing test relies
			// on the sign.
			return Vector3.Dot(_normal, point) + _distance;
		}
	}
	#endregion
}
