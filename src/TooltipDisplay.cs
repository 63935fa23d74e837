/*
 * Drives the single on-screen tooltip panel. The show methods set the text, anchor the panel to
 * the mouse or to the viewport position of a world point, and then reveal it either at once or
 * after a half-second coroutine that positions it again first. Each new show or hide stops the
 * pending coroutine. A left or right mouse press hides the panel in LateUpdate.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TooltipDisplay : MonoBehaviour
{
    private Image _backgroundImage;

    private Text _text;
    private Coroutine _showRoutine;
    private Canvas _canvas;
    private Camera _camera;
    private bool _worldSpace;
    private Vector3 _worldPosition;

    private void Awake()
    {
        // The first Image found among the children is the panel; the Text search includes inactive
        // objects, since the panel starts hidden.
        _backgroundImage = GetComponentInChildren<Image>();
        _text = GetComponentInChildren<Text>( true );
        _canvas = GetComponentInParent<Canvas>();
        _camera = Camera.main;
    }

    private void Start()
    {
        _backgroundImage.gameObject.SetActive( false );
    }

    private void LateUpdate()
    {
        if ( Mouse.GetButtonDown( Mouse.Button.Left ) || Mouse.GetButtonDown( Mouse.Button.Right ) )
        {
            HideTooltip();
        }
    }

    private IEnumerator ShowRoutine()
    {
        // The panel is positioned again after the delay, so a UI tooltip follows where the mouse
        // is when it appears.
        yield return new WaitForSeconds( 0.5f );

        Position();
        _backgroundImage.gameObject.SetActive( true );
    }

    public void ShowTooltip( Tooltip tooltip, bool instant = false )
    {
        // RectTransform targets follow the mouse; all other targets project their world position
        // through the main camera.
        if ( tooltip.transform as RectTransform )
        {
            ShowTooltip( tooltip.Text, instant );
        }
        else
        {
            ShowWorldSpaceTooltip( tooltip.Text, tooltip.transform.position, instant );
        }
    }

    public void ShowTooltip( string text, bool instant = false )
    {
        if ( string.IsNullOrEmpty( text ) )
        {
            HideTooltip();
            return;
        }

        _worldSpace = false;

        _text.text = text;
        Position();
        SetTooltip( instant );
    }

    private void Position()
    {
        if ( _worldSpace )
        {
            PositionWorld();
        }
        else
        {
            PositionUI();
        }
    }

    private void PositionUI()
    {
        // The mouse position as a fraction of the screen: (960, 540) on a 1920x1080 screen gives
        // (0.5, 0.5).
        var percentage = new Vector3( Mouse.Position.x / Screen.width, Mouse.Position.y / Screen.height );
        _backgroundImage.rectTransform.anchorMax = _backgroundImage.rectTransform.anchorMin = percentage;

        // Above 30% of the height the panel hangs below the cursor from its top-left corner,
        // offset 20 pixels divided by the canvas scale factor; lower down it grows upward from the
        // cursor.
        if ( percentage.y > 0.3f )
        {
            _backgroundImage.rectTransform.pivot = new Vector2( 0.0f, 1.0f );
            _backgroundImage.rectTransform.anchoredPosition = new Vector2( 0.0f, -20.0f ) / _canvas.scaleFactor;
        }
        else
        {
            _backgroundImage.rectTransform.pivot = new Vector2( 0.0f, 0.0f );
            _backgroundImage.rectTransform.anchoredPosition = Vector2.zero;
        }
    }

    private void PositionWorld()
    {
        // The viewport coordinates, from 0 to 1, serve directly as the anchor fraction.
        var percentage = _camera.WorldToViewportPoint( _worldPosition );
        _backgroundImage.rectTransform.anchorMax = _backgroundImage.rectTransform.anchorMin = percentage;
        _backgroundImage.rectTransform.pivot = new Vector2( 0.0f, 0.0f );
        _backgroundImage.rectTransform.anchoredPosition = Vector2.zero;
    }

    public void ShowWorldSpaceTooltip( string text, Vector3 worldPosition, bool instant = false )
    {
        if ( string.IsNullOrEmpty( text ) )
        {
            HideTooltip();
            return;
        }

        _worldSpace = true;
        _worldPosition = worldPosition;

        _text.text = text;
        Position();
        SetTooltip( instant );
    }

    private void SetTooltip( bool instant )
    {
        // Stops an earlier delayed reveal, so only the latest show call can reveal the panel.
        if ( _showRoutine != null )
        {
            StopCoroutine( _showRoutine );
        }

        if ( instant)
        {
            _backgroundImage.gameObject.SetActive( true );
        }
        else
        {
            _showRoutine = StartCoroutine( ShowRoutine() );
        }
    }

    public void HideTooltip()
    {
        if ( _showRoutine != null )
        {
            StopCoroutine( _showRoutine );
        }

        // Also resets the world-space state, so the next Position call uses the mouse again.
        _text.text = string.Empty;

        _worldPosition = Vector3.zero;
        _worldSpace = false;
    
        _backgroundImage.gameObject.SetActive( false );
    }
}
