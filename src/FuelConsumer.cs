/*
 * Marks a unit as consuming fuel and sets its goods type, icon text and status icon. Receiving
 * fuel also repairs a breakdown and refreshes the unit's actions.
 */
using UnityEngine;

[RequireComponent(typeof(Unit))]
public class FuelConsumer : TurnBasedGoodsConsumer
{
	public override GoodsType GoodsType
	{
		get
		{
			return GoodsType.Fuel;
		}
	}

	public override string GoodsIconText
	{
		get
		{
			return "^";
		}
	}

	public override StatusType GetStatusType()
	{
		return StatusType.Fuel;
	}

	public override Sprite GetStatusIcon()
	{
		return SingletonBehaviour<UIManager>.Instance.IconManager.GetStatusIcon(StatusIconType.NeedsFuel);
	}

	public override void RecieveGoods(GoodsType goods, int amount)
	{
		base.RecieveGoods(goods, amount);
		// This reads Health from the same object, and the attribute above requires only Unit.
		var health = GetComponent<Health>();
		health.RepairBreakdown();
		// Runs after the repair so the actions it reevaluates see the unit's repaired state.
		Unit.EvaluatePerformableActions();
	}
}
