/*
 * Base for unit info sub-displays. Subclasses receive a cell object through SetCellObject, and the
 * static helpers skip null targets.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class UnitInfoDisplayBase : MonoBehaviour, IUnitInfo
{
	public static void Enable(Behaviour behaviour, bool enabled)
	{
		if (behaviour != null)
		{
			behaviour.enabled = enabled;
		}
	}

	public static void SetSprite(Image image, Sprite sprite)
	{
		if (image != null)
		{
			// A null sprite disables the image, so SetSprite both assigns and hides.
			image.enabled = (sprite != null);
			image.sprite = sprite;
		}
	}

	public static void SetText(Text text, string textString)
	{
		if (text != null)
		{
			// Null or empty text disables the label while still assigning it.
			text.enabled = !string.IsNullOrEmpty(textString);
			text.text = textString;
		}
	}

	public abstract void SetCellObject(CellObject cellObject);
}
