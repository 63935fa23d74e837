using UnityEngine;

/// <summary>
/// Basic <see cref="GoodsStorage"/> which may store a finite amount of supplies.
/// </summary>
public class SupplyStorage : GoodsStorage
{
    public override GoodsType GoodsType { get { return GoodsType.Supply; } }


    public override Sprite GetStatusIcon()
    {
        return SingletonBehaviour<UIManager>.Instance.IconManager.GetStatusIcon(StatusIconType.CarryingSupply);
    }
}
