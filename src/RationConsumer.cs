/*
 * Rations variant of the turn-based consumer, with its own icon, label and status type, which also
 * clears breakdown on resupply.
 */
using UnityEngine;

[RequireComponent(typeof(Unit))]
public class RationConsumer : TurnBasedGoodsConsumer
{
	public override GoodsType GoodsType => GoodsType.Rations;

	public override string GoodsIconText => "#";

	public override StatusType GetStatusType()
	{
		return StatusType.Rations;
	}

	public override Sprite GetStatusIcon()
	{
		return UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.NeedsRations);
	}

	public override void RecieveGoods(GoodsType goods, int amount)
	{
		base.RecieveGoods(goods, amount);
		// Runs after the base stock update, so any delivery clears a breakdown.
		GetComponent<Health>().RepairBreakdown();
	}
}
