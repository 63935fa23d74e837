/*
 * Keeps on-screen status icons over registered units. RegisterUnit makes one hidden icon for each
 * IStatusIconDisplayer component on a unit whose status type passes the filter, and stores the
 * icons per unit in the shared dictionary. DeregisterUnit destroys a unit's icons and removes its
 * entry. Each FixedUpdate refreshes every icon and shows only the visible ones in a horizontal row
 * anchored at the unit's viewport position, with spacing and size set by camera zoom.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatusIconDisplay : MonoBehaviour
{
    [SerializeField]
    private FloatRange _iconSpacingRange;
    [SerializeField]
    private float _iconOffset;
    [SerializeField]
    private GameObject _statusIconPrefab;
    [SerializeField]
    private AnimationCurve _iconZoomScale = AnimationCurve.Linear( 0.0f, 1.0f, 1.0f, 1.0f );
    [SerializeField, BitField( typeof( StatusType ) )]
    private int _filter = BitField.Everything;

    private Dictionary<Unit, UnitStatusIcon[]> _statusIcons = new Dictionary<Unit, UnitStatusIcon[]>();

    public void RegisterUnit( Unit unit )
    {
        var displayers = new List<IStatusIconDisplayer>();
        unit.GetComponents( displayers );
        if ( displayers.Count > 0 )
        {
            // Drops displayers whose status type bit is not set in the filter mask, so this list
            // can become empty and the unit then gets an empty icon array.
            displayers.RemoveAll( i => !BitField.Contains( _filter, (int)i.GetStatusType() ) );

            var icons = new UnitStatusIcon[displayers.Count];
            for ( var i = 0; i < icons.Length; i++ )
            {
                var icon = Instantiate( _statusIconPrefab ).GetComponent<UnitStatusIcon>();
                icon.transform.SetParent( transform, false );
                icon.transform.localScale = Vector3.one;
                icon.Setup( unit, displayers[i] );
                // Icons start hidden; FixedUpdate turns on only those reporting IsVisible.
                icon.gameObject.SetActive( false );

                icons[i] = icon;
            }

            // Dictionary.Add throws if this unit is already registered. A unit with no displayer
            // components gets no entry, so DeregisterUnit ignores it.
            _statusIcons.Add( unit, icons );
        }
    }

    public void DeregisterUnit( Unit unit )
    {
        UnitStatusIcon[] icons;
        if ( _statusIcons.TryGetValue( unit, out icons ) )
        {
            for ( var i = 0; i < icons.Length; i++ )
            {
                Destroy( icons[i].gameObject );
            }

            _statusIcons.Remove( unit );
        }
    }

    public Color GetIconColour( StatusIconLevel level )
    {
        return InkPot.Instance.GetStatusColor( level );
    }

    private void FixedUpdate()
    {
        if ( !GameCamera.HasInstance )
        {
            return;
        }

        // Spacing between icons will change if the camera is zoomed out/in
        // towards the unit.
        var iconSpacing = _iconSpacingRange.GetValue( 1.0f - GameCamera.Instance.ProportionZoomed );

        foreach ( var unitIcons in _statusIcons )
        {
            var unit = unitIcons.Key;
            var iconArray = unitIcons.Value;
            var validIconCount = 0;

            for ( var b = 0; b < iconArray.Length; b++ )
            {
                iconArray[b].Refresh();
                if ( iconArray[b].IsVisible )
                {
                    validIconCount++;
                }
            }

            var validIndex = 0;
            var iconScale = _iconZoomScale.Evaluate( GameCamera.Instance.ProportionZoomed );
            // With 3 visible icons and spacing 20, this is 15, so the icons sit at -15, 5 and 25
            // before scaling.
            var totalIconOffset = validIconCount * iconSpacing * 0.25f;

            for ( var i = 0; i < iconArray.Length; i++ )
            {
                if ( iconArray[i].IsVisible )
                {
                    var rt = iconArray[i].rectTransform;

                    var pos =
                        GameCamera.Instance.MainCamera.WorldToViewportPoint( unit.VisualOrigin );
                    iconArray[i].rectTransform.anchorMax = pos;
                    rt.anchorMin = pos;

                    // The icon is 30 units square, scaled by the zoom curve, which by default is 1
                    // at every zoom.
                    iconArray[i].rectTransform.sizeDelta = Vector2.one * 30 * iconScale;
                    iconArray[i].rectTransform.anchoredPosition =
                        Vector2.right * ( ( validIndex * iconSpacing ) - totalIconOffset ) * iconScale;
                    iconArray[i].gameObject.SetActive( true );

                    validIndex++;
                }
                else
                {
                    iconArray[i].gameObject.SetActive( false );
                }
            }
        }
    }
}
