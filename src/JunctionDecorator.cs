using System.Collections.Generic;
using UnityEngine;

public enum JunctionType
{
    Road        = 0,
    Highway     = 1,
    Bridge, BridgeHighway, Lake, River,

    /// <summary>
    /// The implicit values continue from 2 to 5, so MAX is 6, the number of junction types.
    /// </summary>
    MAX
}

public enum JunctionConnectionType
{
    None        = 0,
    OneWay      = 1,
    TwoWay      = 2
}

/// <summary>
/// Picks its decal and rotation from the RoadDefinition using the cell adjacency. It can also place
/// overlap decals on neighbouring cells that have one-way connections.
/// </summary>
public abstract class JunctionDecorator : Decorator
{
    [SerializeField]
    [Tooltip("The groups this road will attempt to connect to.")]
    [BitFlags]
    private int                                             _connectToGroup = 1;

    // Filled in by the definition
    [SerializeField]
    private BBDecalBase                                     _decal;
    [SerializeField]
    private RoadDefinition                                  _definition;

    [Header("Overlaps")]
    [SerializeField]
    private bool                                            _overlapTwoWayConnections = false;
    [SerializeField]
    [ExposeIf("_overlapTwoWayConnections")]
    private BBDecalBase                                     _overlapConnectionPrefab;
    private Dictionary<HexCoordinate.Direction, BBDecalBase> _overlaps = new Dictionary<HexCoordinate.Direction, BBDecalBase>();

    private BBDecalData                                     _decalData;
    private int                                             _rotation;

    public int ConnectToGroup
    {
        get
        {
            return _connectToGroup;
        }
    }
    public BBDecalBase Decal
    {
        get
        {
            return _decal;
        }
    }
    public RoadDefinition Definition
    {
        get
        {
            return _definition;
        }
    }
    public BBDecalData DecalData
    {
        get
        {
            return _decalData;
        }
    }
    public float Angle
    {
        get
        {
            // Each rotation step is -60 degrees, so rotation 2 gives -120, matching the Y angle
            // set on the decal.
            return _rotation * -60.0f;
        }
    }

    public Dictionary<HexCoordinate.Direction, BBDecalBase> Overlaps
    {
        get
        {
            return _overlaps;
        }
    }

    public abstract JunctionType Type
    {
        get;
    }

    public override void OnSpawn()
    {
        base.OnSpawn();

        // Mark dirty
        _decalData = null;
        // This makes the stored state differ from what GetRoad returns, so the next
        // UpdateDecorator reapplies the decal.
        _rotation = int.MinValue;

    }

    public override void OnRecycle()
    {
        base.OnRecycle();

        // Overlaps are created under the parent, not this object, so they have to be destroyed
        // explicitly.
        foreach (KeyValuePair<HexCoordinate.Direction, BBDecalBase> kvp in _overlaps)
        {
            if (kvp.Value != null)
                Destroy(kvp.Value.gameObject);
        }
        _overlaps.Clear();
    }

    public void OnDestroy()
    {
        // Destroy any overlaps we have
        foreach (KeyValuePair<HexCoordinate.Direction, BBDecalBase> kvp in _overlaps)
        {
            if (kvp.Value != null)
                Destroy(kvp.Value.gameObject);
        }
    }

    public override void UpdateDecorator()
    {
        if (_definition == null || _decal == null) // Early out, these should always be false, but adding checks to prevent Null Pointer Exceptions
        {
            return;
        }
        
        // Get the adjacency (if we have one)
        int adjacency = DecoratorManager.Instance.GetCellAdjacency(this, Cell);

        // Get the decal data
        BBDecalData decalData;
        int rotation;
        _definition.GetRoad(adjacency, out decalData, out rotation);

        // If the data or the rotation changes, then update the decal
        if (_decalData != decalData || _rotation != rotation)
        {
            _decalData = decalData;
            _rotation = rotation;

            // Set those properties
            _decal.transform.localEulerAngles = new Vector3(90.0f, -60.0f * rotation, 0.0f);
            _decal.DecalData = _decalData;
            _decal.SetDirty();
            
            // Create overlaps
            if(_overlapTwoWayConnections)
            {
                // Adjacency bit i pairs with a direction, and the overlap is rotated by 60 * i
                // degrees.
                CreateOverlap(0, HexCoordinate.Direction.East);
                CreateOverlap(1, HexCoordinate.Direction.NorthEast);
                CreateOverlap(2, HexCoordinate.Direction.NorthWest);
                CreateOverlap(3, HexCoordinate.Direction.West);
                CreateOverlap(4, HexCoordinate.Direction.SouthWest);
                CreateOverlap(5, HexCoordinate.Direction.SouthEast);
            }
        }
    }

    // This could be written cleaner, but I don't have time for such luxuries
    private void CreateOverlap(int adjacencyBit, HexCoordinate.Direction direction)
    {
        // If we need an overlap
        JunctionConnectionType connectionType = DecoratorManager.Instance.IsCellValid(this, Cell, direction);
        // Only one-way connections get an overlap. For None or TwoWay, any existing overlap in
        // that direction is removed.
        if(connectionType != JunctionConnectionType.OneWay)
        {
            RemoveOverlap(direction);
            return;
        }

        // Get the hex cell and check we don't have an overlap there already
        DecoratorCell otherCell = DecoratorManager.Instance.GetCellAtPosition(Cell.Coordinate.GetCoordinateInDirection(direction));

        BBDecalBase overlap = null;
        // An entry whose decal was already destroyed elsewhere compares equal to null, so it is
        // dropped and recreated.
        if(_overlaps.TryGetValue(direction, out overlap))
        {
            if (overlap != null)
                return;
            else
                _overlaps.Remove(direction);
        }

        // Overlap. Put it in the middle and rotate accordingly
        overlap = Instantiate(_overlapConnectionPrefab, transform.parent);
        overlap.transform.position = otherCell.Position;
        // Bit 0 gives a Z angle of -180 and bit 3 gives 0.
        overlap.transform.rotation = Quaternion.Euler(90.0f, 0.0f, -180.0f + 60.0f * adjacencyBit);
        overlap.name = string.Format("{0} - {1}", _overlapConnectionPrefab.name, direction);

        _overlaps.Add(direction, overlap);
    }

    // This could be written cleaner, but I don't have time for such luxuries
    private void RemoveOverlap(HexCoordinate.Direction direction)
    {
        // If we have an overlap
        BBDecalBase overlap = null;
        if (_overlaps.TryGetValue(direction, out overlap))
        {
            // The entry is removed even when its object is already gone.
            if (overlap != null)
                Destroy(overlap.gameObject);
            _overlaps.Remove(direction);
        }
    }
}
