/*
 * A reusable asset of colours, a font and gradient settings. Apply pushes these onto whichever of
 * Image, Button, ToggleButtonBehaviour, Toggle, button label Text and UIGradient the target
 * GameObject carries. Any component that is absent is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStyleDefinition : ScriptableObject {
	[SerializeField] Font _textFont;

	[Header ("Gradient")]
	[SerializeField] UIGradient.Direction  _direction;
	[SerializeField] UIGradient.Space      _space;
	[SerializeField] UIGradient.BlendMode  _blendMode;
	[SerializeField] bool                  _dynamicUpdate;

	[Header ("Image")]
	[SerializeField] Color _imageColour = Color.white;

	[Header ("Button")]
	[SerializeField] ColorBlock _buttonColours = new ColorBlock().WithDefaultValues();
	[Header ("Toggle Button")]
	[SerializeField] ColorBlock _toggledButtonColours = new ColorBlock().WithDefaultValues();

	[Header ("Button Text")]
	[SerializeField] Color _textColour = Color.white;
	[SerializeField] Gradient _gradient = new Gradient();

	public void Apply (GameObject gameObject) {
		var image = gameObject.GetComponent<Image>();
		if (image != null) {
			image.color = _imageColour;
		}

		var toggleButton = gameObject.GetComponent<ToggleButtonBehaviour>();
		var button = gameObject.GetComponent<Button>();
		var toggle = gameObject.GetComponent<Toggle>();

		// A ToggleButtonBehaviour takes precedence: its Button gets the normal colours and it also
		// receives the toggled-on colours. A plain Button gets only the normal colours.
		if (toggleButton != null) {
			toggleButton.GetComponent<Button>().colors = _buttonColours;
			toggleButton.SetToggledOnColours(_toggledButtonColours);
		} else if (button != null) {
			button.colors = _buttonColours;
		}

		// Only a Button's first Text, found on itself or its children, takes the label colour and
		// font.
		if (button != null) {
			var text = button.GetComponentInChildren<Text>();
			if (text != null) {
				text.color = _textColour;
				text.font = _textFont;
			}
		}

		// A Toggle uses the toggled colour set, not the normal button colours.
		if (toggle != null) {
			toggle.colors = _toggledButtonColours;
		}

		var gradient = gameObject.GetComponent<UIGradient>();
		if (gradient != null) {
			gradient.Setup(_direction, _space, _blendMode, _gradient, _dynamicUpdate);
		}
	}
}
