using UnityEngine;

public class AmmoStorage : GoodsStorage, ITurnListener
{
    public override GoodsType GoodsType => GoodsType.Ammo;

    public override Sprite GetStatusIcon()
    {
        return SingletonBehaviour<UIManager>.Instance.IconManager.GetStatusIcon(StatusIconType.CarryingAmmo);
    }

    // Restock at turn end - this makes it easier to avoid running out of ammo.
    public void OnTurnEnd()
    {
        RestockAmmo();
    }

    public void OnTurnStart()
    {
        RestockAmmo();
    }

    private void RestockAmmo()
    {
        // Try to restock from an infinite parent ammo storage if it has no ammo.
        if (!HasGoods && Structure.TryGetComponent(out ChildStructure childStructure) && childStructure.ParentStructure.TryGetComponent(out AmmoStorage parentAmmo) && parentAmmo.InfiniteStorage)
        {
            Debug.Log("Restock from AmmoStorage");
            FullyRestock();
            return;
        }
    }

    public void TryTransferAmmo(AmmoConsumer consumer)
    {
        if (!consumer.IsGoodsFull && HasGoods)
        {
            if (_infiniteStorage)
            {
                consumer.FullyRestock();
            }
            else
            {
                int ammoToTransfer = Mathf.Min(consumer.StockRequired, _currentAmount);
                consumer.RecieveGoods(GoodsType.Ammo, ammoToTransfer);
                RemoveGoods(ammoToTransfer);
            }
        }
    }
}
