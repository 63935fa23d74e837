/*
 * Holds tooltip text and asks UIManager's TooltipDisplay to show it when the pointer enters and to
 * hide it when the pointer leaves, but only after the Initializer has started and a UIManager
 * exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField, TextArea]
    private string _text;

    public string Text
    {
        get { return _text; }
    }

    /// <summary>
    /// Empty text makes the display hide instead of showing a tooltip.
    /// </summary>
    public void SetText( string text )
    {
        _text = text;
    }

    public void OnPointerEnter( PointerEventData eventData )
    {
        if ( Initializer.IsStarted && UIManager.HasInstance )
        {
            UIManager.Instance.TooltipDisplay.ShowTooltip( this );
        }
    }

    public void OnPointerExit( PointerEventData eventData )
    {
        if ( Initializer.IsStarted && UIManager.HasInstance )
        {
            UIManager.Instance.TooltipDisplay.HideTooltip();
        }
    }
}
