using System.Collections;
using UnityEngine;

[RequireComponent(typeof(GoodsTransport))]
public class DropGoodsAction : SelfTargetingUnitAction
{
    private GoodsTransport _goodsTransport;

    /// <summary>
    /// Gets whether or not this action should create and add a button for the unit to perform this action.
    /// </summary>
    public override bool ShowButton
    {
        get { return _goodsTransport != null && _goodsTransport.HasAnyStoredGoods; }
    }

    /// <summary>
    /// Called by the CellObject after it has been assigned to a cell before it happens
    /// physically in the world. This is where CellObjects can obtain references to required
    /// components implementing ICellObjectScripts and CellObjectOptions before any logic
    /// is activated.
    /// </summary>
    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _goodsTransport = GetComponent<GoodsTransport>();
    }

    /// <summary>
    /// Gets whether the action can be performed by the unit at this moment in time.
    /// </summary>
    /// <returns>A value indicating whether or not the action can be performed.</returns>
    public override bool CanBePerformedNow()
    {
        return _goodsTransport.HasAnyStoredGoods;
    }

    /// <summary>
    /// Gets the tooltip text to display when hovering over the UI button for this action.
    /// </summary>
    /// <returns>The requested text.</returns>
    public override string GetTooltipText()
    {
        return "Drop " + _goodsTransport.StoredGoodsType.ToString().ToLower();
    }

    /// <summary>
    /// The execution of the main logic of the unit action.
    /// </summary>
    /// <returns>The IEnumerator performing the execution.</returns>
    protected override IEnumerator ExecutionRoutine()
    {
        yield return SingletonBehaviour<FollowCamera>.Instance.View(transform.position, 0.5f);
        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
        {
            yield return new WaitForSeconds(0.5f);
        }
        _goodsTransport.UnstoreGoods();
    }

    public override Sprite GetIcon()
    {
        return SingletonBehaviour<UIManager>.Instance.IconManager.GetDropGoodsIcon(_goodsTransport.StoredGoodsType);
    }
}
