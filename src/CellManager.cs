/*
 * Builds and owns the hex map of Cell objects for a scenario and answers lookups about it.
 * Initialize must run first: it reads the grid size from Scenario, creates the cells, sets
 * mountain or plains terrain from an optional LevelBuilder, indexes cells by terrain, caches
 * neighbour arrays and marks mountain base cells. Roads and villages call the Update...Distances
 * methods, which stamp distances up to three rings out and collect the touched cells into sets
 * that the GetCellsNear... queries filter. Each frame it finds the cell under the mouse and
 * refreshes fog on every cell.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class CellManager : SingletonBehaviour<CellManager>
{
	private Cell _mouseCell;
	private Vector2 _worldspaceMapDimensions;
	
	private HexGrid<Cell> _grid;
	private HexGrid<Cell[]> _neighbourGrid;

	/// <summary>
	/// One list per TerrainType, indexed by the enum's int value, so every value used must lie in
	/// 0..count-1. ChangeCellTerrainType keeps these lists in sync, so terrain changes after
	/// Initialize should go through it.
	/// </summary>
	private List<Cell>[] _cellsByType = new List<Cell>[EnumUtils.GetCount<TerrainType>()];
	private List<Cell> _allCells = new List<Cell>();

	/// <summary>
	/// This class only adds to these sets; a cell is stored once even when several roads or
	/// villages reach it.
	/// </summary>
	private HashSet<Cell> _cellsNearRoads = new HashSet<Cell>();
	private HashSet<Cell> _cellsNearVillages = new HashSet<Cell>();

	private List<Cell> _mountainBaseCells = new List<Cell>(100);
	
	private int _gridWidth = 50;
	private int _gridHeight = 50;

	public Cell MouseCell { get { return _mouseCell; } }
	public bool IsMouseOverCell { get { return _mouseCell != null; } }
	public Vector2 WorldpaceMapDimensions { get { return _worldspaceMapDimensions; } }
	public ReadOnlyCollection<Cell> AllCells { get { return _allCells.AsReadOnly(); } }
	public ReadOnlyCollection<Cell> MountainBaseCells { get { return _mountainBaseCells.AsReadOnly(); } }
	/// <summary>
	/// Initialize assigns _grid, so this becomes true only after it runs. Update checks _grid for
	/// the same reason.
	/// </summary>
	public bool IsInitialized { get { return _grid != null; } }
	
	public override void OnDestroy ()
	{
		base.OnDestroy();
	}

	public void AddCellObject(CellObject cellObject)
	{
		Cell cell = GetCellAtPosition(cellObject.transform.position);
		if(cell == null)
		{
			// Objects placed off the grid are attached to the first cell. Before Initialize,
			// _allCells is empty and this index throws.
			cell = _allCells[0];
		}
		cell.AddCellObject(cellObject);
	}
	
	public void Initialize()
	{
		_gridWidth = Scenario.Instance.GridWidth;
		_gridHeight = Scenario.Instance.GridHeight;

		_grid = new HexGrid<Cell>(_gridWidth, _gridHeight, Scenario.Instance.GridOffset);
		_neighbourGrid = new HexGrid<Cell[]>(_gridWidth, _gridHeight, Scenario.Instance.GridOffset);

		// The same factors are repeated in GetNormalizedBufferedPosition, so changing one means
		// changing both.
		_worldspaceMapDimensions = new Vector2(_gridWidth * 12.990379f, _gridHeight * 11.25f);
		
		for(int i = 0; i < _cellsByType.Length; i++)
		{
			_cellsByType[i] = new List<Cell>();
		}

		// The builder is optional. Without it, or without a matching builder cell, a cell keeps
		// whatever terrain Cell starts with.
		LevelBuilder builder = FindObjectOfType<LevelBuilder>();
		List<ProceduralLevelBuilder.ProceduralCell> builderCells = new List<ProceduralLevelBuilder.ProceduralCell>();
		if(builder != null)
		{
			builder.GetCells(builderCells);
		}
		
		for(int x = 0; x < _gridWidth; x++)
		{
			for(int y = 0; y < _gridHeight; y++)
			{
				if(x < _gridWidth + (y & 1) && y < _gridHeight)
				{
					HexCoordinate coordinate = _grid.GetCoordinate(x, y);
					
					Cell cell = new Cell(coordinate, x, y);
					
					if(builder != null)
					{
						// A linear search per cell, so building the grid costs cells × builder
						// cells comparisons.
						var builderCell = builderCells.Find((ProceduralLevelBuilder.ProceduralCell c) => { return c.coordinate == coordinate; });
						if(builderCell != null)
						{
							if( builderCell.type == ProceduralCellType.Cliffs ||
								builderCell.type == ProceduralCellType.Mountains ||
								builderCell.type == ProceduralCellType.Cave)
							{
								cell.SetTerrainType(TerrainType.Mountains);
							}
							else
							{
								cell.SetTerrainType(TerrainType.Plains);
							}
						}
					}
					
					_grid.SetCell(coordinate, cell);
					// Indexed only after terrain is set, so the cell lands in the list for its
					// final type.
					_cellsByType[(int)cell.TerrainType].Add(cell);
					_allCells.Add(cell);
				}
			}
		}
		
		// The list is reused for every cell. ToArray gives each cell its own copy, so later
		// refills do not change stored neighbours.
		List<Cell> neighborList = new List<Cell>(6);
		for(int i = 0; i < _allCells.Count; i++)
		{
			_grid.GetNeighbours(_allCells[i].Coordinate, neighborList);

			if(_allCells[i].TerrainType == TerrainType.Mountains)
			{
				// A mountain is a base when at least one neighbour is not a mountain.
				_allCells[i].SetIsMountainBase(neighborList.FindIndex((Cell n) => { return n.TerrainType != TerrainType.Mountains; }) >= 0);
			}

			_neighbourGrid.SetCell(_allCells[i].Coordinate, neighborList.ToArray());
		}

		// Replaces the preallocated list with a fresh one holding the base cells.
		_mountainBaseCells = _allCells.FindAll((Cell c) => { return c.IsMountainBase; });
	}

	/// <summary>
	/// All these queries clear the caller's list first, so a list can be reused across calls
	/// without stale entries.
	/// </summary>
	public void GetCellsNearRoads(List<Cell> cellsNearRoads)
	{
		cellsNearRoads.Clear();
		cellsNearRoads.AddRange(_cellsNearRoads);
	}

	public void GetCellsNearRoads(List<Cell> cellsNearRoads, int distance)
	{
		cellsNearRoads.Clear();
		foreach(Cell cell in _cellsNearRoads)
		{
			if(cell.DistanceFromRoad == distance)
			{
				cellsNearRoads.Add(cell);
			}
		}
	}

	/// <summary>
	/// The highway flag must match exactly, so passing false returns only cells not near a highway.
	/// </summary>
	public void GetCellsNearRoadsMax(List<Cell> cellsNearRoads, int distance, bool isNearHighway)
	{
		cellsNearRoads.Clear();
		foreach(Cell cell in _cellsNearRoads)
		{
			if(cell.DistanceFromRoad <= distance && isNearHighway == cell.IsNearHighway)
			{
				cellsNearRoads.Add(cell);
			}
		}
	}

	public void GetCellsNearRoadsMax(List<Cell> cellsNearRoads, int distance)
	{
		cellsNearRoads.Clear();
		foreach(Cell cell in _cellsNearRoads)
		{
			if(cell.DistanceFromRoad <= distance)
			{
				cellsNearRoads.Add(cell);
			}
		}
	}
	
	public void GetCellsNearRoads(List<Cell> cellsNearRoads, int distance, bool isNearHighway)
	{
		cellsNearRoads.Clear();
		foreach(Cell cell in _cellsNearRoads)
		{
			if(cell.DistanceFromRoad == distance && isNearHighway == cell.IsNearHighway)
			{
				cellsNearRoads.Add(cell);
			}
		}
	}

	/// <summary>
	/// Non-road structures return early, before any cell is touched.
	/// </summary>
	public void UpdateRoadDistances(Road road)
	{
		List<Cell> cellsAfterRadius = new List<Cell>();

		if(road.Structure.StructureType != StructureType.Road)
		{
			return;
		}

		road.Structure.Cell.SetMinDistanceFromRoad(0, road.IsHighway);
		_cellsNearRoads.Add(road.Structure.Cell);
		
		// Walks rings 1, 2 and 3 around the road cell. A cell joins the set only when
		// SetMinDistanceFromRoad returns true.
		for(int i = 1; i <= 3; i++)
		{
			GetCellsAtDistance(cellsAfterRadius, road.Structure.Cell, i);
			for(int j = 0; j < cellsAfterRadius.Count; j++)
			{
				if(cellsAfterRadius[j].SetMinDistanceFromRoad(i, road.IsHighway))
				{
					_cellsNearRoads.Add(cellsAfterRadius[j]);
				}
			}
		}
	}

	public void GetCellsNearVillages(List<Cell> cellsNearVillages)
	{
		cellsNearVillages.Clear();
		cellsNearVillages.AddRange(_cellsNearVillages);
	}
	
	public void GetCellsNearVillages(List<Cell> cellsNearVillages, int distance)
	{
		cellsNearVillages.Clear();
		foreach(Cell cell in _cellsNearVillages)
		{
			if(cell.DistanceFromVillage == distance)
			{
				cellsNearVillages.Add(cell);
			}
		}
	}
	
	public void GetCellsNearVillagesMax(List<Cell> cellsNearVillages, int distance)
	{
		cellsNearVillages.Clear();
		foreach(Cell cell in _cellsNearVillages)
		{
			if(cell.DistanceFromVillage <= distance)
			{
				cellsNearVillages.Add(cell);
			}
		}
	}

	public void UpdateVillageDistances(Village village)
	{
		List<Cell> cellsAfterRadius = new List<Cell>();

		// The structure's own cell gets distance 0, then rings 1 to 3 are processed as for roads.
		village.Structure.Cell.SetMinDistanceFromVillage(0);
		_cellsNearVillages.Add(village.Structure.Cell);
		
		for(int i = 1; i <= 3; i++)
		{
			GetCellsAtDistance(cellsAfterRadius, village.Structure.Cell, i);
			for(int j = 0; j < cellsAfterRadius.Count; j++)
			{
				if(cellsAfterRadius[j].SetMinDistanceFromVillage(i))
				{
					_cellsNearVillages.Add(cellsAfterRadius[j]);
				}
			}
		}
	}

	/// <summary>
	/// The cell is removed from its old type list before its terrain changes, because the old type
	/// decides which list to search.
	/// </summary>
	public void ChangeCellTerrainType(Cell cell, TerrainType newTerrainType)
	{
		_cellsByType[(int)cell.TerrainType].Remove(cell);
		cell.SetTerrainType(newTerrainType);
		_cellsByType[(int)newTerrainType].Add(cell);
	}

	public Cell GetCellAtPosition(HexCoordinate coordinate)
	{
		return _grid.GetCell(coordinate);
	}
	
	public Cell GetCellAtPosition(Vector3 position)
	{
		return _grid.GetCell(HexCoordinate.FromCartesian(position));
	}

	/// <summary>
	/// The direction is added as a coordinate offset; an off-grid result is whatever _grid.GetCell
	/// returns.
	/// </summary>
	public Cell GetCellInDirection(Cell cell, HexCoordinate direction)
	{
		return _grid.GetCell(cell.Coordinate + direction);
	}

	public bool IsPositionValid(Vector2 position)
	{
		return _grid.IsOnGrid(HexCoordinate.FromCartesian(position));
	}
	
	public bool IsCellEmpty(Vector2 position)
	{
		return _grid.IsCellEmpty(HexCoordinate.FromCartesian(position));
	}

	/// <summary>
	/// Returns the cached array itself, so changing its elements changes the stored neighbours for
	/// every caller. The list overload copies instead.
	/// </summary>
	public Cell[] GetNeighbours(Cell cell)
	{
		return _neighbourGrid.GetCell(cell.Coordinate);
	}
	
	public void GetNeighbours(Cell cell, List<Cell> neighbours)
	{
		neighbours.Clear();
		neighbours.AddRange(_neighbourGrid.GetCell(cell.Coordinate));
	}
	
	public Cell[] GetNeighbours(HexCoordinate coordinate)
	{
		return _neighbourGrid.GetCell(coordinate);
	}

	/// <summary>
	/// A ring is the disc without its centre minus the smaller disc with its centre. For radius 1
	/// that is the cells within 1 minus the centre, which leaves the neighbours. The Contains check
	/// makes this cost grow with the product of both list sizes.
	/// </summary>
	public void GetCellsAtDistance(List<Cell> cells, Cell cell, int radius)
	{
		List<Cell> excludeCells = new List<Cell>();
		_grid.GetCellsInRadius(cells, cell.Coordinate, radius, false);
		_grid.GetCellsInRadius(excludeCells, cell.Coordinate, radius - 1, true);

		cells.RemoveAll((Cell c) => { return excludeCells.Contains(c); });
	}

	public void GetCellsInRadius(List<Cell> cells, Cell cell, int radius, bool includeCenterCell = true)
	{
		_grid.GetCellsInRadius(cells, cell.Coordinate, radius, includeCenterCell);
	}

	public void GetCellsInRadius(List<Cell> results, HexCoordinate center, int radius, bool includeCenter = true)
	{
		_grid.GetCellsInRadius(results, center, radius, includeCenter);
	}
	
	/// <summary>
	/// Each call allocates and returns a new list.
	/// </summary>
	[System.Obsolete("Use the non-allocating method instead")]
	public List<Cell> GetCellsInRadius(Cell cell, int radius, bool includeCenterCell = true)
	{
		return _grid.GetCellsInRadius(cell.Coordinate, radius, includeCenterCell); 
	}
	
	[System.Obsolete("Use the non-allocating method instead")]
	public List<Cell> GetCellsInRadius(HexCoordinate coordinate, int radius, bool includeCenterCell = true)
	{
		return _grid.GetCellsInRadius(coordinate, radius, includeCenterCell); 
	}

	public List<Cell> GetAllCellsOfType(TerrainType TerrainType)
	{
		return _cellsByType[(int)TerrainType];
	}

	/// <summary>
	/// Linear scan over one terrain list. Returns null when no cell has that terrain, and keeps the
	/// first cell found on ties because the comparison is strict.
	/// </summary>
	public Cell GetNearestCellOfType(HexCoordinate coordinate, TerrainType TerrainType)
	{
		Cell nearest = null;
		int nearestDistance = int.MaxValue;
		
		List<Cell> cellsWithTerrain = _cellsByType[(int)TerrainType];
		for(int i = 0; i < cellsWithTerrain.Count; i++)
		{
			int distance = cellsWithTerrain[i].Coordinate.DistanceTo(coordinate);
			if(distance < nearestDistance)
			{
				nearestDistance = distance;
				nearest = cellsWithTerrain[i];
			}
		}
		
		return nearest;
	}

	public int GetCellRow(HexCoordinate coordinate)
	{
		return _grid.GetRow(coordinate);
	}
	
	public int GetCellRow(Cell cell)
	{
		return _grid.GetRow(cell.Coordinate);
	}

	public List<Cell> GetEdgeCells(Cardinal4 edge)
	{
		return _grid.GetEdgeCells(edge);
	}
	
	public int GetCellColumn(HexCoordinate coordinate)
	{
		return _grid.GetColumn(coordinate);
	}
	
	public int GetCellColumn(Cell cell)
	{
		return _grid.GetColumn(cell.Coordinate);
	}

	/// <summary>
	/// Shifting by half the map size and removing GridOffset puts the map's low corner at (0,0) and
	/// the far corner at (1,1). A point at GridOffset maps to (0.5,0.5). GetWorldspacePosition
	/// reverses this mapping.
	/// </summary>
	public Vector2 GetNormalizedPosition(HexCoordinate coordinate)
	{
		Vector2 position = coordinate.GetCartesian().ToVector2XZ() + _worldspaceMapDimensions * 0.5f - Scenario.Instance.GridOffset;
		return new Vector2(position.x / _worldspaceMapDimensions.x, position.y / _worldspaceMapDimensions.y);
	}
	
	/// <summary>
	/// Centres the rectangle on the Scenario transform rather than on GridOffset, and normalises
	/// against the rectangle returned by Expanded with IntelMap.Buffer.
	/// </summary>
	public Vector2 GetNormalizedBufferedPosition(HexCoordinate coordinate)
	{
		Vector2 totalDimensions = new Vector2(Scenario.Instance.GridWidth * 12.990379f, Scenario.Instance.GridHeight * 11.25f);
		Rect campaignMap = new Rect(
										-totalDimensions.x * 0.5f + Scenario.Instance.transform.position.x,
									 	-totalDimensions.y * 0.5f + Scenario.Instance.transform.position.z,
									 	totalDimensions.x,
									 	totalDimensions.y);

		campaignMap = campaignMap.Expanded(IntelMap.Buffer);
		return campaignMap.GetNormalizedPosition(coordinate.GetCartesian().ToVector2XZ());
	}

	public Vector3 GetWorldspacePosition(Vector2 normalizedPosition)
	{
		return new Vector3(normalizedPosition.x * _worldspaceMapDimensions.x, 0.0f, normalizedPosition.y * _worldspaceMapDimensions.y) + Scenario.Instance.GridOffset.ToVector3XZ() - _worldspaceMapDimensions.ToVector3XZ() * 0.5f;
	}
	
	/// <summary>
	/// Until the grid and camera both exist, _mouseCell keeps its last value. Fog is refreshed on
	/// every cell every frame.
	/// </summary>
	private void Update()
	{
		if(_grid != null && GameCamera.HasInstance)
		{
			_mouseCell = GetRaycastCell(GameCamera.Instance.MainCamera.ScreenPointToRay(Mouse.Position));

			for(int i = 0; i < _allCells.Count; i++)
			{
				_allCells[i].RefreshFog();
			}
		}
	}

	public Cell GetRaycastCell(Ray ray)
	{
		Vector3 position;
		if(GetRaycastPoint(out position, ray))
		{
			// Y is flattened so a hit on a mountain mesh resolves to the cell beneath it.
			return GetCellAtPosition(position.WithY(0.0f));
		}
		return null;
	}
	
	/// <summary>
	/// First tries the mountain layer within 1000 units, then the y=0 plane. It returns false with
	/// a zero point when the ray misses the plane, for example when the ray is parallel to it.
	/// </summary>
	public bool GetRaycastPoint(out Vector3 result, Ray ray)
	{
		RaycastHit[] hits = Physics.RaycastAll(ray, 1000.0f, LayerMasks.Mountains);
		if(hits.Length > 0)
		{
			result = hits[0].point;
			return true;
		}
		else
		{
			Plane zeroPlane = new Plane(Vector3.up, Vector3.zero);
			float distanceToPlane = 0.0f;
			if(zeroPlane.Raycast(ray, out distanceToPlane))
			{
				result = ray.GetPoint(distanceToPlane);
				return true;
			}
		}

		result = Vector3.zero;
		return false;
	}
}
