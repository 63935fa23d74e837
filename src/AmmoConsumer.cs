/*
 * Tracks the ammunition available to a unit, which either keeps its own stock through the
 * GoodsConsumer base or draws from an AmmoStorage found through the structure on its cell. The
 * _ammoSource setting chooses the path. For Local, amounts, HasGoods and consumption go to the
 * base class. For ParentAmmoStorage they go to the cached _ammoStorage, and read as zero or empty
 * while no storage has been found. That storage is looked up at cell registration and again each
 * time the unit occupies a new cell, while a Local consumer is topped up every frame from the
 * storage holding the unit or from an artillery pit under it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmmoConsumer : GoodsConsumer, ICellObjectOccupationListener
{
    [SerializeField, Tooltip("The type of weapon used for indirect combat")]
    public AmmoStorageSource _ammoSource;

    /// <summary>
    /// Set only by GetParentAmmoSource and stays null for Local consumers, so the ParentAmmoStorage
    /// branches below fall back to 0 or false until a storage is found.
    /// </summary>
    AmmoStorage _ammoStorage;

    public AmmoStorageSource AmmoSource { get { return _ammoSource; } }

    public override GoodsType GoodsType { get { return GoodsType.Ammo; } }

    public override int MaxGoodsAmount
    {
        get
        {
            if (_ammoSource == AmmoStorageSource.ParentAmmoStorage)
            {
                return _ammoStorage != null ? _ammoStorage.MaxGoodsAmount : 0;
            }
            else
            {
                return base.MaxGoodsAmount;
            }
        }
    }

    public override int CurrentGoodsAmount
    {
        get
        {
            if (_ammoSource == AmmoStorageSource.ParentAmmoStorage)
            {
                return _ammoStorage != null ? _ammoStorage.CurrentGoodsAmount : 0;
            }
            else
            {
                return base.CurrentGoodsAmount;
            }
        }
    }

    public override bool HasGoods
    {
        get
        {
            if (_ammoSource == AmmoStorageSource.ParentAmmoStorage)
            {
                return _ammoStorage != null ? _ammoStorage.HasGoods : false;
            }
            else
            {
                return base.HasGoods;
            }
        }
    }

    public override bool CanRecieveGoodsNow(GoodsType goods)
    {
        // Only locally stocked consumers accept deliveries; a ParentAmmoStorage consumer never
        // receives goods itself, because its stock lives in the shared storage.
        return _ammoSource == AmmoStorageSource.Local && base.CanRecieveGoodsNow(goods);
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        if (_ammoSource == AmmoStorageSource.ParentAmmoStorage)
        {
            GetParentAmmoSource();
        }
    }

    private void GetParentAmmoSource()
    {
        // Cleared first so that moving to a cell without a storage drops the previous cell's
        // storage instead of continuing to draw from it.
        _ammoStorage = null;

        if(_ammoSource == AmmoStorageSource.ParentAmmoStorage && this.Unit.Cell.HasStructure)
        {
            _ammoStorage = Unit.Cell.Structure.GetComponent<AmmoStorage>();

            //if it's null let's see if the parent structure is a child
            if (_ammoStorage == null)
            {
                ChildStructure childStructure = null;

                if(this.Unit.Cell.Structure.TryGetComponent(out childStructure))
                {
                    // GetComponentInParent checks the child structure's own object and then its
                    // ancestors, so a storage on the owning parent structure is found.
                    _ammoStorage = childStructure.GetComponentInParent<AmmoStorage>();
                }
            }
        }
    }

    public override StatusType GetStatusType()
    {
        return StatusType.Ammo;
    }

    public override Sprite GetStatusIcon()
    {
        return UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.NeedsAmmo);
    }

    public override StatusIconLevel GetStatusIconLevel()
    {
        return StatusIconLevel.Danger;
    }

    public override bool ShouldShowStatusIcon()
    {
        return _currentStockAmount == 0;
    }

    public override string GetStatusIconTooltip()
    {
        return "No ammunition";
    }

    public override void ConsumeGoods(int amount)
    {
        if (_ammoSource == AmmoStorageSource.Local)
        {
            // Local stock is spent through the base; for ParentAmmoStorage with no storage found,
            // the call does nothing.
            base.ConsumeGoods(amount);
        }
        else if (_ammoStorage != null)
        {
            _ammoStorage.RemoveGoods(amount);
        }
    }

    private void Update()
    {
        // Nothing is resupplied until the unit reference is set.
        if (_unit == null)
            return;

        //resupply local ammo of the unit from the storages
        if (AmmoSource == AmmoStorageSource.Local)
        {            
            // A stored unit is resupplied only from its container, and the artillery pit on the
            // cell is checked only when the unit is not stored.
            if(_unit.IsStored)
            {
                var storage = _unit.CurrentStorage.GetComponent<AmmoStorage>();

                if (storage != null)
                {
                    storage.TryTransferAmmo(this);
                }
            }
            //unit is on an artillery pit (for now, they still require you to remain stationary so ok to put in update)
            else if (_unit.Cell.HasStructure)
            {
                var artilleryPit = _unit.Cell.Structure.GetComponent<ArtilleryPit>();

                if (artilleryPit != null && artilleryPit.AmmoStorage != null)
                {
                    artilleryPit.AmmoStorage.TryTransferAmmo(this);
                }
            }
        }        
    }

    public void AppendIntelStatusIcon(List<Sprite> sprites, IntelMap.MapFilter mapFilter)
    {
        if (EnumMask.Contains(mapFilter, IntelMap.MapFilter.Logistics))
        {
            // The needs-ammo icon is added only when the Logistics filter is active and the stock
            // is low.
            if (IsStockLow)
            {
                sprites.Add(UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.NeedsAmmo));
            }
        }
    }

    public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
    {
        // Only occupying a new cell triggers a fresh lookup; an event that does not occupy a new
        // cell keeps the cached storage.
        if (isOccupyingNewCell)
        {
            GetParentAmmoSource();
        }
    }
}
