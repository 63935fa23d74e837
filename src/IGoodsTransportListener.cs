/// <summary>Told when its goods transport loads and unloads goods.</summary>
public interface IGoodsTransportListener
{
    void OnStoreGoods(GoodsType type);
    void OnUnstoreGoods(GoodsType type);
}
