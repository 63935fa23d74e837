/*
 * Tracks a unit's stock of one goods type, clamped between zero and a maximum, and reports it for
 * status icons, resupply and the intel map. The stock is set from the starting amount in
 * PostCellRegistration, and consuming, receiving and restocking adjust it after that. Subclasses
 * supply the goods type and the status icon details.
 */
using UnityEngine;

[RequireComponent(typeof(Unit))]
public abstract class GoodsConsumer : UnitBehaviour, IStatusIconDisplayer, IGoodsReciever, IGoodsStore, IIntelMapIconInfoModifier
{
	public abstract GoodsType GoodsType { get; }

	[Tooltip("The maximum number of this goods type that this unit can store at once.")]
	[MinValue(1)]
	[SerializeField]
	protected int _maxStockAmount = 5;

	[Tooltip("The number of goods of this goods type that this unit starts with in storage.")]
	[MinValue(0)]
	[SerializeField]
	protected int _startingStockAmount;

	[SerializeField]
	private bool _isVisibleInGarrison;

	[SaveValue]
	protected int _currentStockAmount;

	/// <summary>
	/// The goods type is appended to the base save name, so the saved name differs for each goods
	/// type.
	/// </summary>
	public override string SaveClassName
	{
		get
		{
			return string.Format("{0}_{1}", base.SaveClassName, GoodsType);
		}
	}

	#region Status

	public virtual int MaxGoodsAmount
	{
		get
		{
			return _maxStockAmount;
		}
	}
	public virtual int CurrentGoodsAmount
	{
		get
		{
			return _currentStockAmount;
		}
	}
	public bool IsGoodsEmpty
	{
		get
		{
			return CurrentGoodsAmount <= 0;
		}
	}
	public bool IsGoodsFull
	{
		get
		{
			// Stock counts as full only when it exactly equals the maximum; the stock changes
			// below clamp it to the maximum field.
			return CurrentGoodsAmount == MaxGoodsAmount;
		}
	}
	public virtual bool HasGoods
	{
		get
		{
			return CurrentGoodsAmount > 0;
		}
	}
	public int StockRequired
	{
		get
		{
			return MaxGoodsAmount - CurrentGoodsAmount;
		}
	}
	public float ProportionRemaining
	{
		get
		{
			// The float cast avoids integer division, so 2 of 5 gives 0.4 rather than 0.
			return (float)CurrentGoodsAmount/MaxGoodsAmount;
		}
	}
	public bool IsStockLow
	{
		get
		{
			// Stock counts as low at one or less, whatever the maximum is.
			return CurrentGoodsAmount <= 1;
		}
	}

	public abstract Sprite GetStatusIcon();
	public abstract StatusType GetStatusType();
	public abstract StatusIconLevel GetStatusIconLevel();
	public abstract bool ShouldShowStatusIcon();
	public abstract string GetStatusIconTooltip();

	public bool IsVisibleInGarrison()
	{
		return _isVisibleInGarrison;
	}

	#endregion

	public override void PostCellRegistration()
	{
		base.PostCellRegistration();

		// Full goods on startup
		_currentStockAmount = Mathf.Min(_startingStockAmount, _maxStockAmount);
	}

	public virtual void ConsumeGoods(int amount)
	{
		_currentStockAmount = Mathf.Max(0, _currentStockAmount - amount);
	}

	public virtual void RecieveGoods(GoodsType goods, int amount)
	{
		_currentStockAmount = Mathf.Min(_maxStockAmount, _currentStockAmount + amount);
	}

	public virtual void SetStockAmount(int amount)
	{
		// This changes only the starting amount, which becomes the current stock when
		// PostCellRegistration runs.
		_startingStockAmount = Mathf.Clamp(amount, 0, _maxStockAmount);
	}

	public int FullyRestock()
	{
		// Returns how much was added; with 2 of 5 in stock, it adds and returns 3.
		var restockCost = _maxStockAmount - _currentStockAmount;
		RecieveGoods(GoodsType, restockCost);
		return restockCost;
	}

	public virtual bool CanRecieveGoodsNow(GoodsType goods)
	{
		// Only this consumer's own goods type is accepted, and only while the stock is below the
		// maximum.
		if (goods != GoodsType)
		{
			return false;
		}

		return _currentStockAmount < _maxStockAmount;
	}

	public void UpdateInfo(ref string info)
	{
		if (GoodsType != GoodsType.Null)
		{
			// Shows current over maximum, such as 3/5 in half-transparent white, or in red when
			// the stock is zero.
			info = string.Format("<color=#{2}>{0}/{1}</color>", _currentStockAmount, _maxStockAmount, ColorUtility.ToHtmlStringRGBA(_currentStockAmount > 0 ? new Color(1f, 1f, 1f, 0.5f) : Color.red));
		}
	}
}
