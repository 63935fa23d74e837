using System.Collections.Generic;

/// <summary>
/// A forward operating base: a base built in the field, with a resupply point and the extensions built beside it.
/// </summary>
public class ForwardOperatingBase : Base
{
    private List<FOBExtension> _extensions = new List<FOBExtension>();
    private ResupplyPoint _resupplyPoint;

    public List<FOBExtension> Extensions { get { return _extensions; } }
    public bool HasExtension { get { return _extensions.Count > 0; } }
    public ResupplyPoint ResupplyPoint { get { return _resupplyPoint; } }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _resupplyPoint = GetComponent<ResupplyPoint>();
    }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();

        // Extensions registered before this base could not attach to it yet.
        Cell[] neighbours = SingletonBehaviour<CellManager>.Instance.GetNeighbours(_structure.Cell);
        for (int i = 0; i < neighbours.Length; i++)
        {
            FOBExtension extension;
            if (neighbours[i].HasStructure && neighbours[i].Structure.TryGetComponent(out extension) && extension.Structure != null && extension.ForwardOperatingBase == null)
            {
                extension.AttachTo(this);
            }
        }
    }

    public void AddExtension(FOBExtension extension)
    {
        _extensions.Add(extension);
    }

    public void RemoveExtension(FOBExtension extension)
    {
        _extensions.Remove(extension);
    }
}
