/// <summary>The goods units consume, carry and store; Null stands for none.</summary>
public enum GoodsType
{
    Null,
    Fuel,
    Rations,
    Ammo,
    Aid,
    Supply,
    PublicMoney
}
