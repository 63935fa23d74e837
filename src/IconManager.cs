using System.Collections.Generic;
using UnityEngine;

/// <summary>The UI's sprites: status icons, unit info icons, goods drop icons and the hearts-and-minds icons.</summary>
public class IconManager : MonoBehaviour
{
    [SerializeField, EnumIndexed(typeof(StatusIconType))]
    private List<Sprite> _statusIcons = new List<Sprite>();
    [SerializeField, EnumIndexed(typeof(UnitInfoIconType))]
    private List<Sprite> _unitInfoIcons = new List<Sprite>();
    [SerializeField, EnumIndexed(typeof(GoodsType))]
    private List<Sprite> _dropGoodsIcons = new List<Sprite>();
    [SerializeField]
    private Sprite _heartsAndMindsGainIcon;
    [SerializeField]
    private Sprite _heartsAndMindsLossIcon;
    [SerializeField]
    private Sprite _heartsAndMindsEqualIcon;
    [SerializeField]
    private Sprite _visitVillageIcon;

    public Sprite GetStatusIcon(StatusIconType iconType)
    {
        return _statusIcons[(int)iconType];
    }

    public Sprite GetUnitInfoIcon(UnitInfoIconType iconType)
    {
        return _unitInfoIcons[(int)iconType];
    }

    public Sprite GetDropGoodsIcon(GoodsType goodsType)
    {
        return _dropGoodsIcons[(int)goodsType];
    }

    public Sprite GetHeartsAndMindsGainIcon()
    {
        return _heartsAndMindsGainIcon;
    }

    public Sprite GetHeartsAndMindsLossIcon()
    {
        return _heartsAndMindsLossIcon;
    }

    public Sprite GetHeartsAndMindsEqualIcon()
    {
        return _heartsAndMindsEqualIcon;
    }

    public Sprite GetVisitVillageIcon()
    {
        return _visitVillageIcon;
    }
}
