/*
 * A junction decorator whose type is a serialized field set in the inspector; plain and bridge
 * highway types both count as highways.
 */
using UnityEngine;

public class RoadDecorator : JunctionDecorator
{
    [SerializeField]
    private JunctionType                                    _junctionType;

    public override JunctionType Type
    {
        get
        {
            return _junctionType;
        }
    }

    public bool IsHighway
    {
        get
        {
            return _junctionType == JunctionType.Highway || _junctionType == JunctionType.BridgeHighway;
        }
    }
}
