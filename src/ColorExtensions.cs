using UnityEngine;
using UnityEngine.UI;

/// <summary>Colour helpers.</summary>
public static class ColorExtensions
{
    public static Color WithAlpha(this Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    // The colours Unity gives a new Selectable.
    public static ColorBlock WithDefaultValues(this ColorBlock colors)
    {
        colors.normalColor = Color.white;
        colors.highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
        colors.pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f);
        colors.disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f);
        colors.colorMultiplier = 1f;
        colors.fadeDuration = 0.1f;
        return colors;
    }
}
