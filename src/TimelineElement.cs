/*
 * Draws one timeline slot. Populate copies a TurnData record's colours, turn number, sprites and
 * tooltip text into its child Text and Images, and Clear hides them all and empties the tooltip.
 * The turn number and the event image never show together: an event sprite hides the counter.
 * Awake must have found the child Tooltip before Clear or Populate runs.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TimelineElement : MonoBehaviour
{
    [SerializeField]
    private Text _counterText;

    [SerializeField]
    private Image _backgroundImage;

    [SerializeField]
    private Image _eventImage;

    [SerializeField]
    private Image _heartImage;

    /// <summary>
    /// The fallback sprite for the background; OnValidate fills it from the image's own sprite.
    /// </summary>
    [SerializeField]
    private Sprite _defaultBackground;

    private Tooltip _tooltip;

    public Text CounterText
    {
        get { return _counterText; }
    }

    public Image BackgroundImage
    {
        get { return _backgroundImage; }
    }

    public Image EventImage
    {
        get { return _eventImage; }
    }

    public Image HeartImage
    {
        get { return _heartImage; }
    }

    private void Awake()
    {
        _tooltip = GetComponentInChildren<Tooltip>();
    }

    public void Clear()
    {
        _counterText.gameObject.SetActive( false );
        _backgroundImage.gameObject.SetActive( false );
        _eventImage.gameObject.SetActive( false );
        _heartImage.gameObject.SetActive( false );
        _tooltip.SetText( string.Empty );
    }

    public void Populate( Timeline.TurnData turnData )
    {
        _backgroundImage.gameObject.SetActive( turnData.BackgroundSprite != null );
        _backgroundImage.color = turnData.BackgroundColor;
        _backgroundImage.sprite = turnData.BackgroundSprite ?? _defaultBackground;

        // The counter is switched on here, but SetEventSprite below hides it again when there is
        // an event sprite.
        _counterText.gameObject.SetActive( true );
        _counterText.color = turnData.FontColor;
        _counterText.text = turnData.TurnNumber.ToString();

        _eventImage.color = turnData.FontColor;
        SetEventSprite( turnData.EventSprite );
        SetHeartSprite( turnData.HeartSprite );

        UpdateTooltip( turnData );
    }

    /// <summary>
    /// Switches between the counter and the event icon: null shows the turn number, and any sprite
    /// shows the icon in its place.
    /// </summary>
    private void SetEventSprite( Sprite sprite )
    {
        _counterText.gameObject.SetActive( sprite == null );
        _eventImage.gameObject.SetActive( sprite != null );
        _eventImage.sprite = sprite;
    }

    private void SetHeartSprite( Sprite sprite )
    {
        _heartImage.gameObject.SetActive( sprite != null );
        _heartImage.sprite = sprite;
    }

    /// <summary>
    /// Builds a heading in rich-text size tags, then lets the record add its own lines.
    /// </summary>
    private void UpdateTooltip( Timeline.TurnData turnData )
    {
        var builder = new StringBuilder();
        builder.Append( "<size=32>Turn " );
        builder.Append( turnData.TurnNumber );
        builder.Append( "</size>" );
        turnData.GetNoticeText( builder );
        _tooltip.SetText( builder.ToString() );
    }

    /// <summary>
    /// Runs in the editor; it copies the image's current sprite as the default only when none is
    /// set.
    /// </summary>
    private void OnValidate()
    {
        if ( _defaultBackground == null )
        {
            _defaultBackground = _backgroundImage.sprite;
        }
    }
}
