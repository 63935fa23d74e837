/// <summary>Something that holds an amount of one kind of goods.</summary>
public interface IGoodsStore
{
    GoodsType GoodsType { get; }
    int CurrentGoodsAmount { get; }
}
