/*
 * One stat row. Awake caches the Tooltip on this object and the first Image and Text on it or its
 * children. Setup, which needs Awake to have run, writes the value, tooltip and icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitInfoPanelStatDisplay : MonoBehaviour
{
    private Image _image;

	private Tooltip _tooltip;

	private Text _text;

	private void Awake()
	{
		this._tooltip = this.GetComponent<Tooltip>();
        this._image = base.GetComponentInChildren<Image>();
		this._text = this.GetComponentInChildren<Text>();
	}

	public void Setup(string text, string tooltip, Sprite sprite)
	{
		this._tooltip.SetText(tooltip);
		this._image.sprite = sprite;
		this._text.text = text;
	}
}
