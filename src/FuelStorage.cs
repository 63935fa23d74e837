/*
 * Refuels a RationConsumer that takes fuel from this storage, either refilling it fully from
 * infinite storage or moving what is available.
 */
using UnityEngine;

public class FuelStorage : GoodsStorage
{
    public override GoodsType GoodsType
    {
        get { return global::GoodsType.Fuel; }
    }


    public override Sprite GetStatusIcon()
    {
        return SingletonBehaviour<UIManager>.Instance.IconManager.GetStatusIcon(StatusIconType.NeedsFuel);
    }

    public void TryTransferFuel(RationConsumer consumer)
    {
        bool hasFuel = HasGoods;

        // Nothing moves unless the consumer takes fuel, is not full, and this storage has goods.
        if (consumer.GoodsType == GoodsType && !consumer.IsGoodsFull && hasFuel)
        {
            if (_infiniteStorage)
            {
                // Infinite storage refills the consumer without reducing the stored amount.
                consumer.FullyRestock();
            }
            else
            {
                // Moves the smaller of need and stock. For example, a need of 30 with 20 stored
                // moves 20 and empties the storage.
                int goodsToTransfer = Mathf.Min(consumer.StockRequired, _currentAmount);

                consumer.RecieveGoods(global::GoodsType.Fuel, goodsToTransfer);
                RemoveGoods(goodsToTransfer);
            }
        }
    }
}
