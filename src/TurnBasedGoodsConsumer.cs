/*
 * Base for goods a unit uses up once per turn. At turn end, a unit that is on the field and not on
 * a base cell spends one stock. If its stock is already empty, it takes a full resupply from the
 * nearest qualifying friendly resupply point, or otherwise suffers depletion damage or breakdown.
 * Subclasses supply the goods type and feedback label. Status icon, tooltip and intel-map icon
 * follow the stock level.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class TurnBasedGoodsConsumer : GoodsConsumer, ITurnListener, IIntelMapIconModifier
{
	[Tooltip("Whether or not this unit should break down when it runs out of supply. Otherwise it will be destroyed.")]
	[SerializeField]
	private bool _breakdownWhenDepleted;

	[Tooltip("Whether or not this unit will do automatic emergency resupplies from nearby resupply points.")]
	[SerializeField]
	private bool _canDoEmergencyResupply = true;

	public abstract string GoodsIconText { get; }

	/// <summary>
	/// Fixed priority used when ordering intel-map status icons.
	/// </summary>
	public int IntelStatusIconPriority => 1000;

	public void OnTurnStart()
	{
	}

	public void OnTurnEnd()
	{
		// Stored units, units without a cell and units on Base terrain skip the turn entirely.
		if (_unit.IsStored || !(_unit.Cell != null) || _unit.Cell.TerrainType == TerrainType.Base)
		{
			return;
		}
		// Depletion is only handled at the turn end after stock reaches zero, so a unit at 1
		// spends its last stock and suffers one turn later.
		if (_currentStockAmount == 0)
		{
			if (_canDoEmergencyResupply)
			{
				ResupplyPoint[] structureBehaviours = _unit.Player.GetStructureBehaviours<ResupplyPoint>();
				ResupplyPoint resupplyPoint = null;
				int nearestDistance = int.MaxValue;
				for (int i = 0; i < structureBehaviours.Length; i++)
				{
					int distance = _unit.Cell.Coordinate.DistanceTo(structureBehaviours[i].Structure.Cell.Coordinate);
					// A point qualifies when its radius is positive, the unit is within it, it has
					// rations, it is strictly nearer than the best so far (ties keep the earlier
					// one), and its emergency types include this goods type. With points at 3 and
					// 5 both in range, the one at 3 is used.
					if (structureBehaviours[i].EmergencyResupplyRadius > 0 && distance <= structureBehaviours[i].EmergencyResupplyRadius && structureBehaviours[i].HasRations && distance < nearestDistance && EnumMask.Contains(structureBehaviours[i].EmergencyResupplyTypes, GoodsType))
					{
						nearestDistance = distance;
						resupplyPoint = structureBehaviours[i];
					}
				}
				if (resupplyPoint != null)
				{
					resupplyPoint.TryFullyResupplyUnit(_unit);
				}
				else
				{
					OnRationDepletion();
				}
			}
			else
			{
				OnRationDepletion();
			}
		}
		else if (!DebugOptions.InfiniteSupplyMode)
		{
			// Stock is frozen while infinite supply debug mode is on.
			ConsumeGoods(1);
		}
	}

	private void OnRationDepletion()
	{
		// Units without health, or already broken down, get no further depletion effects.
		if (!_unit.HasHealth || _unit.Health.IsBrokenDown)
		{
			return;
		}
		UIManager.Instance.EventLog.AddMessage("Unit out of rations!", _unit.transform.position);
		if (_breakdownWhenDepleted)
		{
			// Damage is dealt only above 1 health, so this path cannot drop health to zero; the
			// unit then breaks down and its mission is cancelled.
			if (_unit.Health.CurrentHealth > 1)
			{
				CommandManager.Instance.AddCommand(new DamageCommand(_unit.Health, 1, base.Unit), _unit.Player);
			}
			CommandManager.Instance.AddCommand(new BreakDownCommand(_unit.Health), _unit.Player);
			_unit.AI.CancelCurrentMission();
		}
		else
		{
			// Without breakdown, each depleted turn end queues 1 damage.
			CommandManager.Instance.AddCommand(new DamageCommand(_unit.Health, 1, base.Unit), _unit.Player);
		}
	}

	public override void ConsumeGoods(int amount)
	{
		base.ConsumeGoods(amount);
		if (!_unit.IsStored)
		{
			UIManager.Instance.FeedbackIconDisplay.ShowFeedback($"- {amount} {GoodsIconText}", _unit.Cell);
		}
	}

	public override void RecieveGoods(GoodsType goods, int amount)
	{
		base.RecieveGoods(goods, amount);
		if (!_unit.IsStored)
		{
			// The shown amount is capped at max stock, not at the stock actually gained.
			UIManager.Instance.FeedbackIconDisplay.ShowFeedback($"+ {Mathf.Min(amount, _maxStockAmount)} {GoodsIconText}", _unit.Cell);
		}
	}

	public override void SetStockAmount(int amount)
	{
		// Clamped to 0..max; reaching zero triggers depletion at once instead of waiting for turn
		// end.
		_currentStockAmount = Mathf.Clamp(amount, 0, _maxStockAmount);
		if (_currentStockAmount == 0)
		{
			OnRationDepletion();
		}
	}

	public override StatusIconLevel GetStatusIconLevel()
	{
		// Empty gives Critical, low gives High, and anything else gives Normal.
		return (!IsGoodsEmpty) ? (IsStockLow ? StatusIconLevel.High : StatusIconLevel.Normal) : StatusIconLevel.Critical;
	}

	public override bool ShouldShowStatusIcon()
	{
		// Shown only below 2 and below max; with max 1 and stock 1, nothing is shown.
		return _currentStockAmount < 2 && _currentStockAmount < _maxStockAmount;
	}

	public override string GetStatusIconTooltip()
	{
		// A broken-down unit with breakdown enabled reads "No fuel" whatever its goods type.
		if (_unit.HasHealth && _breakdownWhenDepleted && _unit.Health.IsBrokenDown)
		{
			return "No fuel";
		}
		return ((_currentStockAmount == 0) ? "Critically low " : "Low ") + StringUtils.Titelize(GoodsType.ToString()).ToLower();
	}

	public void AppendIntelStatusIcon(List<IntelMapIconDescription> sprites, IntelMap.MapFilter mapFilter)
	{
		// Icons are added only with the Personell filter and low stock, and only for fuel or
		// rations.
		if (EnumMask.Contains(mapFilter, IntelMap.MapFilter.Personell) && IsStockLow)
		{
			if (GoodsType == GoodsType.Fuel)
			{
				sprites.Add(new IntelMapIconDescription(UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.NeedsFuel), GetStatusIconLevel()));
			}
			if (GoodsType == GoodsType.Rations)
			{
				sprites.Add(new IntelMapIconDescription(UIManager.Instance.IconManager.GetStatusIcon(StatusIconType.NeedsRations), GetStatusIconLevel()));
			}
		}
	}
}
