/// <summary>Told when goods are added to or removed from its goods storage.</summary>
public interface IGoodsStorageListener
{
    void OnAddGoods(GoodsType type, int currentCount);
    void OnRemoveGoods(GoodsType type, int currentCount);
}
