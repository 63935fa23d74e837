/*
 * Holds the terrain builder, the registered road junctions and highway access chains, and the
 * global sandstorm level. Registering or removing a junction or chain marks the roads dirty, and
 * Update rebuilds highway connections at most once per frame while the flag is set. The storm
 * level is pushed to shaders as a global float, and any level above zero counts as a sandstorm.
 */
using System.Collections.Generic;
using TerrainDesigner;
using UnityEngine;

public class TerrainManager : SingletonBehaviour<TerrainManager>
{
    [SerializeField]
    private TerrainBuilder _terrainBuilder;

    private List<HighwayAccessChain> _highwayAccessChains = new List<HighwayAccessChain>();
    private List<Junction> _junctions = new List<Junction>();

    /// <summary>
    /// Many registrations in one frame are batched into a single rebuild in Update.
    /// </summary>
    private bool _roadsAreDirty = false;

    [SerializeField, Range(0.0f,1.0f)]
    private float _stormAlpha = 1.0f;

    public static Vector3 SnapToTerrain(Vector3 worldPosition)
    {
        // Without an instance the position comes back unchanged with a warning.
        if (HasInstance)
        {
            float height = Instance._terrainBuilder.Terrain.SampleHeight(worldPosition);
            return worldPosition.WithY(height);
        }
        Debug.LogWarning("Terrain composer not initialized.");
        return worldPosition;
    }

    public TerrainBuilder TerrainBuilder { get { return _terrainBuilder; } }
    public float StormAlpha
    {
        get { return _stormAlpha; }
        set
        {
            _stormAlpha = value;
            Shader.SetGlobalFloat("GlobalStormAlpha", _stormAlpha);
        }
    }
    public bool InSandStorm { get { return _stormAlpha > 0.0f; } }

    public override void Awake()
    {
        base.Awake();
        // Goes through the setter so shaders start without a storm even if the serialized value is
        // higher.
        StormAlpha = 0.0f;
    }

    public void AccrueJunctions(List<Junction> result, int junctionTypeMask)
    {
        for (int i = 0, count = _junctions.Count; i < count; ++i)
        {
            // The mask is tested against each junction's type, and matches are appended without
            // clearing the caller's list.
            if (BitField.Contains(junctionTypeMask, _junctions[i].Type))
            {
                result.Add(_junctions[i]);
            }
        }
    }

    public void AccrueJunctionCoordinates(List<HexCoordinate> result, int junctionTypeMask)
    {
        for (int i = 0, count = _junctions.Count; i < count; ++i)
        {
            if (BitField.Contains(junctionTypeMask, _junctions[i].Type))
            {
                result.Add(_junctions[i].Coordinate);
            }

        }
    }

    public bool Contains(HexCoordinate hexCoordinate, int junctionTypeMask)
    {
        for (int i = 0, count = _junctions.Count; i < count; ++i)
        {
            // Only the first junction at the coordinate is tested; if its type fails the mask, the
            // result is false without checking later ones.
            if (_junctions[i].Coordinate == hexCoordinate)
                return BitField.Contains(junctionTypeMask, _junctions[i].Type);
        }
        return false;
    }

    public Junction FindJunction(HexCoordinate coordinate)
    {
        for (int i = 0, count = _junctions.Count; i < count; ++i)
        {
            if (_junctions[i].Coordinate == coordinate)
                return _junctions[i];
        }
        return null;
    }

    public float GetHeightAtPoint(Vector3 point)
    {
        return Terrain.activeTerrain.SampleHeight(point);
    }

    public void RegisterHighwayAccessChain(HighwayAccessChain highwayAccessChain)
    {
        _highwayAccessChains.Add(highwayAccessChain);
        MarkRoadsAsDirty();
    }
    public void DeregisterHighwayAccessChain(HighwayAccessChain highwayAccessChain)
    {
        if (_highwayAccessChains.Contains(highwayAccessChain))
        {
            _highwayAccessChains.Remove(highwayAccessChain);
            MarkRoadsAsDirty();
        }
    }

    public void RegisterJunction(Junction junction)
    {
        // A repeated registration is ignored, so the road distance update and the dirty mark
        // happen once per junction.
        if (_junctions.Contains(junction))
            return;

        _junctions.Add(junction);

        if (junction is Road)
        {
            // Only roads trigger a road-distance refresh in the cell manager.
            CellManager.Instance.UpdateRoadDistances(junction as Road);
        }

        MarkRoadsAsDirty();
    }

    public void DeregisterJunction(Junction junction)
    {
        if (_junctions.Contains(junction))
        {
            _junctions.Remove(junction);
            MarkRoadsAsDirty();
        }
    }

    public void GetRoads(List<Junction> roads)
    {
        // Clears the caller's list first, then copies every junction, not only roads.
        roads.Clear();
        roads.AddRange(_junctions);
    }

    void Update()
    {
        if (_roadsAreDirty)
            UpdateHighwayAccessChain();
    }
    void OnValidate()
    {
        // Reapplies the inspector value to the shader global whenever it is edited.
        StormAlpha = _stormAlpha;
    }

    public void MarkRoadsAsDirty()
    {
        _roadsAreDirty = true;
    }

    void UpdateHighwayAccessChain()
    {
        // Every chain is reset before any highway reconnects its neighbours, so a later reset
        // cannot wipe a connection made earlier in the same rebuild.
        for (int i = 0, count = _highwayAccessChains.Count; i < count; ++i)
        {
            _highwayAccessChains[i].ResetHighwayConnection();
        }

        for (int i = 0, count = _highwayAccessChains.Count; i < count; ++i)
        {
            if (_highwayAccessChains[i].IsHighway)
                _highwayAccessChains[i].ConnectNeighboursToHighway();
        }
        _roadsAreDirty = false;
    }
}
