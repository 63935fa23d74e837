/*
 * Shows a logo socket object only while the attached storage holds a damaged infantry or special
 * forces unit. The same refresh runs from several places: post-initialization, both
 * cell-registration phases, and every store or unstore event of this object or its contents. Each
 * refresh recomputes the logo's visibility from scratch.
 */
using UnityEngine;
[RequireComponent(typeof(UnitStorage))]
public class UnitStorageSocketActivator : CellObjectBehaviour, IUnitStorageListener, IUnitStoredListener, IInitializable
{
    [SerializeField]
    private TransformSocket _logoSocket;

    UnitStorage _storage;

    void Awake()
    {
        _storage = GetComponent<UnitStorage>();
        // Registering in Awake makes Initialize run during the post-initialize pass.
        Initializer.Register(this, InitializerOrder.PostInitialize);
    }

    public void Initialize()
    {
        UpdateStorage();
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        UpdateStorage();
    }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();
        UpdateStorage();
    }

    public void OnUnitStored(Unit unit)
    {
        UpdateStorage();
    }

    public void OnUnitUnstored(Unit unit, Cell newCell)
    {
        UpdateStorage();
    }

    public void OnStored(UnitStorage storage)
    {
        UpdateStorage();
    }

    public void OnUnstored(Cell newCell)
    {
        UpdateStorage();
    }

    public void UpdateStorage()
    {

        Unit unit = null;

        // The scan stops at the first damaged infantry or special forces unit, because only
        // whether one exists matters.
        if (_storage.HasStoredUnits)
        {
            for (int i = 0; i < _storage.StoredUnits.Count; i++)
            {  
                if (_storage.StoredUnits[i].HasHealth && _storage.StoredUnits[i].Health.IsDamaged)
                {
                    if (_storage.StoredUnits[i].UnitType == UnitType.Infantry || _storage.StoredUnits[i].UnitType == UnitType.SpecialForces)
                    {
                        unit = _storage.StoredUnits[i];
                        break;
                    }
                }
            }
        }
       
        Transform logoTransform = _logoSocket.GetTransform();
       
        // With no socket transform, the logo's current state is left as it is.
        if (logoTransform == null)
        {
            return;
        }

        GameObject logo = logoTransform.gameObject;
        // The logo is active exactly when a matching unit was found.
        logo.SetActive(unit != null);
    }
}
