using UnityEngine;

/// <summary>
/// A structure built beside a forward operating base, which it serves (its garrison and resupply point are the base's).
/// </summary>
public class FOBExtension : StructureBehaviour, ICellObjectLifetime
{
    [SerializeField, Tooltip("The kind of extension, for its intel map icon.")]
    private FOBExtensionType _extensionType;

    private ForwardOperatingBase _forwardOperatingBase;

    public FOBExtensionType ExtensionType { get { return _extensionType; } }
    public ForwardOperatingBase ForwardOperatingBase { get { return _forwardOperatingBase; } }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();

        Cell[] neighbours = SingletonBehaviour<CellManager>.Instance.GetNeighbours(_structure.Cell);
        for (int i = 0; i < neighbours.Length && _forwardOperatingBase == null; i++)
        {
            ForwardOperatingBase fob;
            if (neighbours[i].HasStructure && neighbours[i].Structure.TryGetComponent(out fob) && fob.Structure != null)
            {
                AttachTo(fob);
            }
        }
    }

    public void AttachTo(ForwardOperatingBase fob)
    {
        _forwardOperatingBase = fob;
        fob.AddExtension(this);

        IFOBExtensionListener[] listeners = GetComponents<IFOBExtensionListener>();
        for (int i = 0; i < listeners.Length; i++)
        {
            listeners[i].OnAttachToFOB(fob);
        }
    }

    /// <summary>A unit arriving other than by moving in (a helicopter landing) enters the extension's structure.</summary>
    public void OnUnitEnteredMyCell(Unit unit)
    {
        _structure.OnUnitEnteredMyCell(unit);
    }

    public void OnRemove()
    {
        if (_forwardOperatingBase != null)
        {
            _forwardOperatingBase.RemoveExtension(this);
            _forwardOperatingBase = null;
        }
    }
}
