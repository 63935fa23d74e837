/*
 * Moves goods between this unit's GoodsTransport and a garrison's GoodsStorage components, pairing
 * them by goods type with the unit's CollectGoodsAction components. Awake caches those components,
 * so the other methods rely on it having run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(Unit))]
public class GoodsLoader : UnitBehaviour, IGarrisonOption, ITooltip
{
    [Tooltip("The icon to display on the Option button.")]
    [SerializeField]
    private Sprite _optionIcon;

    private GoodsTransport _goodsTransport;

    /// <summary>
    /// Every CollectGoodsAction on this object, each naming a goods type the unit can collect.
    /// </summary>
    private List<CollectGoodsAction> _collectGoodsActions = new List<CollectGoodsAction>();

    private void Awake()
    {
        GetComponents(_collectGoodsActions);
        _goodsTransport = GetComponent<GoodsTransport>();
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
    }

    /// <summary>
    /// Appends each supply-point storage that holds goods and matches a collect action's type. A
    /// storage is added once per matching action, so two actions of the same type add it twice.
    /// </summary>
    private void GetGoodsIntersection(Garrison garrison, List<GoodsStorage> goodsTypes)
    {
        List<GoodsStorage> goodsStorages = new List<GoodsStorage>();
        garrison.GetComponents(goodsStorages);
        for (int i = 0; i < goodsStorages.Count; i++)
        {
            if (!goodsStorages[i].IsSupplyPoint)
            {
                continue;
            }
            for (int j = 0; j < _collectGoodsActions.Count; j++)
            {
                if (goodsStorages[i].GoodsType != _collectGoodsActions[j].GoodsType || !goodsStorages[i].HasGoods)
                {
                    continue;
                }
                goodsTypes.Add(goodsStorages[i]);
            }
        }
    }

    public Sprite GetButtonIcon()
    {
        if (_optionIcon != null)
        {
            return _optionIcon;
        }
        return null;
    }

    public bool ShouldShowButton(Garrison garrison)
    {
        return false;
    }

    public void OnGarrisonOptionButtonPressed()
    {
    }

    /// <summary>
    /// Puts one unit of the carried goods into the first listed storage of the same type, then
    /// empties the transport. With goods null, the list comes from GetGoodsIntersection, so only
    /// supply points that already hold goods qualify.
    /// </summary>
    public void TryUnstoreGoods(Garrison garrison, List<GoodsStorage> goods = null)
    {
        if (goods == null)
        {
            goods = new List<GoodsStorage>();
            GetGoodsIntersection(garrison, goods);
        }
        if (!_goodsTransport.HasAnyStoredGoods)
        {
            return;
        }
        GoodsStorage goodsStorage = goods.Find((GoodsStorage g) => _goodsTransport.StoredGoodsType == g.GoodsType);
        if (goodsStorage != null)
        {
            // A proxy receives the goods instead of the storage itself; infinite storage receives
            // nothing, yet the transport is still emptied below.
            if (!goodsStorage.InfiniteStorage && goodsStorage.HasProxyStorage)
            {
                goodsStorage.ProxyStorage.AddGoods(1);
            }
            else if (!goodsStorage.InfiniteStorage)
            {
                goodsStorage.AddGoods(1);
            }
            _goodsTransport.UnstoreGoods();
        }
    }

    /// <summary>
    /// Coroutine that shows the picker, yields each frame while it is open, then lets the collect
    /// action of the picked type take goods from that storage. An empty list or no pick changes
    /// nothing.
    /// </summary>
    private IEnumerator PickGoods(List<GoodsStorage> goods)
    {
        if (goods.Count != 0)
        {
            GoodsStorage pickedObject = null;
            UIManager.Instance.BaseDialog.ShowGoods(Unit, goods, delegate (GoodsStorage obj)
            {
                pickedObject = obj;
            });
            while (UIManager.Instance.BaseDialog.ShowingPicker)
            {
                yield return null;
            }
            if (pickedObject != null)
            {
                CollectGoodsAction collectGoodsAction = _collectGoodsActions.Find((CollectGoodsAction c) => c.GoodsType == pickedObject.GoodsType);
                collectGoodsAction.TransferGoods(pickedObject);
            }
            UIManager.Instance.BaseDialog.RefreshDialog();
        }
    }

    public string GetTooltipText()
    {
        return "LOAD GOODS";
    }
}
