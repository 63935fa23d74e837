/*
 * Lets a unit carry one kind of goods at a time, limited by an inspector-set mask of storable
 * types, and shows that cargo as a status icon. StoreGoods and UnstoreGoods update the saved type
 * and flag, then notify each IGoodsTransportListener collected in Awake. The status-icon methods
 * read the same two fields, so the icon and tooltip follow whatever was last stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class GoodsTransport : UnitBehaviour, IStatusIconDisplayer
{
    [SerializeField]
    private bool _isVisibleInGarrison;

    [SaveValue]
    private GoodsType _storedGoods;

    [SaveValue]
    private bool _hasStoredGoods;

    [Tooltip("The types of goods that this unit can be stored by this unit.")]
    [SerializeField]
    [EnumMask]
    private GoodsType _storableGoods = (GoodsType)EnumMask.Everything;

    /// <summary>
    /// Filled once in Awake, so listeners added to the hierarchy later are not notified.
    /// </summary>
    private List<IGoodsTransportListener> _storageListeners = new List<IGoodsTransportListener>();

    public GoodsType StoredGoodsType => _storedGoods;

    public bool HasAnyStoredGoods => _hasStoredGoods;

    public bool IsEmpty => !_hasStoredGoods;

    public bool IsVisibleInGarrison()
    {
        return _isVisibleInGarrison;
    }

    private void Awake()
    {
        // Collects listeners on this GameObject and its active children.
        GetComponentsInChildren(_storageListeners);
    }

    public bool CanStoreGoodsType(GoodsType goods)
    {
        return EnumMask.Contains(_storableGoods, goods);
    }

    public bool HasStoredGoods(GoodsType goods)
    {
        // The stored type means something only while the flag is set, because unstoring clears the
        // flag but keeps the old type.
        if (!_hasStoredGoods)
        {
            return false;
        }
        return _storedGoods == goods;
    }

    public void StoreGoods(GoodsType goods)
    {
        // No CanStoreGoodsType check is made here, and storing replaces whatever was held.
        _storedGoods = goods;
        _hasStoredGoods = true;
        _storageListeners.ForEach(delegate (IGoodsTransportListener s)
        {
            s.OnStoreGoods(_storedGoods);
        });
    }

    public void UnstoreGoods()
    {
        // Only the flag is cleared, so listeners receive the type that was just unloaded.
        _hasStoredGoods = false;
        _storageListeners.ForEach(delegate (IGoodsTransportListener s)
        {
            s.OnUnstoreGoods(_storedGoods);
        });
    }

    public StatusType GetStatusType()
    {
        return StatusType.Storage;
    }

    public Sprite GetStatusIcon()
    {
        if (_hasStoredGoods)
        {
            // A goods type not listed in this switch falls through and yields a null icon.
            switch (_storedGoods)
            {
                case GoodsType.Supply:
                    return UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.CarryingSupply);
                case GoodsType.Aid:
                    return UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.CarryingAid);
                case GoodsType.Ammo:
                    return UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.CarryingAmmo);
                case GoodsType.Rations:
                    return UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.CarryingRations);
                case GoodsType.Fuel:
                    return UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.CarryingFuel);
            }
        }
        return null;
    }

    public StatusIconLevel GetStatusIconLevel()
    {
        return StatusIconLevel.Normal;
    }

    public bool ShouldShowStatusIcon()
    {
        return _hasStoredGoods;
    }

    public string GetStatusIconTooltip()
    {
        // Built from _storedGoods even when nothing is held, so it names the last type carried.
        return "Carrying " + StringUtils.Titelize(_storedGoods.ToString()).ToLower();
    }
}
