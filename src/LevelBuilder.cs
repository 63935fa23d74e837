using System.Collections.Generic;
using TerrainDesigner;
using UnityEngine;
using ProceduralCell = ProceduralLevelBuilder.ProceduralCell;

/// <summary>
/// Base of the level builders: holds the typed cell grid, renders it into the base map that the terrain and vegetation
/// builders read (red: elevation, green: vegetation, blue: water), and spawns the objects of the cells.
/// </summary>
public abstract class LevelBuilder : MonoBehaviour, ILevelBuilder
{
    [Header("Level Builder")]
    [SerializeField]
    protected List<ProceduralCell> _allCells;

    [SerializeField]
    protected List<ProceduralCell> _activeCells;

    [SerializeField, Delayed]
    private int _baseMapResolution = 512;

    [SerializeField, Tooltip("Height of the terrain; 0 keeps the terrain builder's own height.")]
    private float _maxElevation;

    [SerializeField, MinValue(1), Tooltip("How many cells away from water vegetation grows.")]
    private int _vegetationRange = 4;

    [SerializeField, EnumIndexed(typeof(ProceduralCellType)), Tooltip("The object spawned on each cell of a type.")]
    private List<GameObject> _cellPrefabs = new List<GameObject>();

    protected Vector2 _worldspaceMapDimensions;
    protected Vector2 _worldspaceMapExtents;
    protected RenderTexture _baseMap;

    public abstract int Width { get; }
    public abstract int Height { get; }
    public abstract bool IsReady { get; }

    public abstract Material GetMaterial();
    public abstract void Initialize();
    public abstract void GetCells(List<ProceduralCell> cells);

    public virtual void SpawnObjects()
    {
        List<ProceduralCell> cells = new List<ProceduralCell>();
        GetCells(cells);

        for (int i = 0; i < cells.Count; i++)
        {
            int type = (int)cells[i].type;
            if (type >= _cellPrefabs.Count || _cellPrefabs[type] == null)
            {
                continue;
            }

            bool isVillage = cells[i].type == ProceduralCellType.Village;
            Quaternion rotation = isVillage ? Quaternion.Euler(0f, Random.Range(0, 6) * 60f, 0f) : Quaternion.identity;
            GameObject spawned = Instantiate(_cellPrefabs[type], cells[i].position, rotation, transform);

            if (isVillage)
            {
                IOnVillageRandomized[] listeners = spawned.GetComponentsInChildren<IOnVillageRandomized>();
                for (int j = 0; j < listeners.Length; j++)
                {
                    listeners[j].OnVillageRandomized();
                }
            }
        }
    }

    protected void UpdateTerrainBaseMap()
    {
        TerrainBuilder terrainBuilder = FindObjectOfType<TerrainBuilder>();
        Vector2 size = terrainBuilder != null ? new Vector2(terrainBuilder.Size.x, terrainBuilder.Size.z) : _worldspaceMapDimensions;

        Dictionary<HexCoordinate, ProceduralCell> cells = new Dictionary<HexCoordinate, ProceduralCell>(_allCells.Count);
        for (int i = 0; i < _allCells.Count; i++)
        {
            cells[_allCells[i].coordinate] = _allCells[i];
        }
        UpdateVegetation(cells);

        int resolution = _baseMapResolution;
        Texture2D map = new Texture2D(resolution, resolution, TextureFormat.RGBAFloat, false);
        Color[] pixels = new Color[resolution * resolution];
        for (int y = 0; y < resolution; y++)
        {
            for (int x = 0; x < resolution; x++)
            {
                Vector3 position = new Vector3(((x + 0.5f) / resolution - 0.5f) * size.x, 0f, ((y + 0.5f) / resolution - 0.5f) * size.y);
                ProceduralCell cell;
                pixels[y * resolution + x] = cells.TryGetValue(HexCoordinate.FromCartesian(position), out cell)
                    ? new Color(cell.IsMountain ? 1f : 0f, cell.green, IsWater(cell.type) ? 1f : 0f, 1f)
                    : new Color(1f, 0f, 0f, 1f);
            }
        }
        map.SetPixels(pixels);
        map.Apply();

        TerrainBuilder.SetupRenderTexture(ref _baseMap, resolution);
        Graphics.Blit(map, _baseMap);
        TerrainBuilderModifier.SmartDestroy(map);

        if (terrainBuilder != null)
        {
            terrainBuilder.SetMaterial(GetMaterial());
            terrainBuilder.UpdateBaseMap(_baseMap, _maxElevation);
        }

        VegetationBuilder vegetationBuilder = FindObjectOfType<VegetationBuilder>();
        if (vegetationBuilder != null)
        {
            vegetationBuilder.UpdateBaseMap(_baseMap, _allCells.AsReadOnly());
        }
    }

    /// <summary>
    /// Sets each cell's vegetation (green) from its distance to water: 1 next to water, falling to 0 at the vegetation range.
    /// </summary>
    private void UpdateVegetation(Dictionary<HexCoordinate, ProceduralCell> cells)
    {
        Dictionary<HexCoordinate, int> distances = new Dictionary<HexCoordinate, int>();
        Queue<HexCoordinate> open = new Queue<HexCoordinate>();
        foreach (ProceduralCell cell in cells.Values)
        {
            cell.green = 0f;
            if (IsWater(cell.type))
            {
                distances.Add(cell.coordinate, 0);
                open.Enqueue(cell.coordinate);
            }
        }

        while (open.Count > 0)
        {
            HexCoordinate coordinate = open.Dequeue();
            int distance = distances[coordinate] + 1;
            if (distance > _vegetationRange)
            {
                continue;
            }

            for (int i = 0; i < 6; i++)
            {
                HexCoordinate neighbour = coordinate.GetCoordinateInDirection((HexCoordinate.Direction)i);
                ProceduralCell cell;
                if (!distances.ContainsKey(neighbour) && cells.TryGetValue(neighbour, out cell))
                {
                    distances.Add(neighbour, distance);
                    cell.green = 1f - (distance - 1f) / _vegetationRange;
                    open.Enqueue(neighbour);
                }
            }
        }
    }

    private static bool IsWater(ProceduralCellType type)
    {
        return type == ProceduralCellType.River || type == ProceduralCellType.Lake;
    }
}
