/*
 * Links a sub-structure's cell to a parent structure's Garrison, so units left on this cell can be
 * garrisoned there, and tracks the cell object currently on it. The parent is set in the
 * inspector. If the parent or its garrison is still missing at initialization, this uses the
 * FOBExtension's forward operating base, or else this component's own Structure. It also keeps the
 * structure's cell and transform aligned with the grid cell under its position.
 */
using UnityEngine;

public class ChildStructure : StructureBehaviour, IInitializable, ICellObjectOccupationListener
{
    [Tooltip("The structure that will garrison any units left on this cell.")]
    [SerializeField]
    private Structure _parentStructure;

    private Garrison _garrison;

    /// <summary>
    /// Cached from _containedCellObject by SetContainedUnit; null when no object is contained or
    /// the object has no SelectableObject.
    /// </summary>
    private SelectableObject _containedSelectableObject;
    private CellObject _containedCellObject;

    public Garrison Garrison
    {
        get { return _garrison; }
    }

    public bool HasContainedSelectableObject
    {
        get { return _containedSelectableObject != null; }
    }

    public SelectableObject ContainedSelectableObject
    {
        get { return _containedSelectableObject; }
    }

    public Structure ParentStructure
    {
        get { return _parentStructure; }
    }

    public bool HasParentStructure
    {
        // Uses UnityEngine.Object's implicit bool conversion, which is false when the reference is
        // null or destroyed.
        get { return _parentStructure; }
    }

    [Tooltip("Automatically garrison any unit left on this cell.")]
    [SerializeField]
    private bool _autoGarrison = true;

    [Tooltip("Automatically garrison any unit of this type left on this cell.")]
    [SerializeField]
    [BitField(typeof(UnitType))]
    private int _autoGarrisonMask = EnumMask.Everything;

    public bool CanAutoGarrison(Unit unit)
    {
        // With no garrison there is nowhere to put the unit, regardless of the flags.
        if (_garrison == null)
        {
            return false;
        }

        // For example, a unit type with value 2 gives mask 4, so it passes only if bit 2 is set in
        // _autoGarrisonMask.
        int unitTypeMask = 1 << (int) unit.UnitType;

        return _autoGarrison && (unitTypeMask & _autoGarrisonMask) != 0;
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        Initializer.Register(this, InitializerOrder.CellObjectBehaviours);
    }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();

        if (_parentStructure != null)
        {
            // A garrison may already be found here, before Initialize runs its fallback search.
            _garrison = _parentStructure.GetComponent<Garrison>();
        }
    }

    public void Initialize()
    {
        // Refreshes the cached selectable for whatever object was set before initialization.
        SetContainedUnit(_containedCellObject);

        // Falls back only when a parent or its garrison was not found.
        if (_garrison == null || _parentStructure == null)
        {
            FOBExtension extension = GetComponent<FOBExtension>();

            if (extension != null && extension.ForwardOperatingBase != null)
            {
                _parentStructure = extension.ForwardOperatingBase.Structure;
            }
            else
            {
                _parentStructure = Structure;
            }

            if (_parentStructure != null)
            {
                _garrison = _parentStructure.GetComponent<Garrison>();
            }
        }
    }

    public void SetContainedUnit(CellObject cellObject)
    {
        _containedCellObject = cellObject;

        if (_containedCellObject != null)
        {
            _containedSelectableObject = _containedCellObject.GetComponent<SelectableObject>();
        }
        else
        {
            _containedSelectableObject = null;
        }
    }

    public void UnsetContainedUnit(CellObject cellObject)
    {
        // Clears the contained object only if the caller's object is the one stored, so a stale
        // removal does not clear a newer occupant.
        if (_containedCellObject == cellObject)
        {
            SetContainedUnit(null);
        }
    }

    public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
    {
        if (_structure != null && SingletonBehaviour<CellManager>.HasInstance)
        {
            // The cell is looked up from the current world position, and the structure is told if
            // it differs from the registered cell.
            Cell ourCell = SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(transform.position);

            if (ourCell != _structure.Cell)
            {
                _structure.OnCellChanged(ourCell);
            }

            // Snaps the transform to the cell's position.
            transform.position = ourCell.Position;
        }
    }
}
