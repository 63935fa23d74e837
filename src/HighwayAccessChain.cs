using System.Collections.Generic;
using Retro.Collections;
using UnityEngine;

/// <summary>
/// Represents a single link of a chain of <see cref="Structure"/>s through which certain <see cref="Unit"/>s are allowed to travel via adjacency.
/// </summary>
[SelectionBase]
public class HighwayAccessChain : StructureBehaviour, IInitializable, ICellObjectLifetime
{
    [SerializeField]
    private GameObject _roadSign;

    
    /// <summary>
    /// Whether or not this <see cref="HighwayAccessChain"/> is a <see cref="Highway"/>.
    /// </summary>
    public bool IsHighway { get { return _isHighway; } }
    private bool _isHighway;

    /// <summary>
    /// Whether or not this <see cref="HighwayAccessChain"/> is connected to the <see cref="Highway"/> network.
    /// </summary>
    public bool IsConnectedToHighway { get { return _isConnectedToHighway; } }
    private bool _isConnectedToHighway;


    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        // register this HighwayAccessChain with the Initializer
        Initializer.Register(this, InitializerOrder.AfterCellObjects);

        // Find out if this HighwayAccessChain is a highway.
        Road road = GetComponent<Road>();
        _isHighway = road != null && road.IsHighway;
        _isConnectedToHighway = _isHighway;
        if(_roadSign != null)
        {
            _roadSign.SetActive(_isConnectedToHighway);
        }
    }

    /// <summary>
    /// Registers this <see cref="HighwayAccessChain"/> with the <see cref="TerrainManager"/>.
    /// </summary>
    public void Initialize()
    {
        if(SingletonBehaviour<TerrainManager>.HasInstance)
        {
            SingletonBehaviour<TerrainManager>.Instance.RegisterHighwayAccessChain(this);
        }
    }

    public void OnRemove()
    {
        if(SingletonBehaviour<TerrainManager>.HasInstance)
        {
            SingletonBehaviour<TerrainManager>.Instance.DeregisterHighwayAccessChain(this);
        }
    }

    /// <summary>
    /// Connects this <see cref="HighwayAccessChain"/> and its neighbours to the <see cref="Highway"/> network.
    /// </summary>
    public void ConnectNeighboursToHighway()
    {
        _isConnectedToHighway = true;
        if (_roadSign != null)
        {
            _roadSign.SetActive(_isConnectedToHighway);
        }

        List<HighwayAccessChain> adjacentHighwayAccessChains = ListPool<HighwayAccessChain>.Get();
        GetAdjacentHighwayAccessChains(adjacentHighwayAccessChains);
        for (int i = 0; i < adjacentHighwayAccessChains.Count; i++)
        {
            // Simple recursive check to see whether another chain marked this one as connected - if so, we don't need to check this one's neighbours.
            if (!adjacentHighwayAccessChains[i].IsConnectedToHighway)
            {
                if (SingletonBehaviour<DebugStepper>.HasInstance)
                {
                    SingletonBehaviour<DebugStepper>.Instance.AddStep(this.transform.position, adjacentHighwayAccessChains[i].transform.position, Color.green);
                }
                adjacentHighwayAccessChains[i].ConnectNeighboursToHighway();
            }
        }

        ListPool<HighwayAccessChain>.Release(adjacentHighwayAccessChains);
    }

    /// <summary>
    /// Resets the value of <see cref="_isConnectedToHighway"/> for this <see cref="HighwayAccessChain"/>. This does not reset the value for any other <see cref="HighwayAccessChain"/>s.
    /// </summary>
    public void ResetHighwayConnection()
    {
        _isConnectedToHighway = _isHighway;
        if (_roadSign != null)
        {
            _roadSign.SetActive(_isConnectedToHighway);
        }
    }

    /// <summary>
    /// Clears the provided list, then fills it with this <see cref="HighwayAccessChain"/>'s direct adjacent <see cref="HighwayAccessChain"/>s. This method makes no allocations if the list has sufficient capacity.
    /// </summary>
    /// <param name="list"></param>
    private void GetAdjacentHighwayAccessChains(List<HighwayAccessChain> list)
    {
        list.Clear();

        // Retrieve neighbouring cells.
        if(this.Structure.Cell == null)
        {
            return;
        }
        var neighbours = SingletonBehaviour<CellManager>.Instance.GetNeighbours(this.Structure.Cell);
        
        for (int i = 0; i < neighbours.Length; i++)
        {
            // If a cell has a structure, attempt to fetch a HighwayAccessChain from that structure.
            if(neighbours[i].HasStructure)
            {
                HighwayAccessChain neighbour = neighbours[i].Structure.GetComponent<HighwayAccessChain>();
                if(neighbour != null)
                {
                    list.Add(neighbour);
                }
            }
        }
    }
}
