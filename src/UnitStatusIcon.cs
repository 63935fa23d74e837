/*
 * Shows one status icon for a unit, supplied by an IStatusIconDisplayer. Setup must come before
 * Refresh or IsVisible, since both read the unit. Refresh works out visibility and, when the icon
 * is visible, updates its sprite, level colour and tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitStatusIcon : MonoBehaviour
{
	private Image _iconImage;

	private IStatusIconDisplayer _iconDisplayer;

	private bool _visible;

	private Unit _unit;

	private Tooltip _tooltip;

	private RectTransform _rectTransform;

	public bool IsVisible
	{
		// Also checks that the unit is alive now, so a unit that has died since the last Refresh
		// reads as not visible.
		get { return this._visible && this._unit.IsAlive; }
	}

	public RectTransform rectTransform
	{
		get { return this._rectTransform; }
	}

	private void Awake()
	{
		this._rectTransform = this.transform as RectTransform;
		this._iconImage = this.GetComponent<Image>();
		this._tooltip = this.GetComponent<Tooltip>();
	}

	public void Setup(Unit unit, IStatusIconDisplayer statusIconDisplayer)
	{
		this._iconDisplayer = statusIconDisplayer;
		this._unit = unit;
	}

	public void Refresh()
	{
		// Visible only when the displayer asks for it and the unit isn't stored. The unit must
		// also either lack a detectable component or have been detected by the human player.
		this._visible = this._iconDisplayer.ShouldShowStatusIcon() && !this._unit.IsStored && (!this._unit.HasDetectable || this._unit.Detectable.IsDetectedBy(SingletonBehaviour<PlayerManager>.Instance.HumanPlayer));

		// A hidden icon keeps its previous sprite, colour and tooltip.
		if (this._visible)
		{
			this._iconImage.sprite = this._iconDisplayer.GetStatusIcon();
			this._iconImage.color = SingletonBehaviour<UIManager>.Instance.StatusIconDisplay.GetIconColour(this._iconDisplayer.GetStatusIconLevel());
			this._tooltip.SetText(this._iconDisplayer.GetStatusIconTooltip());
		}

		this._iconImage.enabled = this._visible;
	}
}
