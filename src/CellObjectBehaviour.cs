using UnityEngine;

public class CellObjectBehaviour : MonoBehaviour, ICellRegistrationListener, ISavable
{
    protected CellObject _cellObject;
    protected Structure _structure;
    protected Unit _unit;
    protected Mine _mine;

    /// <inheritdoc />
    public virtual string SaveClassName => GetType().Name;

    /// <summary>
    /// Gets CellObject property.
    /// </summary>
    public CellObject CellObject => _cellObject;

    /// <summary>
    /// Gets Structure property.
    /// </summary>
    public Structure Structure => _structure;

    /// <summary>
    /// Gets HasStructure property.
    /// </summary>
    public bool HasStructure => _structure != null;

    /// <summary>
    /// Gets Unit property.
    /// </summary>
    public Unit Unit => _unit;

    /// <summary>
    /// Gets HasUnit property.
    /// </summary>
    public bool HasUnit => _unit != null;

    /// <summary>
    /// Gets Mine property.
    /// </summary>
    public Mine Mine => _mine;

    /// <summary>
    /// Gets HasMine property.
    /// </summary>
    public bool HasMine => _mine != null;

    /// <summary>
    /// Gets WasRegistered property.
    /// </summary>
    public bool WasRegistered { get; private set; }

    /// <inheritdoc />
    public virtual void PreCellRegistration(CellObject cellObject)
    {
        _cellObject = cellObject;
        _structure = _cellObject as Structure;
        _unit = _cellObject as Unit;
        _mine = _cellObject as Mine;
        WasRegistered = true;
    }

    /// <inheritdoc />
    public virtual void PostCellRegistration()
    {
    }
}
