using UnityEngine;

/// <summary>
/// Basic <see cref="GoodsStorage"/> which can store and produce rations.
/// </summary>
public class RationStorage : GoodsStorage
{
    public override GoodsType GoodsType { get { return GoodsType.Rations; } }


    public override Sprite GetStatusIcon()
    {
        return SingletonBehaviour<UIManager>.Instance.IconManager.GetStatusIcon(StatusIconType.CarryingRations);
    }
}
