/*
 * Shows the icon and enum name of the goods a transport-capable cell object carries. It
 * deactivates its own game object when there is no object, no GoodsTransport component or nothing
 * stored. Because SetCellObject refreshes directly, assigning a loaded transport reactivates the
 * display even while it is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitCargoDisplay : UnitInfoDisplayBase
{
	[SerializeField]
	private Image _cargoIcon;

	[SerializeField]
	private Text _cargoName;

	private CellObject _cellObject;
	
	private void OnEnable()
	{
		this.UpdateDisplay();
	}

	public override void SetCellObject(CellObject cellObject)
	{
		this._cellObject = cellObject;
		this.UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		if (this._cellObject == null)
		{
			Enable(this._cargoIcon, false);
			Enable(this._cargoName, false);

			this.gameObject.SetActive(false);
			return;
		}

		GoodsTransport goodsTransport = this._cellObject.GetComponent<GoodsTransport>();

		if (goodsTransport != null && goodsTransport.HasAnyStoredGoods)
		{
			SetSprite(this._cargoIcon, SingletonBehaviour<InkPot>.Instance.GetGoodsIcon(goodsTransport.StoredGoodsType));
			SetText(this._cargoName, goodsTransport.StoredGoodsType.ToString());
			this.gameObject.SetActive(true);
		}
		else
		{
			Enable(this._cargoIcon, false);
			Enable(this._cargoName, false);

			this.gameObject.SetActive(false);
		}
	}
}
