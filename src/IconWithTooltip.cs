using UnityEngine;
using UnityEngine.UI;

/// <summary>An icon with a tooltip, as listed in the unit info panel.</summary>
public class IconWithTooltip : MonoBehaviour
{
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Tooltip _tooltip;

    public void Setup(Sprite sprite, string tooltip)
    {
        _image.sprite = sprite;
        _tooltip.SetText(tooltip);
    }
}
