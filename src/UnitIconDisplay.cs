/*
 * Shows a cell object's army flag, icon and an injured marker, and opens the unit info panel when
 * clicked. SetCellObject looks up the nearest IUnitInfoPanel among its parents on every call. It
 * then stores the object both as a cell object and as an icon source, and redraws.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnitIconDisplay : UnitInfoDisplayBase, IPointerClickHandler
{
	[SerializeField]
	private Image _flag;

	[SerializeField]
	private Image _icon;

	[SerializeField]
	private Image _injured;

	[SerializeField]
	private bool _usePortrait;

	private CellObject _cellObject;

	private IIconable _iconable;

    private IUnitInfoPanel _unitInfoPanel;

	public override void SetCellObject(CellObject cellObject)
	{
        this._unitInfoPanel = base.GetComponentInParent<IUnitInfoPanel>();

		this._cellObject = cellObject;
		this._iconable = cellObject;
		this.UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		if (this._cellObject == null)
		{
			Enable(this._injured, false);
			Enable(this._flag, false);
			Enable(this._icon, false);

			return;
		}

		Health health = this._cellObject.GetComponent<Health>();

		// The injured marker shows only when the object has a Health component that reports
		// damage.
		Enable(this._injured, health != null && health.IsDamaged);

		Unit unit = this._cellObject as Unit;

		if (unit != null)
		{
			// Units take their flag from the scenario's army modifier for their unit type and
			// army. Other cell objects use their own army directly.
			SetSprite(this._flag, SingletonBehaviour<InkPot>.Instance.GetArmyFlag(SingletonBehaviour<Scenario>.Instance.GetArmyModifier(unit.UnitType, unit.Army)));
		}
		else
		{
			SetSprite(this._flag, SingletonBehaviour<InkPot>.Instance.GetArmyFlag(this._cellObject.Army));
		}

		if (this._iconable != null)
		{
			// The serialized flag picks the portrait icon over the full icon.
			SetSprite(this._icon, this._usePortrait ? this._iconable.PortraitIcon : this._iconable.FullIcon);
		}
		else
		{
			Enable(this._icon, false);
		}
	}

	private void OnEnabled()
	{
		this.UpdateDisplay();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		Debug.Log(this._cellObject is Unit && this._unitInfoPanel != null);

		// Only units open the panel, and only when a panel was found on the last SetCellObject
		// call.
		if (this._cellObject is Unit && this._unitInfoPanel != null)
		{
			this._unitInfoPanel.ShowUnitInfoPanel(this._cellObject as Unit);
		}
	}
}
