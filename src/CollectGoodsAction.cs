using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


/// <summary>
/// Represents an action that will allow a unit to either collect or deliver goods to a structure.
/// </summary>
[RequireComponent(typeof(GoodsTransport))]
public class CollectGoodsAction : PathedUnitAction, IGarrisonOption, ITooltip
{
    #region Properties
    /// <summary>
    /// A string to uniquely describe the type of the action when saving (each CollectGoodsAction only collects that one type of goods)
    /// </summary>
    public override string SaveClassName { get { return string.Format("{0}_{1}", base.SaveClassName, _goodsType); } }
    
    /// <summary>
    /// The type of goods that this action is associated with.
    /// </summary>
    [Tooltip("The goods type that this action is responsible for, should be unique for each CollectGoodsAction on a unit.")]
    [SerializeField] GoodsType _goodsType;

    public GoodsType GoodsType { get { return _goodsType; } }
    
    /// <summary>
    /// Specifies if this action can be used if the player has insufficient political points.
    /// </summary>
    [Tooltip("Specifies if this action can be used if the player has insufficient political points.")]
    [SerializeField] private bool _politicalPointsAllowDeficitSpend = false;

    /// <summary>
    /// If enabled, then action can be performed if player has insufficient PP.
    /// </summary>
    public override bool PoliticalPointsAllowDeficitSpend { get { return _politicalPointsAllowDeficitSpend; } }

    /// <summary>
    /// The number of political points it costs the player to pick these goods.
    /// </summary>
    [Tooltip("The amount of political points it costs the player to pick these goods.")]
    [SerializeField][MinValue(0)] int _politicalPointsCost;

    /// <summary>
    /// For convience, reference the goods transport component.
    /// </summary>
    private GoodsTransport _goodsTransport;
    
    /// <summary>
    /// Gets the goods transport component for the unit.
    /// </summary>
    public GoodsTransport GoodsTransport { get { return _goodsTransport; } }

    private UnitStorage _unitStorage;

    /// <summary>
    /// Returns the unit storage for the unit.
    /// </summary>
    public UnitStorage UnitStorage
    {
        get { return _unitStorage; }
    }

    /// <summary>
    /// Gets if we should show a button for this action.
    /// </summary>
    public override bool ShowButton
    {
        get { return false; }
    }
    #endregion

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _goodsTransport = GetComponent<GoodsTransport>();
        _unitStorage = GetComponent<UnitStorage>();
    }

    /// <summary>
    /// Returns a tooltip to show for this action.
    /// </summary>
    public override string GetTooltipText()
    {
        if (_goodsType == GoodsType.Aid)
            return "Collect UN " + StringUtils.Titelize(_goodsType.ToString()).ToLower();
        else if (GoodsType == GoodsType.PublicMoney)
            return "Collect FOB " + StringUtils.Titelize(_goodsType.ToString()).ToLower();
        else
            return "Collect " + StringUtils.Titelize(_goodsType.ToString()).ToLower();
    }

    /// <summary>
    /// Gets the political point cost of executing this action.
    /// </summary>
    public override int GetPoliticalPointsCost(ITargetable target)
    {
        return _politicalPointsCost;
    } 

    /// <summary>
    /// Returns true if the action can be performed immediately.
    /// </summary>
    public override bool CanBePerformedNow()
    {
        if (_unitStorage != null)
        {
            if (!_unitStorage.IsEmpty)
                return false;
        }

        return base.CanBePerformedNow() && _goodsTransport.IsEmpty;
    }

    /// <summary>
    /// Returns true if the particular goods can be picked up at the cell (structure has a storage, and has goods).
    /// </summary>
    public override ITargetable GetTargetAtCell(Cell targetCell)
    {
        if (this.CanPerformFromAdjacentCells(targetCell) || _moveAction.CanOccupyCell(targetCell))
        {
            if (targetCell.HasStructure)
            {
                GoodsStorage goodsStorage = targetCell.Structure.GetGoodsStorage(_goodsType);
                if (goodsStorage != null && goodsStorage.HasGoods && goodsStorage.IsSupplyPoint)
                {
                    return targetCell.Structure;
                }
            }
        }
        
        return null;
    }

    protected override IEnumerator ExecutionRoutine(ITargetable target)
    {
        yield return SingletonBehaviour<FollowCamera>.Instance.View(transform.position, 0.5f);

        // Get the goods storage.
        GoodsStorage storage = null;
        if (target is Cell)
        {
            Cell targetCell = target.GetCell();
            if (targetCell.HasStructure)
            {
                storage = targetCell.Structure.GetGoodsStorage(_goodsType);
            }
        }
        else
        {
            storage = (target as CellObject).GetGoodsStorage(_goodsType);
        }

        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
        {
            yield return new WaitForSeconds(0.25f);
        }        
        
        TransferGoods(storage);
    }

    public void TransferGoods(GoodsStorage storage)
    {
        // Pick up goods.
        storage.RemoveGoods(1);
        _goodsTransport.StoreGoods(_goodsType);
    }

    #region IGarrisonOption
    /// <summary>
    /// Finds a storage that has the corresponding goods types.
    /// </summary>
    GoodsStorage GetGoodsIntersection(Garrison garrison)
    {
        List<GoodsStorage> components = new List<GoodsStorage>();
        garrison.GetComponents<GoodsStorage>(components);
        for (int i = 0; i < components.Count; i++)
        {
            if (components[i] != null)
            {
                if (components[i].IsSupplyPoint)
                {
                    if (components[i].HasGoods && components[i].GoodsType == this.GoodsType)
                    {
                        return components[i];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the icon of the goods type of this action.
    /// </summary>
    public Sprite GetButtonIcon()
    {
        return SingletonBehaviour<InkPot>.Instance.GetGoodsIcon(_goodsType);
    }

    /// <summary>
    /// Whether there is an intersection between a goods type in the storage and in the action 
    /// </summary>
    public bool ShouldShowButton(Garrison garrison)
    {
        return GetGoodsIntersection(garrison) != null;
    }

    /// <summary>
    /// Unloads the carried goods and units into the garrison, then picks up goods from it.
    /// </summary>
    public void OnGarrisonOptionButtonPressed ()
    {
        Garrison garrison = Unit.GetGarrison();

        TryUnstoreGoods(garrison);

        UnitStorage storage = GetComponent<UnitStorage>();
        if (storage != null) {
            if (storage.HasStoredUnits)
            {
                storage.TransferStoredUnits(garrison);
            }
        }

        GoodsStorage goods = GetGoodsIntersection(garrison);
        TransferGoods(goods);            

        SingletonBehaviour<UIManager>.Instance.BaseDialog.RefreshDialog();

    }

    public void TryUnstoreGoods(Garrison garrison)
    {
        GoodsStorage goods = garrison.CellObject.GetGoodsStorage(_goodsTransport.StoredGoodsType);
        if (_goodsTransport.HasAnyStoredGoods)
        {
            if (goods != null && !goods.InfiniteStorage)
            {
                if (goods.HasProxyStorage)
                {
                    goods.ProxyStorage.AddGoods(1);
                }
                else
                {
                    goods.AddGoods(1);
                }
            }

            // Remove the goods from this unit's storage.
            _goodsTransport.UnstoreGoods();
        }
    }
    #endregion
}
