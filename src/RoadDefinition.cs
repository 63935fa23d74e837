using UnityEngine;

/// <summary>
/// The road decals for each way a road cell can connect to its neighbours. A connection mask has bit n set when the road
/// continues in direction n (East, NorthEast, NorthWest, West, SouthWest, SouthEast); one decal serves a mask and its rotations.
/// </summary>
public class RoadDefinition : ScriptableObject
{
    [SerializeField, Tooltip("The connection masks drawn unrotated by the decal of the same index.")]
    private int[] _adjacencies;
    [SerializeField]
    private BBDecalData[] _decals;

    /// <summary>Finds the decal for the connection mask, and how many 60 degree steps it is turned anticlockwise.</summary>
    public void GetRoad(int adjacency, out BBDecalData decalData, out int rotation)
    {
        for (rotation = 0; rotation < 6; rotation++)
        {
            for (int i = 0; i < _adjacencies.Length; i++)
            {
                int rotated = ((_adjacencies[i] << rotation) | (_adjacencies[i] >> (6 - rotation))) & 0x3F;
                if (rotated == adjacency)
                {
                    decalData = _decals[i];
                    return;
                }
            }
        }

        decalData = default(BBDecalData);
        rotation = 0;
    }
}
