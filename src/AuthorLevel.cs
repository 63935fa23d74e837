/*
 * Builds a fixed-size, padded hex grid of procedural cells for a hand-authored level and exposes
 * the cells to callers. UpdateCellRanges rebuilds the grid only when its padded size changes, and
 * reuses existing cells by coordinate. ValidateCells then updates every cell with a value seeded
 * from the scene name. Initialize and GetCells both run these two steps in that order, and
 * SetHexCoordinates retypes cells that have already been built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AuthorLevel : LevelBuilder
{
    [SerializeField]
    private int _width = 80;

    [SerializeField]
    private int _height = 50;

    [SerializeField]
    [Range(0f, 10f)]
    private int _padding = 5;

    [SerializeField]
    private Material _material;

    private bool _isReady;

    private HexGrid<ProceduralLevelBuilder.ProceduralCell> _grid;

    public override int Width => _width;
    public override int Height => _height;

    /// <summary>
    /// Vertical padding is twice the horizontal padding in both the grid size and the padding test.
    /// </summary>
    private int paddingH => _padding * 2;

    public override bool IsReady => _isReady;

    public override Material GetMaterial()
    {
        return _material;
    }

    private void ValidateCells()
    {
        // The global random state is saved and restored around the seeded draw, so other users of
        // UnityEngine.Random keep their sequence. The same scene-name hash always yields the same
        // value.
        var state = UnityEngine.Random.state;
        UnityEngine.Random.InitState(gameObject.scene.name.GetHashCode());
        var num = UnityEngine.Random.value;
        UnityEngine.Random.state = state;

        for (var i = 0; i < _allCells.Count; i++)
            _allCells[i].Update(num, 20f);
    }

    public override void GetCells(List<ProceduralLevelBuilder.ProceduralCell> cells)
    {
        UpdateCellRanges();
        ValidateCells();

        // The caller's list is cleared first, so it ends up holding exactly the current cells.
        cells.Clear();
        cells.AddRange(_allCells);
    }

    public override void Initialize()
    {
        // IsReady reports false for the whole rebuild and only turns true after the terrain base
        // map has been updated.
        _isReady = false;
        UpdateCellRanges();
        ValidateCells();
        UpdateTerrainBaseMap();
        _isReady = true;
    }
    
    public void SetHexCoordinates(List<HexCoordinate> coordinates, ProceduralCellType type)
    {
        for (var i = 0; i < coordinates.Count; i++)
        {
            // Each coordinate needs a linear search, and coordinates with no built cell are
            // ignored.
            var procCell = _allCells.Find(c => c.coordinate == coordinates[i]);
            if (procCell != null) procCell.type = type;
        }
    }
    
    private void UpdateCellRanges()
    {
        // With padding 5, an 80 by 50 level gives a 90 by 70 grid.
        var width = _width + (_padding * 2);
        var height = _height + (paddingH * 2);
        
        // World-space size comes from the unpadded width and height.
        _worldspaceMapDimensions = new Vector2(_width * 12.990379f, _height * 11.25f);
        _worldspaceMapExtents = _worldspaceMapDimensions * .5f;

        // An empty or missing cell list forces a rebuild even when the size is unchanged.
        if (_allCells == null || _allCells.Count == 0)
            _grid = null;

        if (_grid == null || _grid.Width != width || _grid.Height != height)
        {
            _grid = new HexGrid<ProceduralLevelBuilder.ProceduralCell>(width, height, Vector2.zero);
            if (_allCells == null)
                _allCells = new List<ProceduralLevelBuilder.ProceduralCell>(_grid.GetCount());
            if (_activeCells == null)
                _activeCells = new List<ProceduralLevelBuilder.ProceduralCell>(_grid.GetCount());
            _activeCells.Clear();


            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    //Interesting math for calculated bounds relative to our hex grid
                    bool leftoverSpace = x >= width + (y & 1);
                    bool offTheBottom = y >= height;

                    if (!leftoverSpace && !offTheBottom)
                    {
                        HexCoordinate coordinate = _grid.GetCoordinate(x, y);
                        ProceduralLevelBuilder.ProceduralCell cell = null;
                        // An existing cell at this coordinate is reused, so it keeps its state
                        // across rebuilds.
                        cell = _allCells.Find(c => c.coordinate == coordinate);
                        // For the 90 by 70 grid, padding is x < 5, x >= 84, y < 10 or y >= 59.
                        bool isPadding = x < _padding || x >= (width - (1 + _padding)) || y < paddingH || y >= (height - (1 + paddingH));
                        if (cell == null)
                        {
                            cell = new ProceduralLevelBuilder.ProceduralCell(coordinate, 1f);
                            // Only newly created padding cells get the extra edge cost.
                            if (isPadding)
                                cell.edgeCost++;

                            _allCells.Add(cell);
                        }
                        // Active cells are rebuilt from scratch, holding only non-padding cells.
                        if (!isPadding)
                            _activeCells.Add(cell);
                        _grid.SetCell(coordinate, cell);
                    }
                }
            }

            // Cells left outside the new grid are nulled, then removed in one pass. The survivors
            // are relinked to their neighbours.
            for (var i = 0; i < _allCells.Count; i++)
            {
                if (_grid.GetCell(_allCells[i].coordinate) != null)
                    _allCells[i].SetNeighbours(_grid.GetNeighbours(_allCells[i].coordinate));
                else
                    _allCells[i] = null;
            }
            _allCells.RemoveAll(c => c == null);
        }
    }
}
