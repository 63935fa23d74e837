/*
 * Shows bridge wall pieces on a cell that holds a structure, one for each neighbouring cell that
 * is a river or has no world cell. Each update hides the walls from the last pass and reuses them
 * as a pool, cloning the template graphic only when the pool is empty. Each wall is turned to face
 * its neighbour. With the build animation on, walls placed in the first update start below the
 * cell and rise to the structure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Retro;
using UnityEngine;

public class BridgeDecorator : Decorator 
{
    [SerializeField]
    private JunctionType _junctionType;
    [SerializeField]
    private GameObject _bridgeGraphic;
    [SerializeField]
    private bool _showBuildAnimation;
    private bool _wasBuilt;
    private List<GameObject> _bridgeWalls = new List<GameObject>();

    public JunctionType Type { get { return _junctionType; } }
    public ReadOnlyCollection<GameObject> BridgeWalls { get { return _bridgeWalls.AsReadOnly();} }
    public int BridgeWallCount { get { return _bridgeWalls.Count; } }

    public override void UpdateDecorator ()
    {
        _bridgeGraphic.SetActive(false);
        if (Cell == null || Cell.WorldCell == null || !Cell.WorldCell.HasStructure)
            return;
        
        var structureTransform = Cell.WorldCell.Structure.transform;
        var neighbours = new List<DecoratorCell>(6);
        SingletonBehaviour<DecoratorManager>.Instance.GetNeighbours(Cell, neighbours);

         _bridgeWalls.ForEach(b => b.SetActive(false));
        var pool = new Stack<GameObject>(_bridgeWalls);
        _bridgeWalls.Clear();
        for (int i = 0; i < neighbours.Count; i++)
        {
            // Neighbours with no world cell count as water here, so they get a bridge wall too.
            if (neighbours[i].HasWorldCell && neighbours[i].WorldCell.TerrainType != TerrainType.River)
                continue;
            GameObject instance;
            if (pool.Count == 0)
                instance = Instantiate(_bridgeGraphic, _bridgeGraphic.transform.parent);
            else
                instance = pool.Pop();

            // The hex direction index picks one of six 60 degree steps about Y, e.g. direction 2
            // gives 120 degrees.
            var direction = (int)Cell.Coordinate.DirectionTo(neighbours[i].Coordinate);
            instance.SetActive(true);
            instance.transform.rotation = Quaternion.Euler(0, direction * 60, 0);
            instance.transform.localScale = _bridgeGraphic.transform.localScale;
            if (_showBuildAnimation && !_wasBuilt)
            {
                instance.transform.position = transform.position + new Vector3(0, -10, 0);
                Build(instance, structureTransform);
            }
            else
                instance.transform.position = transform.position;

             _bridgeWalls.Add(instance);
        }

        // Set even when no wall was placed, so the rise animation can only play on the first
        // update that gets past the structure check.
        _wasBuilt = true;
    }

    private void Build(GameObject bridgeWall, Transform guide)
    {
        var start = bridgeWall.transform.position;
        var end = guide.transform.position;
        var bridgeTransform = bridgeWall.transform;
        // Lerps from 10 units below the cell up to the structure's position over one second.
        RetroTween.New(bridgeWall, "construct")
            .Tween(t => bridgeTransform.position = Vector3.Lerp(start, end, t), 1f)
            .Then()
            .Execute();
    }
}
