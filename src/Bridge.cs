/*
 * Makes a road piece that reports itself as a Highway or Bridge junction and places its bridge
 * decorator in the world when it initializes.
 */
using UnityEngine;

public class Bridge : Road
{
    [SerializeField]
    private bool _isHighway;

    [SerializeField]
    private BridgeDecorator _bridgeDecorator;

    public override JunctionType Type
    {
        get { return _isHighway ? JunctionType.Highway : JunctionType.Bridge; }
    }

    public override void Initialize()
    {
        base.Initialize();

        // Placed at the bridge's position after the base Road setup. The manager is then marked
        // dirty so it picks up the new decorator.
        SingletonBehaviour<DecoratorManager>.Instance.Create(_bridgeDecorator, transform.position);
        SingletonBehaviour<DecoratorManager>.Instance.MarkDirty();
    }
}
