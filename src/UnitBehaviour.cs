/*
 * Base component for unit behaviours: it caches the owning Unit when cell registration begins and
 * names its save class after the runtime type.
 */
using UnityEngine;

[RequireComponent(typeof(Unit))]
public class UnitBehaviour : MonoBehaviour, ICellRegistrationListener, ISavable
{
    protected Unit _unit;

    public Unit Unit
    {
        get
        {
            return _unit;
        }
    }

    public virtual string SaveClassName
    {
        get
        {
            return GetType().Name;
        }
    }

    public virtual void PreCellRegistration(CellObject cellObject)
    {
        // The cast yields null if the registered object is not a Unit.
        _unit = cellObject as Unit;
    }

    public virtual void PostCellRegistration()
    {

    }
}
