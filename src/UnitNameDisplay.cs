/*
 * Shows a cell object's title, subtitle and rank badge, and opens a rename dialog when clicked.
 * SetCellObject finds the nearest IRenameDialog among its parents on every call, keeps the object
 * as an INamable when it is one, and redraws. OnEnable also redraws.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnitNameDisplay : UnitInfoDisplayBase, IPointerClickHandler
{
	[SerializeField]
	private Text _unitName;

	[SerializeField]
	private Text _unitType;

	[SerializeField]
	private Image _rank;

	private CellObject _cellObject;

	private INamable _namable;

	private IRenameDialog _renameDialog;
	
	private void OnEnable()
	{
		this.UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		if (this._cellObject == null)
		{
			Enable(this._unitName, false);
			Enable(this._unitType, false);
			Enable(this._rank, false);

			return;
		}

		if (this._namable == null)
		{
			// Objects that aren't INamable hide both labels but can still show a rank.
			Enable(this._unitName, false);
			Enable(this._unitType, false);
		}
		else
		{
			SetText(this._unitName, this._namable.Title);
			SetText(this._unitType, this._namable.Subtitle);
		}

		UnitPromotion unitPromotion = this._cellObject.GetComponent<UnitPromotion>();

		if (unitPromotion != null)
		{
			// The rank icon depends on both the object's army and its current rank.
			SetSprite(this._rank, SingletonBehaviour<InkPot>.Instance.GetRankIcon(this._cellObject.Army, unitPromotion.CurrentRank));
		}
		else
		{
			Enable(this._rank, false);
		}
	}

	public override void SetCellObject(CellObject cellObject)
	{
		this._renameDialog = base.GetComponentInParent<IRenameDialog>();

		this._cellObject = cellObject;
		this._namable = this._cellObject as INamable;
		this.UpdateDisplay();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Renaming needs a name label, a nameable object and a dialog found on the last
		// SetCellObject call.
		if (this._unitName != null && this._cellObject is INamable && this._renameDialog != null)
		{
			this._renameDialog.ShowRename(this._cellObject as INamable);
		}
	}
}
