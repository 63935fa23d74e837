/// <summary>Something goods can be delivered to.</summary>
public interface IGoodsReciever
{
    bool CanRecieveGoodsNow(GoodsType goods);
    void RecieveGoods(GoodsType goods, int amount);
}
