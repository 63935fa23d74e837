/*
 * Shows a cell object's goods supply and action points as two current/max readouts, each with an
 * icon. Either pair is hidden when the object lacks the matching component or, for action points,
 * a Fixed source.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitStatsDisplay : UnitInfoDisplayBase
{
	[SerializeField]
	private Image _goodsType;

	[SerializeField]
	private Text _goodsLevel;

	[SerializeField]
	private Image _actionPointsIcon;

	[SerializeField]
	private Text _actionPoints;

	/// <summary>
	/// Placeholder {0} takes the current amount and {1} the maximum, so 3 and 5 give "3/5". Any
	/// placeholder index above 1 makes string.Format throw a FormatException.
	/// </summary>
	[SerializeField]
	private string _pattern = "{0}/{1}";

	private CellObject _cellObject;
	
	public override void SetCellObject(CellObject cellObject)
	{
		this._cellObject = cellObject;
		this.UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		if (this._cellObject == null)
		{
			Enable(this._goodsLevel, false);
			Enable(this._goodsType, false);
			Enable(this._actionPoints, false);
			Enable(this._actionPointsIcon, false);
			return;
		}

		GoodsConsumer goodsConsumer = this._cellObject.GetComponent<GoodsConsumer>();
		if (goodsConsumer != null)
		{
			SetSprite(this._goodsType, SingletonBehaviour<InkPot>.Instance.GetGoodsIcon(goodsConsumer.GoodsType));
			SetText(this._goodsLevel, string.Format(this._pattern, goodsConsumer.CurrentGoodsAmount, goodsConsumer.MaxGoodsAmount));
		}
		else
		{
			Enable(this._goodsLevel, false);
			Enable(this._goodsType, false);
		}

		ActionPoints actionPoints = this._cellObject.GetComponent<ActionPoints>();
		// Action points show only when their source is Fixed, as available points over starting
		// points, for example "2/4".
		if (actionPoints != null && actionPoints.ActionPointSource == ActionPointSource.Fixed)
		{
			SetText(this._actionPoints, string.Format(this._pattern, actionPoints.AvailablePoints, actionPoints.StartingPoints));
			this._actionPointsIcon.enabled = true;
		}
		else
		{
			Enable(this._actionPoints, false);
			Enable(this._actionPointsIcon, false);
		}
	}
}
