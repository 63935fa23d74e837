/*
 * Switches the renderer's texture between a standard texture and an injured-carrying texture. The
 * choice depends on whether the first stored unit is damaged. The state is set on cell
 * registration and refreshed on every store or unstore event.
 */
using UnityEngine;

[RequireComponent(typeof(UnitStorage))]
public class UnitStorageTextureChanger : UnitBehaviour, IUnitStorageListener, IUnitStoredListener
{
    [SerializeField]
    Renderer _renderer;

    [SerializeField]
    Texture2D _standardTexture;

    [SerializeField]
    Texture2D _carryingInjuredTexture;

    Material _material;

    UnitStorage _storage;

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        _storage = GetComponent<UnitStorage>();
        // Renderer.material gives this renderer its own material instance, so texture changes do
        // not affect other objects sharing the material.
        _material = _renderer.material;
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

    void UpdateStorage()
    {
        Unit unit = null;

        if (_storage.HasStoredUnits)
        {
            // Only the first stored unit is checked; a damaged unit further down the list does not
            // change the texture.
            unit = _storage.StoredUnits[0];
        }

        if (unit != null && unit.HasHealth && unit.Health.IsDamaged)
        {
            _material.mainTexture = _carryingInjuredTexture;
        }
        else
        {
            _material.mainTexture = _standardTexture;
        }

    }
}
