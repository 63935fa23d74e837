/*
 * Goods storage for aid, whose status icon is the same damaged icon that Health shows.
 */
using UnityEngine;

public class AidStorage : GoodsStorage
{
    public override GoodsType GoodsType => GoodsType.Aid;

    public override Sprite GetStatusIcon()
    {
        return SingletonBehaviour<UIManager>.Instance.IconManager.GetStatusIcon(StatusIconType.Damaged);
    }
}
