/*
 * Generates a hexagonal tile map from a seed and exposes its inner cells to the LevelBuilder base
 * class. Every cell starts as mountains. Highways, rivers, an HQ site, villages and the paths
 * linking them are then carved in, and plains, cliffs and caves are shaped around them. The work
 * runs as a coroutine that Update steps once per frame, one stage per step. Each stage reseeds
 * UnityEngine.Random from the map seed plus its own offset, and the caller's random state is put
 * back at the end. Stages communicate only through the shared cell types, the typeLocked flags and
 * the _affectedCells list, so the order of stages matters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Delaunay;
using Delaunay.Geo;

using DebugTimer = RetroDebugUtils.DebugTimer;
using Random = UnityEngine.Random;
using Mathf = UnityEngine.Mathf;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Builds the procedural map in edit mode as well as play mode, so changing a delayed field and
/// marking the level dirty regenerates it in the editor. Cells inside the padding border exist in
/// _allCells for pathing, but only the inner cells go into _activeCells, which is what GetCells
/// hands out.
/// </summary>
[ExecuteInEditMode]
public class ProceduralLevel : LevelBuilder
{
    [Header("Procedural Map")]
    [SerializeField, Delayed] private int _mapSeed = 12345;
    public int MapSeed { get { return _mapSeed; } }

    /// <summary>
    /// Index passed to RangeValidation to pick a curve from each curve array by modulo, so any
    /// non-negative value wraps around the array length.
    /// </summary>
    [SerializeField, Delayed] private int _mountainous = 1;

    [SerializeField] private RangeValidation _rangeValidation;
    public RangeValidation rangeValidation { get { return _rangeValidation; } }

    /// <summary>
    /// Playable size in cells; the allocated grid is larger by the padding on every side, and these
    /// values are what Width and Height report.
    /// </summary>
    [SerializeField, Delayed] private int _gridWidth = 80;
    [SerializeField, Delayed] private int _gridHeight = 50;
    public override int Width { get { return _gridWidth; } }
    public override int Height { get { return _gridHeight; } }

    /// <summary>
    /// Border width in columns; rows use paddingH, which is twice this, on each side. With padding
    /// 5 and an 80x50 map the grid is 90 columns by 70 rows.
    /// </summary>
    [SerializeField, Range(0, 10)] private int _padding = 5;
    private int paddingH { get { return _padding * 2; } }

    [Header("Highway")]
    [SerializeField]
    private bool _buildHighway = true;

    [SerializeField]
    private bool _useHighwayCenterPoint = true;

    [SerializeField]
    private ProceduralLevelBuilder.ProceduralCosts _highwayCosts = new ProceduralLevelBuilder.ProceduralCosts();

    [Header("Head Quarters")]
    [SerializeField]
    private bool _buildHQ = true;

    [SerializeField]
    private int _hqMountainClearance = 5;

    [SerializeField]
    private ProceduralLevelBuilder.ProceduralCosts _hqAccessCosts = new ProceduralLevelBuilder.ProceduralCosts();

    [Header("Water")]
    [SerializeField]
    private int _maxRivers = 1;

    [SerializeField, Delayed]
    private int _maxRiverLength = -1;

    [SerializeField]
    private bool _buildLakes = true;

    [SerializeField]
    private ProceduralLevelBuilder.ProceduralCosts _riverCosts = new ProceduralLevelBuilder.ProceduralCosts();

    [Header("Villages")]
    [SerializeField, Range(0f, 10)]
    private int _maxVillages = 5;

    [SerializeField, Range(0f, 1f), FormerlySerializedAs("_accessableVillagesRatio")]
    private float _accessibleVillagesRatio = 0.75f;

    [SerializeField, Range(0f, 1f), FormerlySerializedAs("_accessableVillagesThicken")]
    private float _accessibleVillagesThicken = 0.75f;

    [SerializeField, Range(0f, 1f)]
    private float _roadConnectedVillagesRatio = 0.25f;

    [SerializeField, Range(0f, 1f)]
    private float _minVillageDistance = 0.25f;

    [SerializeField]
    private ProceduralLevelBuilder.ProceduralCosts _roadCosts = new ProceduralLevelBuilder.ProceduralCosts();

    [SerializeField, Range(0f, 1f)]
    private float _roadPassProbability = 0.25f;

    [Header("Mountains")]
    [SerializeField, Range(0f, 1f)]
    private float _mountainEdgeRoughness = 0.2f;

    [SerializeField, Range(0, 3)]
    private int _mountainEdgeIterations = 1;

    [SerializeField, Range(0, 3)]
    private int _expandCliffs = 3;

    [Header("Plains")]
    [SerializeField, Range(0, 10)]
    private int _expandPlainIterations = 5;

    [SerializeField, Range(0, 10)]
    private int _mountainSmoothingIteraions = 1;

    [SerializeField, Range(0, 6)]
    private int _mountainSmoothingRatio = 3;

    [SerializeField, Range(0, 1f)]
    private float _riverCliffProbability = 0.5f;

    [SerializeField]
    private int _numPlainSpots = 5;

    [SerializeField]
    private IntRange _plainSpotSize;

    [Header("Caves")]
    [SerializeField]
    private ProceduralLevelBuilder.CaveSpawn _caves;

    [Header("Materials")]
    [SerializeField]
    private List<Material> _materials;

    [Header("Meta")]
    [SerializeField]
    private float _noiseScale = 100;

    [SerializeField, Range(0, 1f)]
    private float _minDistanceRatio = 0.5f;

    [Header("Debug")]
    [SerializeField]
    private bool _showVillageConnections;

    [SerializeField]
    private bool _showDebugTimers = false;

    [SerializeField]
    private bool _showVerboseTimers = false;

    /// <summary>
    /// Hex grid holding every cell, padding included; it is rebuilt on each generation run.
    /// </summary>
    private HexGrid<ProceduralLevelBuilder.ProceduralCell> _grid;
    /// <summary>
    /// Cells changed by the carving stages; ExpandPlainsAroundCells grows plains outward from this
    /// list and appends to it while it runs.
    /// </summary>
    private List<ProceduralLevelBuilder.ProceduralCell> _affectedCells = new List<ProceduralLevelBuilder.ProceduralCell>();
    /// <summary>
    /// Pathfinder over all cells, including padding; every path in this class is found with this
    /// instance, so routes may pass through the border.
    /// </summary>
    private ProceduralLevelBuilder.ProceduralLevelPathing _pathing;
    private ProceduralLevelBuilder.ProceduralLevelPathing _pathingActive;

    /// <summary>
    /// Village pairs from the first spanning tree, stored as indices into _connectedCells, which
    /// holds the confirmed villages and chosen highway cells in the same order.
    /// </summary>
    private List<VillagePair> _connectedPairs = new List<VillagePair>();
    private List<ProceduralLevelBuilder.ProceduralCell> _connectedCells = new List<ProceduralLevelBuilder.ProceduralCell>();

    [System.Serializable]
    public struct VillagePair
    {
        public int village1;
        public int village2;

        public VillagePair(int village1, int village2)
        {
            this.village1 = Mathf.Min(village1, village2);
            this.village2 = Mathf.Max(village1, village2);
        }

        public override int GetHashCode()
        {
            return village1 | (village2 << 16);
        }
    }

    [System.Serializable]
    public class RangeValidation
    {
        [SerializeField]
        private bool _enabled = false;

        [Header("Randomized Ranges")]

        [SerializeField]
        private float _highwayChance;

        [SerializeField]
        private IntRange _villageCount;

        [SerializeField]
        private AnimationCurve _riverCount;

        [Header("Terrain Ranges")]

        [SerializeField]
        private FloatRange _mountainEdgeRoughness;

        [SerializeField]
        private IntRange _expandPlains;

        [SerializeField]
        private IntRange _plainsSpots;

        [SerializeField]
        private IntRange _mountainSmoothingIterations;

        [SerializeField]
        private AnimationCurve[] _villageAccessibilityCurves;

        [SerializeField]
        private AnimationCurve[] _villageRoadCurves;

        [SerializeField]
        private AnimationCurve[] _passProbablity;

        [SerializeField]
        private IntRange _maxHighwayConnections;

        [SerializeField]
        private AnimationCurve[] _mountainCurves;

        public bool enabled { get { return _enabled; } }

        public void SetProceduralLevel(ProceduralLevel level, int mountains, int seed)
        {
            if (!_enabled)
                return;

            // Saves the global random state so the draws made here leave callers' random sequences
            // where they were.
            Random.State randomState = Random.state;
            level._mapSeed = seed;

            Random.InitState(seed);
            level._buildHighway = RandomUtils.Chance(_highwayChance);
            level._maxRivers = Mathf.RoundToInt(_riverCount.Evaluate(Random.value));
            level._maxVillages = _villageCount.ChooseRandomInclusive();

            // Each terrain field samples the curve at a fresh random value and maps the result
            // through its range, so the mountain level shapes the distribution rather than fixing
            // the value.
            AnimationCurve mountainousCurve = _mountainCurves[mountains % _mountainCurves.Length];
            level._expandPlainIterations = Mathf.RoundToInt(_expandPlains.GetValue(mountainousCurve.Evaluate(Random.value)));
            level._mountainEdgeRoughness = _mountainEdgeRoughness.GetValue(mountainousCurve.Evaluate(Random.value));
            level._mountainSmoothingIteraions = Mathf.RoundToInt(_mountainSmoothingIterations.GetValue(mountainousCurve.Evaluate(Random.value)));
            level._numPlainSpots = Mathf.RoundToInt(_plainsSpots.GetValue(mountainousCurve.Evaluate(Random.value)));

            mountainousCurve = _villageAccessibilityCurves[mountains % _villageAccessibilityCurves.Length];
            level._accessibleVillagesRatio = mountainousCurve.Evaluate(Random.value);

            mountainousCurve = _villageRoadCurves[mountains % _villageRoadCurves.Length];
            level._roadConnectedVillagesRatio = mountainousCurve.Evaluate(Random.value);
            level._maxHighwayConnections = Mathf.RoundToInt(_maxHighwayConnections.GetValue(mountainousCurve.Evaluate(Random.value)));

            // Pass probabilities are only overridden when curves exist; otherwise the inspector
            // values stay.
            if (_passProbablity.Length > 0)
            {
                mountainousCurve = _passProbablity[mountains % _passProbablity.Length];

                level._roadPassProbability = mountainousCurve.Evaluate(Random.value);
                level._riverCliffProbability = mountainousCurve.Evaluate(Random.value);
            }

            Random.state = randomState;
        }
    }

    [SerializeField, Delayed]
    private int _maxHighwayConnections;

    private HashSet<ProceduralLevelBuilder.ProceduralCell> settleVillageHash = new HashSet<ProceduralLevelBuilder.ProceduralCell>();

    /// <summary>
    /// Cell types a village must not touch directly; SettleVillageCell moves a village one step
    /// away from them when it can.
    /// </summary>
    private static List<ProceduralCellType> DisallowedVillageAdjacencies = new List<ProceduralCellType>()
    {
        ProceduralCellType.Highway,
        ProceduralCellType.HighwayBridge,
    };

    /// <summary>
    /// Set by MarkDirty and read in Update to start a fresh generation run; Awake clears it so
    /// nothing starts until asked.
    /// </summary>
    private bool _dirty = true;
    private bool _isReady = false;

    public HexGrid<ProceduralLevelBuilder.ProceduralCell> Grid { get { return _grid; } }

    public override bool IsReady { get { return _isReady; } }

    /// <summary>
    /// Generation coroutine driven by Update; null means no run is in progress, and DoInitialize
    /// waits for it to become null.
    /// </summary>
    private System.Collections.IEnumerator _generateMap = null;

    private void Awake()
    {
        _isReady = false;
        _dirty = false;
    }

    private void Update()
    {
        if (_dirty)
        {
            GenerateCells();
        }

        if (_generateMap != null)
        {
            if (!_generateMap.MoveNext())
            {
                _generateMap = null;
            }
        }
    }

    private void GenerateCells()
    {
        _generateMap = GenerateLevelRoutine();
    }

    public void SetSeed(int seed, int mountains)
    {
        _mapSeed = seed;
        _mountainous = mountains;
    }

    private System.Collections.IEnumerator GenerateLevelRoutine()
    {
        DebugTimer.Start("GenerateMap", false);

        // Applied before any cell work, so preset values override the inspector fields for this
        // run.
        _rangeValidation.SetProceduralLevel(this, _mountainous, _mapSeed);

        if (_pathing == null)
        {
            _pathing = new ProceduralLevelBuilder.ProceduralLevelPathing();
        }

        if (_pathingActive == null)
        {
            _pathingActive = new ProceduralLevelBuilder.ProceduralLevelPathing();
        }

        // Cleared at the first step, so a MarkDirty made during the run starts another run on the
        // next Update.
        _dirty = false;
        // Stash the current random state
        Random.State rndState = UnityEngine.Random.state;
        // Allocated size: playable width plus padding on both sides, and playable height plus
        // paddingH on both sides.
        int mapCellWidth = _gridWidth + _padding * 2;
        int mapCellHeight = _gridHeight + paddingH * 2;
        // World-space size of the playable area, using 12.990379 units per column and 11.25 per
        // row; the extents are half of that, centred on the origin.
        _worldspaceMapDimensions = new Vector2(_gridWidth * 12.990379f, _gridHeight * 11.25f);
        _worldspaceMapExtents = _worldspaceMapDimensions * 0.5f;
        _affectedCells.Clear();

        // Setup the grid with procedural cell noise
        UnityEngine.Random.InitState(_mapSeed);
        // One random offset in [0, 5000] drawn from the seed and handed to every cell, so the same
        // seed gives the same noise field.
        float fSeed = UnityEngine.Random.value * 5000;

        _grid = null;

        if (_grid == null || _grid.Width != mapCellWidth || _grid.Height != mapCellHeight)
        {
            _grid = new HexGrid<ProceduralLevelBuilder.ProceduralCell>(mapCellWidth, mapCellHeight);

            if (_allCells == null)
            {
                _allCells = new List<ProceduralLevelBuilder.ProceduralCell>(_grid.GetCount());
            }
            else
            {
                _allCells.Clear();
            }

            if (_activeCells == null)
            {
                _activeCells = new List<ProceduralLevelBuilder.ProceduralCell>(_gridWidth * _gridHeight);
            }
            else
            {
                _activeCells.Clear();
            }

            // Fills every grid position column by column, creating a cell and marking border cells
            // so that pathing treats them as more costly.
            for (int i = 0; i < mapCellWidth; i++)
            {
                for (int j = 0; j < mapCellHeight; j++)
                {
                    if (i < mapCellWidth + (j & 1) && j < mapCellHeight)
                    {
                        HexCoordinate coordinate = _grid.GetCoordinate(i, j);
                        ProceduralLevelBuilder.ProceduralCell cell =
                            new ProceduralLevelBuilder.ProceduralCell(coordinate, fSeed, _noiseScale);

                        // Border test: the first and last _padding columns and the first and last
                        // paddingH rows count as padding. With padding 5 and a 90-column grid,
                        // columns 0 to 4 and 85 to 89 are border.
                        if (i < _padding || i > mapCellWidth - (1 + _padding) ||
                            j < paddingH || j > mapCellHeight - (1 + paddingH))
                        {
                            cell.edgeCost++;
                        }
                        else
                        {
                            _activeCells.Add(cell);
                        }

                        _grid.SetCell(coordinate, cell);
                        _allCells.Add(cell);
                    }
                }
            }

            // Now we can prime the cells with neighbours without a bunch of 'out of range of array' errors
            for (int i = 0; i < _allCells.Count; i++)
            {
                // Neighbours are linked only after every cell exists, so each lookup finds a
                // filled grid slot.
                _allCells[i].SetNeighbours(_grid.GetNeighbours(_allCells[i].coordinate));
            }
        }
        else
        {
            for (int i = 0; i < _allCells.Count; i++)
            {
                _allCells[i].Update(fSeed, _noiseScale);
            }
        }

        // Start by making everything mountain
        for (int i = 0; i < _allCells.Count; i++)
        {
            // Unlocks every cell and resets it to mountains, so the carving stages always start
            // from a uniform map.
            _allCells[i].typeLocked = false;
            _allCells[i].type = ProceduralCellType.Mountains;
        }

        // Both pathfinders are rebound to the new cell lists, because the grid was rebuilt above.
        _pathing.SetCellGrid(_allCells);
        _pathingActive.SetCellGrid(_activeCells);

        // In world units: on an 80x50 map with ratio 0.5, min(80,50) * 12.990379 * 0.5 gives about
        // 324.8.
        float minDistance = Mathf.Min(_gridWidth, _gridHeight) * 12.990379f * _minDistanceRatio;
        // In hex steps rather than world units, because CreateVillages compares it with
        // DistanceTo.
        float minVillageDistance = Mathf.Min(_gridWidth, _gridHeight) * _minVillageDistance;

        // Wait a frame before continuing onto highway
        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("Highway", _showVerboseTimers);
        }

        CreateHighway(minDistance);

        if (_showDebugTimers)
        {
            DebugTimer.Stop("Highway");
        }

        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("Rivers", _showVerboseTimers);
        }

        CreateRivers(minDistance);

        if (_showDebugTimers)
        {
            DebugTimer.Stop("Rivers");
        }

        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("HQ", _showVerboseTimers);
        }

        // The HQ path needs the HQ cell and the highway or river cells, so it runs straight after
        // both exist.
        CreateHQ();
        CalculatePathBetweenHQAndHighway();

        if (_showDebugTimers)
        {
            DebugTimer.Stop("HQ");
        }

        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("Villages", _showVerboseTimers);
        }

        CreateVillages(minVillageDistance);

        if (_showDebugTimers)
        {
            DebugTimer.Stop("Villages");
        }

        yield return null;

        // Random plain spots are cut after villages, so the village placement scan still sees
        // mostly mountains.
        CreatePlainSpots();

        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("ExpandPlains", _showVerboseTimers);
        }

        ExpandPlainsAroundCells();

        if (_showDebugTimers)
        {
            DebugTimer.Stop("ExpandPlains");
        }

        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("SmoothEdges", _showVerboseTimers);
        }

        // Smooths with the inspector settings, roughens the borders, then smooths once more with a
        // neighbour threshold of 3, so single cells left by roughening are merged.
        SmoothMountainEdges(_mountainSmoothingIteraions, _mountainSmoothingRatio);
        RoughenMountainEdges();
        SmoothMountainEdges(1, 3);

        if (_showDebugTimers)
        {
            DebugTimer.Stop("SmoothEdges");
        }

        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("ExpandCliffs", _showVerboseTimers);
        }

        ExpandCliffs();

        if (_showDebugTimers)
        {
            DebugTimer.Stop("ExpandCliffs");
        }

        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("Clearance", _showVerboseTimers);
        }

        // Runs after cliffs grow, so the area around the HQ ends as plains even where cliffs or
        // mountains spread into it.
        AddHQClearance();

        if (_showDebugTimers)
        {
            DebugTimer.Stop("Clearance");
        }

        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("Caves", _showVerboseTimers);
        }

        // Caves draw from mountain and cliff cells, so they must be placed before cliffs are
        // turned back into mountains below.
        AddCaves();

        if (_showDebugTimers)
        {
            DebugTimer.Stop("Caves");
        }

        yield return null;

        if (_showDebugTimers)
        {
            DebugTimer.Start("ClearSpots", _showVerboseTimers);
        }

        // Every remaining cliff becomes an unlocked mountain again; the final smoothing pass then
        // blends these former cliffs with their surroundings.
        for (int i = 0; i < _allCells.Count; i++)
        {
            if (_allCells[i].type == ProceduralCellType.Cliffs)
            {
                _allCells[i].typeLocked = false;
                _allCells[i].type = ProceduralCellType.Mountains;
            }
        }

        SmoothMountainEdges(1, 3, false);

        // Restore the original random state
        UnityEngine.Random.state = rndState;

        if (_showDebugTimers)
        {
            DebugTimer.Stop("ClearSpots");
        }

        if (_showDebugTimers)
        {
            DebugTimer.Stop("GenerateMap");
        }

        if (_showDebugTimers)
        {
            Debug.Log("Map generation complete");
        }

        if (_showDebugTimers)
        {
            DebugTimer.Start("Build Terrain", false);
        }

        // Builds the terrain base map from the finished cell types; this must come after every
        // type change.
        UpdateTerrainBaseMap();

        if (_showDebugTimers)
        {
            DebugTimer.Stop("Build Terrain");
        }

        _generateMap = null;
    }

    private void CalculatePathBetweenHQAndHighway()
    {
        UnityEngine.Random.InitState(_mapSeed + 451);

        List<ProceduralLevelBuilder.ProceduralCell> highwayCells = _activeCells.FindAll((c) => c.type == ProceduralCellType.Highway);

        if (highwayCells.Count == 0)
            highwayCells = _activeCells.FindAll((c) => c.type == ProceduralCellType.River);

        if (highwayCells.Count == 0)
            highwayCells = _activeCells.FindAll((c) => c.type == ProceduralCellType.Village);

        if (highwayCells.Count == 0)
            return;

        ProceduralLevelBuilder.ProceduralCell hqCell = _allCells.Find((c) => c.type == ProceduralCellType.HQ);

        if (hqCell == null)
            return;

        // The random pick only seeds the search; the loop replaces it with the target at the
        // smallest hex distance, keeping the first one on ties.
        ProceduralLevelBuilder.ProceduralCell highwayCell = highwayCells.Choose();
        int axialDistance = 100000;

        for (int i = 0; i < highwayCells.Count; i++)
        {
            int axialDist = highwayCells[i].coordinate.DistanceTo(hqCell.coordinate);

            if (axialDist < axialDistance)
            {
                highwayCell = highwayCells[i];
                axialDistance = axialDist;
            }
        }

        List<ProceduralLevelBuilder.ProceduralLevelPathing.Node> path = new List<ProceduralLevelBuilder.ProceduralLevelPathing.Node>();
        // Paths over all cells with the HQ access costs; the Node list is then reduced to its
        // cells in path order.
        _pathing.GetPath(hqCell, highwayCell, _hqAccessCosts, path);
        List<ProceduralLevelBuilder.ProceduralCell> cells = path.ConvertAll<ProceduralLevelBuilder.ProceduralCell>((node) => node.cell);
        // One roll for the whole path. In 20% of maps the mountain sides of the road become
        // unlocked cliffs, but only where worldCost is below 0.15; otherwise every mountain
        // neighbour becomes locked plains.
        bool roadsThroughCliffs = RandomUtils.Chance(0.2f);

        if (cells.Count > 0)
        {
            // Mountains become Road and rivers become RoadBridge; every path cell, including
            // highway cells it crosses, is locked.
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].type == ProceduralCellType.Mountains)
                {
                    cells[i].type = ProceduralCellType.Road;
                    _affectedCells.Add(cells[i]);
                }
                else if (cells[i].type == ProceduralCellType.River)
                {
                    cells[i].type = ProceduralCellType.RoadBridge;
                    _affectedCells.Add(cells[i]);
                }

                cells[i].typeLocked = true;
            }

            for (int i = 0; i < cells.Count; i++)
            {
                IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = cells[i].Neighbours;

                for (int j = 0; j< neighbours.Count; j++)
                {
                    if (neighbours[j].type == ProceduralCellType.Mountains)
                    {
                        if (!roadsThroughCliffs || neighbours[j].worldCost < 0.15f)
                        {
                            neighbours[j].type = roadsThroughCliffs ? ProceduralCellType.Cliffs : ProceduralCellType.Plains;
                            neighbours[j].typeLocked = !roadsThroughCliffs;
                        }
                    }
                }
            }
        }
    }

    private ProceduralLevelBuilder.ProceduralCell ClosestActiveCell(ProceduralLevelBuilder.ProceduralCell cell)
    {
        float minDistance = float.PositiveInfinity;
        float distance;
        ProceduralLevelBuilder.ProceduralCell closestCell = null;

        for (int i = 0; i < _activeCells.Count; i++)
        {
            distance = Vector3.Distance(cell.coordinate.GetCartesian(), _activeCells[i].coordinate.GetCartesian());

            if (distance < minDistance)
            {
                minDistance = distance;
                closestCell = _activeCells[i];
            }
        }

        return closestCell;
    }

    private bool MinAxialDistance(HexCoordinate coord1, HexCoordinate coord2, float distance)
    {
        Vector3 difference = coord1.GetCartesian() - coord2.GetCartesian();

        return (Mathf.Abs(difference.x) < distance || Mathf.Abs(difference.z) < distance);
    }

    private void CreateHighway(float minDistance)
    {
        if (!_buildHighway)
            return;

        UnityEngine.Random.InitState(_mapSeed + 496);

        List<ProceduralLevelBuilder.ProceduralCell> path = new List<ProceduralLevelBuilder.ProceduralCell>();
        ProceduralCellType cellType = ProceduralCellType.Highway;

        CreateEdgeToEdgePath(minDistance, path, _highwayCosts, _useHighwayCenterPoint);

        for (int i = 0; i < path.Count; i++)
        {
            path[i].type = cellType;
        }
    }

    private void CreateEdgeToEdgePath(float minDistance, List<ProceduralLevelBuilder.ProceduralCell> resultCells, ProceduralLevelBuilder.ProceduralCosts costs, bool includeWaypoint)
    {
        int tries = 100;
        Cardinal4 cardinalSrc = RandomUtils.ChooseEnumValue<Cardinal4>();
        Cardinal4 cardinalDst = RandomUtils.ChooseEnumValue<Cardinal4>();

        // Redraws until the sides differ, so a path never starts and ends on the same side.
        while (cardinalDst == cardinalSrc)
        {
            cardinalDst = RandomUtils.ChooseEnumValue<Cardinal4>();
        }

        ProceduralLevelBuilder.ProceduralCell src = null;
        ProceduralLevelBuilder.ProceduralCell dst = null;

        do
        {
            src = RandomUtils.Choose(_grid.GetEdgeCells(cardinalSrc));
            dst = RandomUtils.Choose(_grid.GetEdgeCells(cardinalDst));

            if (!MinAxialDistance(dst.coordinate, src.coordinate, minDistance))
                break;

        } while (--tries > 0);

        ProceduralLevelBuilder.ProceduralCell closestToSrc = ClosestActiveCell(src);
        ProceduralLevelBuilder.ProceduralCell closestToDst = ClosestActiveCell(dst);

        List<ProceduralLevelBuilder.ProceduralLevelPathing.Node> nodalPath = new List<ProceduralLevelBuilder.ProceduralLevelPathing.Node>();

        if (includeWaypoint)
        {
            Vector3 srcCart = closestToSrc.coordinate.GetCartesian();
            Vector3 dstCart = closestToDst.coordinate.GetCartesian();
            Rect mapBounds = Rect.MinMaxRect(Mathf.Min(srcCart.x, dstCart.x), Mathf.Min(srcCart.y, dstCart.y), Mathf.Max(srcCart.x, dstCart.x), Mathf.Max(srcCart.y, dstCart.y));

            // The waypoint is a random point in the rectangle spanned by the two snapped ends.
            // Raising Random.value to the 8th power pulls the horizontal fraction hard toward the
            // minimum edge: 0.5 gives about 0.004 and 0.9 gives about 0.43.
            ProceduralLevelBuilder.ProceduralCell centerCell = _grid.GetCell(HexCoordinate.FromCartesian(Rect.NormalizedToPoint(mapBounds, new Vector2(RetroMath.Power(Random.value, 8), Random.value)).ToVector3XZ()));

            _pathing.AppendPath(closestToSrc, centerCell, costs, nodalPath);
            _pathing.AppendPath(centerCell, closestToDst, costs, nodalPath);
        }
        else
        {
            _pathing.AppendPath(closestToSrc, closestToDst, costs, nodalPath);
        }

        // The end segments are appended after the inner route, so the list is not in walking order
        // from edge to edge.
        _pathing.AppendPath(src, closestToSrc, costs, nodalPath);
        _pathing.AppendPath(dst, closestToDst, costs, nodalPath);

        HashSet<ProceduralLevelBuilder.ProceduralCell> set = new HashSet<ProceduralLevelBuilder.ProceduralCell>();

        for (int i = 0; i < nodalPath.Count; i++)
        {
            set.Add(nodalPath[i].cell);
        }

        resultCells.AddRange(set);
    }

    private void CreateRivers(float minDistance)
    {
        if (_maxRivers <= 0)
            return;

        List<ProceduralLevelBuilder.ProceduralCell> path = new List<ProceduralLevelBuilder.ProceduralCell>();

        for (int i = 0; i < _maxRivers; i++)
        {
            Random.InitState(_mapSeed + (345 * (i + 1)));

            path.Clear();

            CreateEdgeToEdgePath(minDistance, path, _riverCosts, false);

            for (int j = 0; j < path.Count; j++)
            {
                // With a positive cap N, processing stops once index N has been handled.
                if (_maxRiverLength > 0 && j > _maxRiverLength)
                    break;

                // Where a river crosses the highway the cell becomes a bridge, so the highway
                // stays continuous.
                if (path[j].type == ProceduralCellType.Highway)
                {
                    path[j].type = ProceduralCellType.HighwayBridge;
                }
                else
                {

                    // Meeting an existing river or lake ends this river, so a later river joins an
                    // earlier one instead of crossing it.
                    if (path[j].type == ProceduralCellType.River || path[j].type == ProceduralCellType.Lake)
                        break;

                    path[j].type = ProceduralCellType.River;

                    IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = path[j].Neighbours;

                    for (int k = 0; k < neighbours.Count; k++)
                    {
                        // Low-cost mountain banks become cliffs; with the default threshold 0.5, a
                        // neighbour with worldCost 0.3 turns to cliff and one with 0.7 stays
                        // mountain.
                        if (neighbours[k].type == ProceduralCellType.Mountains &&
                            neighbours[k].worldCost <= _riverCliffProbability)
                        {
                            neighbours[k].type = ProceduralCellType.Cliffs;
                        }
                    }
                }

                // Every processed cell, bridges included, seeds later plain expansion.
                _affectedCells.Add(path[j]);
            }
        }
    }

    private void CreateHQ()
    {
        if (!_buildHQ)
            return;

        UnityEngine.Random.InitState(_mapSeed + 569);

        HexCoordinate highlandCoord;
        ProceduralLevelBuilder.ProceduralCell highlandCell = null;

        List<ProceduralLevelBuilder.ProceduralCell> validCells = _activeCells.FindAll((c) => c.type == ProceduralCellType.Highway);

        if (validCells.Count > 0)
        {
            // Region is the left 66% of the playable width, inset on the left and top and bottom.
            // On an 80x50 map x runs from about -467.6 to 166.3 and y from -221.25 to 221.25.
            Rect mapRect = new Rect(-_worldspaceMapExtents, _worldspaceMapDimensions);
            mapRect.xMax = Mathf.Lerp(mapRect.xMin, mapRect.xMax, 0.66f);
            mapRect.xMin += 51.961517f;
            mapRect.yMin += 60f;
            mapRect.yMax -= 60f;

            List<ProceduralLevelBuilder.ProceduralCell> regionCells = validCells.FindAll((h) => mapRect.Contains(h.coordinate.GetCartesian().ToVector2XZ()));

            // Fewer than 3 highway cells in the inset region: the insets are dropped and only the
            // 66% limit remains. If that also holds none, all highway cells stay candidates.
            if (regionCells.Count < 3)
            {
                mapRect = new Rect(-_worldspaceMapExtents, _worldspaceMapDimensions);
                mapRect.xMax = Mathf.Lerp(mapRect.xMin, mapRect.xMax, 0.66f);

                regionCells = validCells.FindAll((h) => mapRect.Contains(h.coordinate.GetCartesian().ToVector2XZ()));
            }

            if (regionCells.Count != 0)
                validCells = regionCells;

            validCells.Shuffle();

            List<ProceduralLevelBuilder.ProceduralCell> area = new List<ProceduralLevelBuilder.ProceduralCell>();
            List<ProceduralLevelBuilder.ProceduralCell> exclude = new List<ProceduralLevelBuilder.ProceduralCell>();

            // Takes candidates from the end of the shuffled list. Around each one it searches a
            // radius of 5, dropping non-mountain cells within 3, so the HQ sits near the highway
            // but not beside it.
            while (highlandCell == null && validCells.Count > 0)
            {
                ProceduralLevelBuilder.ProceduralCell h = validCells[validCells.Count - 1];
                validCells.RemoveAt(validCells.Count - 1);

                _grid.GetCellsInRadius(area, h.coordinate, 5);
                _grid.GetCellsInRadius(exclude, h.coordinate, 3);
                area.RemoveAll((c) => exclude.Contains(c) && c.type != ProceduralCellType.Mountains);

                if (area.Count == 0)
                    continue;

                area.Shuffle();

                for (int i = 0; i < area.Count; i++)
                {
                    ProceduralLevelBuilder.ProceduralCell c = area[i];
                    IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = c.Neighbours;

                    // Padding cells are skipped, so the HQ always lands in the playable area.
                    if (!_activeCells.Contains(c))
                        continue;

                    highlandCell = c;

                    for (int j = 0; j < neighbours.Count; j++)
                    {
                        if (neighbours[j].type != ProceduralCellType.Mountains)
                        {
                            highlandCell = null;
                            break;
                        }
                    }

                    if (highlandCell != null)
                    {
                        break;
                    }
                }
            }
        }

        // Fallback sampling, up to 1000 tries, over a band left of centre. On an 80x50 map x runs
        // from about -415.7 to -52.0 and y from -161.25 to 161.25; the 8th-power bias favours the
        // left end.
        if (highlandCell == null)
        {
            int tries = 1000;
            Rect xRange = new Rect(-_worldspaceMapExtents, _worldspaceMapDimensions);
            xRange.xMin += 103.923035f;
            xRange.xMax -= 12.990379f * (Width * 0.5f + 4);
            xRange.yMin += 120f;
            xRange.yMax -= 120f;

            do
            {
                highlandCoord = HexCoordinate.FromCartesian(Rect.NormalizedToPoint(xRange, new Vector2(RetroMath.Power(Random.value, 8), Random.value)).ToVector3XZ());
                highlandCell = _grid.GetCell(highlandCoord);

                if (highlandCell != null && highlandCell.type == ProceduralCellType.Mountains)
                {
                    IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = highlandCell.Neighbours;

                    for (int i = 0; i < neighbours.Count; i++)
                    {
                        if (!neighbours[i].IsMountain)
                        {
                            highlandCell = null;
                            break;
                        }
                    }
                }

                if (--tries < 0)
                    break;

            } while (highlandCell == null || highlandCell.type != ProceduralCellType.Mountains);
        }

        // Neighbour types are overwritten without checking them, so the HQ is always ringed by
        // utilities.
        if (highlandCell != null)
        {
            _affectedCells.Add(highlandCell);
            highlandCell.type = ProceduralCellType.HQ;

            IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = highlandCell.Neighbours;
            for (int i = 0; i < neighbours.Count; i++)
            {
                neighbours[i].type = ProceduralCellType.HQUtilities;
            }
        }
    }

    private void AddHQClearance()
    {
        ProceduralLevelBuilder.ProceduralCell hqCell = _allCells.Find((c) => c.type == ProceduralCellType.HQ);

        if (hqCell != null)
        {
            List<ProceduralLevelBuilder.ProceduralCell> clearCells = new List<ProceduralLevelBuilder.ProceduralCell>();
            _grid.GetCellsInRadius(clearCells, hqCell.coordinate, _hqMountainClearance);

            for (int i = 0; i < clearCells.Count; i++)
            {
                if (clearCells[i].IsMountain)
                {
                    clearCells[i].type = ProceduralCellType.Plains;
                }
            }
        }
    }

    private ProceduralLevelBuilder.ProceduralCell SettleVillageCell(ProceduralLevelBuilder.ProceduralCell villageCell)
    {
        settleVillageHash.Clear();
        IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> immediateNeighbours = villageCell.Neighbours;
        bool nearDifficultTerrain = false;

        for (int i = 0; i < immediateNeighbours.Count; i++)
        {
            if (DisallowedVillageAdjacencies.Contains(immediateNeighbours[i].type))
            {
                nearDifficultTerrain = true;
                break;
            }
        }

        if (nearDifficultTerrain)
        {
            for (int i = 0; i < immediateNeighbours.Count; i++)
            {
                if (immediateNeighbours[i] == null)
                    continue;

                nearDifficultTerrain = false;

                IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> secondaryNeighbours = immediateNeighbours[i].Neighbours;

                for (int j = 0; j < secondaryNeighbours.Count; j++)
                {
                    if (secondaryNeighbours[j] == null)
                        continue;

                    // Because the set is shared across all neighbours, a second-ring cell already
                    // examined through an earlier neighbour is not checked again for later ones.
                    if (!settleVillageHash.Add(secondaryNeighbours[j]))
                        continue;

                    if (DisallowedVillageAdjacencies.Contains(secondaryNeighbours[j].type))
                    {
                        nearDifficultTerrain = true;
                        break;
                    }
                }

                if (!nearDifficultTerrain)
                    return immediateNeighbours[i];
            }
        }

        return villageCell;
    }

    private void CreateVillages(float minDistance)
    {
        if (_maxVillages <= 0)
            return;

        UnityEngine.Random.InitState(_mapSeed + 935);

        // Bounds are inset horizontally and vertically, and are also passed to the Voronoi builder
        // below.
        Rect bounds = new Rect(-_worldspaceMapExtents, _worldspaceMapDimensions);
        bounds.x += 25.980759f;
        bounds.width -= 51.961517f;
        bounds.y += 30f;
        bounds.height -= 60f;

        // Equal strips spread the villages left to right: a usable width of about 987 units split
        // over 5 villages gives about 197 units per strip.
        float partitionWidth = bounds.width / _maxVillages;
        Rect partition = new Rect(bounds.xMin, bounds.yMin, partitionWidth, bounds.height);

        Vector2 position = new Vector2();
        HexCoordinate villageCoord;
        ProceduralLevelBuilder.ProceduralCell villageCell = null;
        ProceduralLevelBuilder.ProceduralCell closestVillage = null;

        ProceduralLevelBuilder.ProceduralCell hq = _allCells.Find((c) => c.type == ProceduralCellType.HQ);

        int tries = 1000;

        List<ProceduralLevelBuilder.ProceduralCell> confirmedVillages = new List<ProceduralLevelBuilder.ProceduralCell>();

        for (int i = 0; i < _maxVillages; i++)
        {
            tries = 10000;
            villageCell = null;

            // Samples points in the current strip until the cell found is a mountain cell, up to
            // 10000 tries shared with the spacing loop. When tries run out, the loop ends with
            // whatever cell was last found, which may be null.
            do
            {
                if (--tries < 0)
                    break;

                position = Rect.NormalizedToPoint(partition, new Vector2(Random.value, Random.value));
                villageCoord = HexCoordinate.FromCartesian(position.ToVector3XZ());

                // Redraws while the point is too close to the previously placed village or to the
                // HQ; only the last village is checked, not all earlier ones.
                while ((closestVillage != null && closestVillage.coordinate.DistanceTo(villageCoord) < minDistance) || (hq != null && hq.coordinate.DistanceTo(villageCoord) < minDistance))
                {
                    position = Rect.NormalizedToPoint(partition, new Vector2(Random.value, Random.value));
                    villageCoord = HexCoordinate.FromCartesian(position.ToVector3XZ());

                    if (--tries < 0)
                        break;
                }

                villageCell = _grid.GetCell(villageCoord);

                // A non-mountain sample next to a road, road bridge or river is rejected;
                // otherwise SettleVillageCell may move it off highway-adjacent ground.
                if (villageCell != null && villageCell.type != ProceduralCellType.Mountains)
                {
                    IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = villageCell.Neighbours;

                    for (int j = 0; j < neighbours.Count; j++)
                    {
                        if (neighbours[j].type == ProceduralCellType.Road || neighbours[j].type == ProceduralCellType.RoadBridge || neighbours[j].type == ProceduralCellType.River)
                        {
                            villageCell = null;
                            break;
                        }
                    }

                    if (villageCell != null)
                    {
                        villageCell = SettleVillageCell(villageCell);
                    }
                }
            } while (villageCell == null || villageCell.type != ProceduralCellType.Mountains);

            if (villageCell != null)
            {
                _affectedCells.Add(villageCell);
                villageCell.type = ProceduralCellType.Village;
                confirmedVillages.Add(villageCell);
                closestVillage = villageCell;
                villageCell = null;
            }

            // Moves to the next strip even when no village was placed, so one failed strip does
            // not shift the others.
            partition.x += partitionWidth;
        }

        // A random selection of up to _maxHighwayConnections highway cells joins the node list;
        // they take part in the tree like villages but are never typed Village.
        List<ProceduralLevelBuilder.ProceduralCell> activeHighwayCells = _activeCells.FindAll((h) => h.type == ProceduralCellType.Highway);

        if (activeHighwayCells.Count > 0)
        {
            activeHighwayCells.Shuffle();

            for (int i = 0; i < _maxHighwayConnections && i < activeHighwayCells.Count; i++)
            {
                confirmedVillages.Add(activeHighwayCells[i]);
            }
        }

        _connectedCells.Clear();
        _connectedCells.AddRange(confirmedVillages);

        // Node positions in the XZ plane, in the same order as confirmedVillages, so FindIndex on
        // a segment end gives the index of that node's cell.
        List<Vector2> centers = confirmedVillages.ConvertAll((v) => v.coordinate.GetCartesian().ToVector2XZ());
        Voronoi voronoi = new Voronoi(centers, null, bounds);

        // Builds the minimum spanning tree of the Delaunay graph, with a filter that flags
        // segments whose two ends are both highway cells.
        List<LineSegment> delaunay = voronoi.SpanningTree((s) =>
        {
            int v0 = centers.FindIndex(c => c == s.p0);
            int v1 = centers.FindIndex(c => c == s.p1);
            return _connectedCells[v0].type == ProceduralCellType.Highway && _connectedCells[v1].type == ProceduralCellType.Highway;
        }, KruskalType.MINIMUM);

        HashSet<VillagePair> pairs = new HashSet<VillagePair>();

        for (int i = 0; i < delaunay.Count; ++i)
        {
            int village1 = centers.FindIndex(c => c == delaunay[i].p0);
            int village2 = centers.FindIndex(c => c == delaunay[i].p1);

            // Segment ends are mapped back to node indices; VillagePair orders them, so the set
            // holds each edge once.
            pairs.Add(new VillagePair(village1, village2));
        }

        List<VillagePair> connectedPairs = new List<VillagePair>(pairs);
        _connectedPairs.Clear();
        _connectedPairs.AddRange(connectedPairs);

        // Reorders the pairs with the seeded generator before taking a leading share; with 7 pairs
        // and ratio 0.75, ceil(5.25) gives 6 pairs to clear.
        connectedPairs.Sort((a, b) => Random.Range(-1, 2));
        int count = Mathf.CeilToInt(connectedPairs.Count * _accessibleVillagesRatio);
        connectedPairs.Sort((a, b) => Random.Range(-1, 2));

        for (int i = 0; i < count; i++)
        {
            ProceduralLevelBuilder.ProceduralCell src = confirmedVillages[connectedPairs[i].village1];
            ProceduralLevelBuilder.ProceduralCell dst = confirmedVillages[connectedPairs[i].village2];
            List<ProceduralLevelBuilder.ProceduralLevelPathing.Node> nodalPath = new List<ProceduralLevelBuilder.ProceduralLevelPathing.Node>();

            // Path between the two nodes with road costs; mountain cells on it become plains, and
            // low-cost mountain neighbours widen the passage. Every changed cell feeds plain
            // expansion.
            _pathing.GetPath(src, dst, _roadCosts, nodalPath);

            if (nodalPath.Count > 0)
            {
                for (int k = 0; k < nodalPath.Count; k++)
                {
                    ProceduralLevelBuilder.ProceduralLevelPathing.Node node = nodalPath[k];

                    if (node.cell.IsMountain)
                    {
                        _grid.GetCell(node.cell.coordinate).type = ProceduralCellType.Plains;
                        _affectedCells.Add(node.cell);
                    }

                    IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = node.cell.Neighbours;

                    for (int j = 0; j < neighbours.Count; j++)
                    {
                        ProceduralLevelBuilder.ProceduralCell c = neighbours[j];
                        if (c.type == ProceduralCellType.Mountains && c.worldCost < _accessibleVillagesThicken)
                        {
                            _grid.GetCell(c.coordinate).type = ProceduralCellType.Plains;
                            _affectedCells.Add(c);
                        }
                    }
                }
            }
        }

        centers.Clear();
        centers = confirmedVillages.ConvertAll((v) => v.coordinate.GetCartesian().ToVector2XZ());
        voronoi = new Voronoi(centers, null, bounds);

        delaunay = voronoi.SpanningTree(KruskalType.MINIMUM);

        pairs.Clear();

        for (int i = 0; i < delaunay.Count; ++i)
        {
            int village1 = centers.FindIndex(c => c == delaunay[i].p0);
            int village2 = centers.FindIndex(c => c == delaunay[i].p1);

            pairs.Add(new VillagePair(village1, village2));
        }

        // Another seeded reorder, then a leading share of pairs, rounded up, get a locked Road
        // path; with 7 pairs and the default 0.25, ceil(1.75) gives 2 roads.
        connectedPairs.Sort((a, b) => Random.Range(-1, 2));
        count = Mathf.CeilToInt(connectedPairs.Count * _roadConnectedVillagesRatio);
        connectedPairs.Sort((a, b) => Random.Range(-1, 2));

        for (int i = 0; i < count; i++)
        {
            ProceduralLevelBuilder.ProceduralCell src = confirmedVillages[connectedPairs[i].village1];
            ProceduralLevelBuilder.ProceduralCell dst = confirmedVillages[connectedPairs[i].village2];
            List<ProceduralLevelBuilder.ProceduralLevelPathing.Node> nodalPath = new List<ProceduralLevelBuilder.ProceduralLevelPathing.Node>();

            _pathing.GetPath(src, dst, _roadCosts, nodalPath);

            if (nodalPath.Count > 0)
            {
                for (int k = 0; k < nodalPath.Count; k++)
                {
                    ProceduralLevelBuilder.ProceduralLevelPathing.Node node = nodalPath[k];

                    // Plains, mountains and cliffs become Road and rivers become RoadBridge. The
                    // lock is dropped before each change and set again after it, so the road
                    // survives later stages. Highway and village cells are left as they are.
                    if (node.cell.type == ProceduralCellType.Plains || node.cell.type == ProceduralCellType.Mountains || node.cell.type == ProceduralCellType.Cliffs)
                    {
                        node.cell.typeLocked = false;
                        node.cell.type = ProceduralCellType.Road;
                        node.cell.typeLocked = true;
                        _affectedCells.Add(node.cell);
                    }
                    else if (node.cell.type == ProceduralCellType.River)
                    {
                        node.cell.typeLocked = false;
                        node.cell.type = ProceduralCellType.RoadBridge;
                        node.cell.typeLocked = true;
                        _affectedCells.Add(node.cell);
                    }
                }
            }
        }

        // Mountain-type neighbours of every node, highway nodes included, become locked plains, so
        // each village is ringed by open ground.
        for (int i = 0; i < confirmedVillages.Count; i++)
        {
            IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = confirmedVillages[i].Neighbours;

            for (int j = 0; j < neighbours.Count; j++)
            {
                if (neighbours[j].IsMountain)
                {
                    neighbours[j].type = ProceduralCellType.Plains;
                    neighbours[j].typeLocked = true;
                }
            }
        }
    }

    private void CreatePlainSpots()
    {
        if (_numPlainSpots <= 0)
            return;

        UnityEngine.Random.InitState(_mapSeed + 894);

        List<ProceduralLevelBuilder.ProceduralCell> mountainCells = _activeCells.FindAll((c) => c.type == ProceduralCellType.Mountains);

        int numSpots = _numPlainSpots;
        List<ProceduralLevelBuilder.ProceduralCell> spot = new List<ProceduralLevelBuilder.ProceduralCell>();

        while (numSpots > 0)
        {
            ProceduralLevelBuilder.ProceduralCell cell = mountainCells.Choose();

            _grid.GetCellsInRadius(spot, cell.coordinate, _plainSpotSize.ChooseRandom(), true);
            // The centre leaves the pool so it is not chosen again; cells inside an earlier spot
            // can still be picked as later centres.
            mountainCells.Remove(cell);


            for (int i = 0; i < spot.Count; i++)
            {
                if (spot[i].type == ProceduralCellType.Mountains && spot[i].worldCost < 0.5f)
                {
                    spot[i].type = ProceduralCellType.Plains;
                }
            }

            numSpots -= 1;
        }
    }

    private void ExpandPlainsAroundCells()
    {
        if (_expandPlainIterations <= 0)
            return;

        int affectedCount = 0;

        for (int w = 0; w < _expandPlainIterations; ++w)
        {
            // Snapshot of the count, so cells added in this pass are not expanded until the next
            // one.
            affectedCount = _affectedCells.Count;

            for (int i = 0; i < affectedCount; ++i)
            {
                if (_affectedCells[w].type == ProceduralCellType.Plains || _affectedCells[w].IsMountain)
                    break;

                IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = _affectedCells[i].Neighbours;

                for (int j = 0; j < neighbours.Count; j++)
                {
                    if (neighbours[j].type == ProceduralCellType.Mountains)
                    {
                        // Low-cost road cells wall their mountain sides with cliffs instead of
                        // plains. Those cliffs are not added to the list, so expansion does not
                        // continue through them.
                        if (_affectedCells[i].type == ProceduralCellType.Road && _affectedCells[i].worldCost < _roadPassProbability)
                        {
                            neighbours[j].type = ProceduralCellType.Cliffs;
                        }
                        else
                        {
                            neighbours[j].type = ProceduralCellType.Plains;
                            _affectedCells.Add(neighbours[j]);
                        }
                    }
                }
            }
        }
    }

    private void SmoothMountainEdges(int iterations, int adjacentMountainRatio, bool addMountains = true, bool addPlains = true)
    {
        if (iterations <= 0)
            return;

        int count = 0;
        List<ProceduralLevelBuilder.ProceduralCell> toPlains = new List<ProceduralLevelBuilder.ProceduralCell>();
        List<ProceduralLevelBuilder.ProceduralCell> toMountains = new List<ProceduralLevelBuilder.ProceduralCell>();

        for (int w = 0; w < iterations; w++)
        {
            toPlains.Clear();
            toMountains.Clear();

            for (int i = 0; i < _allCells.Count; i++)
            {
                if (_allCells[i].type != ProceduralCellType.Mountains && _allCells[i].type != ProceduralCellType.Plains)
                    continue;

                IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = _allCells[i].Neighbours;

                // Cells touching a cliff are skipped entirely, so cliff bands stop smoothing from
                // eating into paths.
                for (int j = 0; j < neighbours.Count; j++)
                {
                    if (neighbours[j].type == ProceduralCellType.Cliffs)
                    {
                        neighbours = null;
                        break;
                    }
                }

                if (neighbours == null)
                    continue;

                // Missing neighbours count as mountain, so an edge cell with 4 neighbours of which
                // 1 is mountain scores 2 + 1 = 3.
                count = 6 - neighbours.Count;

                for (int j = 0; j < neighbours.Count; j++)
                {
                    if (neighbours[j].type == ProceduralCellType.Mountains)
                        ++count;
                }

                if (count > adjacentMountainRatio)
                    toMountains.Add(_allCells[i]);

                if (count < adjacentMountainRatio)
                    toPlains.Add(_allCells[i]);
            }

            // Changes are applied only after the whole scan, so every cell in a pass is judged on
            // the same snapshot.
            for (int i = 0; i < toMountains.Count; i++)
            {
                toMountains[i].type = ProceduralCellType.Mountains;
            }

            for (int j = 0; j < toPlains.Count; j++)
            {
                toPlains[j].type = ProceduralCellType.Plains;
            }
        }
    }

    private void RoughenMountainEdges()
    {
        if (_mountainEdgeIterations <= 0 || _mountainEdgeRoughness <= 0)
            return;

        List<ProceduralLevelBuilder.ProceduralCell> adjacentEdgeCells = new List<ProceduralLevelBuilder.ProceduralCell>();
        float testValue = _mountainEdgeRoughness;

        for (int w = 0; w < _mountainEdgeIterations; w++)
        {
            for (int i = 0; i < _allCells.Count; i++)
            {
                if (_allCells[i].type != ProceduralCellType.Mountains)
                    continue;

                IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = _allCells[i].Neighbours;

                for (int j = 0; j < neighbours.Count; j++)
                {
                    if (neighbours[j].type != ProceduralCellType.Mountains && neighbours[j].type != ProceduralCellType.Cliffs)
                    {
                        adjacentEdgeCells.Add(_allCells[i]);
                        break;
                    }
                }
            }

            adjacentEdgeCells.Shuffle();

            // Rounded to the nearest whole cell, so a small edge list times a small fraction can
            // convert nothing.
            int convertCount = Mathf.RoundToInt(adjacentEdgeCells.Count * testValue);

            for (int i = 0; i < convertCount; i++)
            {
                adjacentEdgeCells[i].type = ProceduralCellType.Plains;
            }

            adjacentEdgeCells.Clear();
            testValue /= 2f;
        }
    }

    private void ExpandCliffs()
    {
        if (_expandCliffs <= 0)
            return;

        HashSet<ProceduralLevelBuilder.ProceduralCell> addCliffs = new HashSet<ProceduralLevelBuilder.ProceduralCell>();

        for (int i = 0; i < _expandCliffs; i++)
        {
            addCliffs.Clear();

            for (int j = 0; j < _allCells.Count; j++)
            {
                if (_allCells[j].type != ProceduralCellType.Cliffs)
                    continue;

                IReadOnlyList<ProceduralLevelBuilder.ProceduralCell> neighbours = _allCells[j].Neighbours;

                for (int k = 0; k < neighbours.Count; k++)
                {
                    if (neighbours[k].type == ProceduralCellType.Plains || neighbours[k].type == ProceduralCellType.Mountains)
                    {
                        addCliffs.Add(neighbours[k]);
                    }
                }
            }

            foreach (ProceduralLevelBuilder.ProceduralCell cell in addCliffs)
            {
                cell.type = ProceduralCellType.Cliffs;
            }
        }
    }

    private void AddCaves()
    {
        if (_caves.maxCaves <= 0)
            return;

        // In hex steps: 50 * 0.1 rounds to 5 on an 80x50 map with a minDistance of 0.1.
        int minDistance = Mathf.RoundToInt(Mathf.Min(_gridWidth, _gridHeight) * _caves.minDistance);

        UnityEngine.Random.InitState(_mapSeed + 762);

        List<ProceduralLevelBuilder.ProceduralCell> caveCells = new List<ProceduralLevelBuilder.ProceduralCell>();
        List<ProceduralLevelBuilder.ProceduralCell> cellPool = _activeCells.FindAll((c) => c.type == ProceduralCellType.Mountains || c.type == ProceduralCellType.Cliffs);
        cellPool.Shuffle();

        for (int i = 0; i < cellPool.Count; i++)
        {
            // A candidate is kept only when no accepted cave lies closer than minDistance.
            if (caveCells.Find((c) => c.coordinate.DistanceTo(cellPool[i].coordinate) < minDistance) == null)
            {
                caveCells.Add(cellPool[i]);
            }

            if (caveCells.Count >= _caves.maxCaves)
                break;
        }

        for (int i = 0; i < caveCells.Count; i++)
        {
            caveCells[i].type = ProceduralCellType.Cave;
        }
    }

    private void OnDestroy()
    {
        UnityEngine.RenderTexture.ReleaseTemporary(_baseMap);
        _baseMap = null;
    }

    public override Material GetMaterial()
    {
        Random.State rnd = Random.state;
        Random.InitState(_mapSeed + 767);
        Material m = _materials.Choose();
        Random.state = rnd;

        return m;
    }

    public void MarkDirty(bool immediate)
    {
        _dirty = true;

        if (immediate)
            GenerateCells();
    }

    public override void Initialize()
    {
        StartCoroutine(DoInitialize());
    }

    private System.Collections.IEnumerator DoInitialize()
    {
        _isReady = false;

        GenerateCells();

        while (_generateMap != null)
        {
            yield return null;
        }

        _isReady = true;
    }

    public override void GetCells(List<ProceduralLevelBuilder.ProceduralCell> cells)
    {
        cells.Clear();

        cells.AddRange(_activeCells);
    }
}
