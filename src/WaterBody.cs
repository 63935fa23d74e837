/*
 * Configures a water extrusion mesh from inspector settings and converts the hex cells it covers
 * to a new terrain type. UpdateWater copies the settings into the child Extrusion's modifiers and
 * rebuilds the mesh; the Path setter calls it. Start builds the mesh and turns the snapped path
 * cells into a world-space perimeter, collecting the cells on it. For filled bodies it also adds
 * interior cells through a bounding-box and point-in-polygon test. ApplyChange then changes each
 * collected cell below Stone to _newTerrainType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using QuariVik;
using UnityEngine;
using UnityEngine.Serialization;
using Random = System.Random;

[SelectionBase]
public class WaterBody : MonoBehaviour
{
	[Header("Logic")]
	[SerializeField]
	private TerrainType _newTerrainType;
	[SerializeField]
	private bool _filled;

	[Header("Start shape")]
	[SerializeField, FormerlySerializedAs("_flareStart")]
	private bool _fadeStart;
	[Range(0, 2), SerializeField]
	private int _startScale = 1;
	[Range(0, 20), SerializeField]
	private int _startScaleDistance;

	[Header("End shape")]
	[SerializeField, FormerlySerializedAs("_flareEnd")]
	private bool _fadeEnd;
	[Range(0, 2), SerializeField]
	private int _endScale = 1;
	[Range(0, 20), SerializeField]
	private int _endScaleDistance;

	[Header("Shore")]
	[Range(0, 1), SerializeField]
	private float _shoreWidth = 10f;
	[Range(0, 1), SerializeField]
	private float _shoreWidthVariance = 0.5f;
	[Range(-1000, 1000), SerializeField]
	private float _shoreIrregularSeed = 0f;
	[Range(0, 5), SerializeField]
	private float _shoreIrregularWidth = 0.5f;
	[Range(0, 5), SerializeField]
	private float _shoreIrregularPath = 0.5f;
	[Range(1, 50), SerializeField]
	private float _shoreIrregularScale = 0.5f;
	[SerializeField]
	private float _uvScale = 10f;

	[SerializeField]
	private List<ExtrusionPathPoint> _path;

	/// <summary>
	/// World-space points of the path's snapped cells, filled in by Start and used by Fill as the
	/// polygon outline.
	/// </summary>
	private List<Vector3> _perimeter = new List<Vector3> ();
	/// <summary>
	/// Cells that ApplyChange converts: perimeter cells from Start, plus interior cells from Fill.
	/// </summary>
	private List<Cell> _cells = new List<Cell> ();

	private Bounds _bounds;

	public List<ExtrusionPathPoint> Path {
		get { return _path; }
		set { 
			// Setting a new path rebuilds the mesh at once.
			_path = value;
			UpdateWater ();
		}
	}

	private Extrusion _extrusion;

	public Extrusion Extrusion {
		get {
			// Looked up once and cached; GetComponentInChildren also checks this object itself.
			if (_extrusion == null) {
				_extrusion = GetComponentInChildren<Extrusion> ();
			}
			return _extrusion;
		}
	}

	void Start()
	{
		HexSnapPathModifier snapper = Extrusion.GetComponent<HexSnapPathModifier> ();
		UpdateWater ();

		_perimeter.AddRange (snapper.cells);
		for (int i = 0; i < _perimeter.Count; i++) {
			// Points in snapper.cells are local to the snapper's transform, so each is converted
			// to world space before the cell lookup.
			_perimeter [i] = snapper.transform.TransformPoint (_perimeter [i]);

			Cell c = CellManager.Instance.GetCellAtPosition (HexCoordinate.FromCartesian (_perimeter [i]));
			// Positions with no cell in the manager are skipped.
			if (c != null) {
				_cells.Add (c);
			}
		}

		// StartCoroutine runs DelayedFill up to its first yield at once. When CellManager.Instance
		// already exists, Fill adds the interior cells before ApplyChange below.
		if (_filled)
			StartCoroutine (DelayedFill ());

		ApplyChange ();
	}

	private void ApplyChange()
	{
		for (int i = 0; i < _cells.Count; i++) {
			// Depends on enum order: any terrain type at or after Stone is left unchanged.
			if ((int)_cells [i].TerrainType >= (int)TerrainType.Stone)
				continue;
			CellManager.Instance.ChangeCellTerrainType (_cells [i], _newTerrainType);
		}
	}

	private IEnumerator DelayedFill()
	{
		while (CellManager.Instance == null) {
			yield return null;
		}

		Fill ();
	}

	private void Fill()
	{
		Bounds b = new Bounds (_perimeter [0], Vector3.one);

		for (int i = 1; i < _perimeter.Count; i++) {
			b.Encapsulate (_perimeter [i]);
		}

		// Bounds.Expand grows the size, so each side moves out by 0.05.
		b.Expand (0.1f);

		_bounds = b;

		ReadOnlyCollection<Cell> cells = CellManager.Instance.AllCells;

		for (int j = 0; j < cells.Count; j++) {
			// The cheap box test on FlatPosition rules out distant cells before the exact polygon
			// test, which uses only x and z.
			if (b.Contains(cells[j].FlatPosition) && PointInPolygon (_perimeter, cells [j].Position)) {
				_cells.Add (cells [j]);
			}
		}
	}

	public void GetPoints(List<ExtrusionPathPoint> path)
	{
		path.Clear ();
		// Fills the caller's list with new ExtrusionPathPoint objects built from each point,
		// rather than the objects held in _path.
		_path.ForEach ((p) => path.Add(new ExtrusionPathPoint(p)));
	}

	public void UpdateWater()
	{
		// Filled bodies are closed loops with an end cap; rivers stay open.
		Extrusion.closedPath = _filled;
		Extrusion.capProfileEnd = _filled;
		Extrusion.capProfileStart = false;

		RiverPathModifier river = Extrusion.GetComponent<RiverPathModifier> ();
		if (river != null) {
			river.IsRiver = !_filled;
			river.FadeStart = _fadeStart;
			river.FadeEnd = _fadeEnd;
			river.StartScale = _startScale;
			river.StartScaleDistance = _startScaleDistance;
			river.EndScale = _endScale;
			river.EndScaleDistance = _endScaleDistance;
		}

		LineProfileBuilder profile = Extrusion.GetComponent<LineProfileBuilder> ();
		if (profile != null) {
			// With _shoreWidth at 0.5, the width is 3 for a filled body and 7.5 for a river.
			if (_filled)
				profile.Width = Mathf.Lerp (1f, 5f, _shoreWidth);
			else
				profile.Width = Mathf.Lerp (5f, 10f, _shoreWidth);
		}

		PerlinNoisePathModifier perlin = Extrusion.GetComponent<PerlinNoisePathModifier> ();
		if (perlin != null) {
			perlin.AffectPosition = _shoreIrregularPath;
			perlin.AffectScale = _shoreIrregularWidth;
			// A variance of 0 gives a scale range of exactly 1 to 1, so no variation; a variance
			// of 1 widens it to 0.1 to 2.
			perlin.MinScale = Mathf.Lerp (1f, 0.1f, _shoreWidthVariance);
			perlin.MaxScale = Mathf.Lerp (1f, 2f, _shoreWidthVariance);
			perlin.PerlinPeriod = Vector3.one * _shoreIrregularScale;
			perlin.Seed = _shoreIrregularSeed;
		}

		UVModifier uv = Extrusion.GetComponent<UVModifier> ();
		if (uv != null) {
			uv.Scale = Vector2.one * _uvScale;
		}

		Extrusion.BuildMesh ();
	}

	/// <summary>
	/// Even-odd crossing test in the XZ plane. j trails i, so each edge (polygon[j], polygon[i]) is
	/// visited, including the closing edge from the last point to the first. A horizontal ray
	/// toward +x toggles isInside at every edge it crosses. The half-open z comparisons count a
	/// vertex level with the point only once. Example: for the square (0,0), (2,0), (2,2), (0,2)
	/// and the point (1,1), only the edge at x=2 lies to the right, so there is one toggle and the
	/// result is true.
	/// </summary>
	public static bool PointInPolygon(List<Vector3> polygon, Vector3 point)
	{
		bool isInside = false;
		var j = polygon.Count - 1;

		for (int i = 0; i < polygon.Count; i++) {
			var p1 = polygon [i];
			var p2 = polygon [j];

			if (point.z < p2.z) {
				if (p1.z <= point.z) {
					var diff1 = (point.z - p1.z) * (p2.x - p1.x);
					var diff2 = (point.x - p1.x) * (p2.z - p1.z);
					// For an edge rising in z, diff1 > diff2 means the edge crosses the point's z
					// to the right of point.x.
					if (diff1 > diff2) {
						isInside = !isInside;
					}
				}
			} else if (point.z < p1.z) {
				var diff1 = (point.z - p1.z) * (p2.x - p1.x);
				var diff2 = (point.x - p1.x) * (p2.z - p1.z);
				// For an edge falling in z, the denominator is negative, so the comparison flips;
				// this also means a crossing to the right.
				if (diff1 < diff2) {
					isInside = !isInside;
				}
			}

			j = i;
		}

		return isInside;
	}
}
