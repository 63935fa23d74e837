using UnityEngine;

/// <summary>
/// Component which allows <see cref="MonoBehaviour"/>s attached to the same components as <see cref="Structure"/>s to fetch a reference to that <see cref="Structure"/>.
/// </summary>
[RequireComponent(typeof(Structure))]
public class StructureBehaviour : MonoBehaviour, ICellRegistrationListener
{
    /// <summary>
    /// The <see cref="Structure"/> to which this <see cref="StructureBehaviour"/> is attached.
    /// </summary>
    public Structure Structure { get { return _structure; } }
    protected Structure _structure;

    public virtual void PreCellRegistration(CellObject cellObject)
    {
        _structure = cellObject as Structure;
    }

    public virtual void PostCellRegistration () { }
}
