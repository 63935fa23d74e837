/*
 * Registers a structure with the terrain network as a junction. After cell registration it queues
 * itself with the Initializer to run after cell objects. Initialize then registers it with the
 * TerrainManager and spawns its decorator from the prefab at its own position. OnRemove destroys
 * that decorator and deregisters, while OnDestroy deregisters only while a TerrainManager instance
 * exists.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A gorup of tiles between which or in which units can travel.
/// </summary>
public abstract class Junction : StructureBehaviour, IInitializable, ICellObjectLifetime
{
    public abstract JunctionType Type { get; }
    public JunctionDecorator DecoratorInstance { get { return _decoratorInstance; } }
    /// <summary>
    /// Reads the decorator created in Initialize, so this is usable only after Initialize has run.
    /// </summary>
    public float Angle { get { return _decoratorInstance.Angle; } }
    public HexCoordinate Coordinate { get { return Structure.Cell.Coordinate; } }      

    [SerializeField]
    [FormerlySerializedAs("_decorator")]
    private JunctionDecorator _decoratorPrefab;

    private JunctionDecorator _decoratorInstance;

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        Initializer.Register(this, InitializerOrder.AfterCellObjects);
    }

    public virtual void Initialize()
    {
        SingletonBehaviour<TerrainManager>.Instance.RegisterJunction(this);
        _decoratorInstance = SingletonBehaviour<DecoratorManager>.Instance.Create(_decoratorPrefab, transform.position);
    }

    public void OnRemove()
    {
        if(_decoratorInstance != null)
        {
            Object.Destroy(_decoratorInstance.gameObject);
        }
        SingletonBehaviour<TerrainManager>.Instance.DeregisterJunction(this);
    }

    void OnDestroy()
    {
        if (SingletonBehaviour<TerrainManager>.HasInstance)
        {
            SingletonBehaviour<TerrainManager>.Instance.DeregisterJunction(this);
        }
    }

}
