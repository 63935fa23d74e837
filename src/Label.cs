/*
 * Positions a UI label by its anchors and sets its text and color, using the RectTransform and
 * first child Text cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class Label : MonoBehaviour
{
	private RectTransform _rectTransform;
	private Text _text;

	public RectTransform rectTransform => _rectTransform;

	private void Awake()
	{
		_rectTransform = GetComponent<RectTransform>();
		_text = GetComponentInChildren<Text>();
	}

	public void SetPosition(Vector2 normalizedPosition)
	{
		// Putting both anchors on one normalized point pins the label there. For example, (0.5, 1)
		// places it at the parent's top center.
		_rectTransform.anchorMin = _rectTransform.anchorMax = normalizedPosition;
	}

	public void SetLabel(string label, Color color)
	{
		name = string.Format("Label - {0}", label);
		_text.text = label;
		_text.color = color;
	}
}
