using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>The intel map popup: the rendered map with an icon for every visible IntelMapIcon, filtered by MapFilter, and the timeline.</summary>
public class IntelMap : UIManager.PopupDialog, IIntelMapListener
{
    public enum MapFilter
    {
        Personell,
        Logistics,
        Civil
    }

    public class ShowStateEvent : UnityEvent<bool> { }

    // Margin around the grid shown on the map, in world units: x left, y below, z right, w above.
    public static readonly Vector4 Buffer = new Vector4(15.0f, 15.0f, 15.0f, 15.0f);

    [SerializeField]
    private Timeline _timeline;
    [SerializeField]
    private RawImage _mapImage;
    [SerializeField]
    private AspectRatioFitter _mapAspectFitter;
    [SerializeField]
    private RectTransform _iconContainer;
    [SerializeField]
    private IntelMapIconDisplay _iconPrefab;
    [SerializeField, EnumMask]
    private MapFilter _mapFilters = (MapFilter)EnumMask.Everything;

    public ShowStateEvent onShowStateChanged = new ShowStateEvent();

    private List<IntelMapIcon> _icons = new List<IntelMapIcon>();
    private ChildPool<IntelMapIconDisplay> _iconDisplays;
    private bool _isDirty;

    public Timeline Timeline
    {
        get { return _timeline; }
    }

    public MapFilter MapFilters
    {
        get { return _mapFilters; }
    }

    public void RegisterIcon(IntelMapIcon icon)
    {
        if (!_icons.Contains(icon))
        {
            _icons.Add(icon);
            MarkDirty();
        }
    }

    public void DeregisterIcon(IntelMapIcon icon)
    {
        if (_icons.Remove(icon))
        {
            MarkDirty();
        }
    }

    public void MarkDirty()
    {
        _isDirty = true;
    }

    public void SetIntelMapTexture(Texture2D texture, float aspect)
    {
        _mapImage.texture = texture;
        if (_mapAspectFitter != null)
        {
            _mapAspectFitter.aspectRatio = aspect;
        }
    }

    public override void OnShowDialog()
    {
        _isShowing = true;
        gameObject.SetActive(true);
        RefreshIcons();
        onShowStateChanged.Invoke(true);
    }

    public override void OnHideDialog()
    {
        _isShowing = false;
        gameObject.SetActive(false);
        onShowStateChanged.Invoke(false);
    }

    public override void OnGuardClicked()
    {
        RemoveFromQueue();
    }

    private void LateUpdate()
    {
        if (_isDirty && _isShowing)
        {
            RefreshIcons();
        }
    }

    private bool IsShownInFilters(IntelMapIcon icon)
    {
        int filters = (int)_mapFilters;
        return (icon.ShowInFilter == 0 || (icon.ShowInFilter & filters) != 0) && (icon.HideInFilter & filters) == 0;
    }

    // Places a display for every visible icon at its spot on the map.
    private void RefreshIcons()
    {
        _isDirty = false;
        if (_iconDisplays == null)
        {
            _iconDisplays = new ChildPool<IntelMapIconDisplay>(_iconContainer, _iconPrefab.gameObject, 0);
            _iconPrefab.gameObject.SetActive(false);
        }

        _icons.RemoveAll(icon => icon == null);
        _iconDisplays.Clear();
        if (!CellManager.HasInstance)
        {
            return;
        }

        for (int i = 0; i < _icons.Count; i++)
        {
            IntelMapIcon icon = _icons[i];
            if (!icon.IsVisible() || !IsShownInFilters(icon))
            {
                continue;
            }

            IntelMapIconDisplay display = _iconDisplays.Add();
            Vector2 position = CellManager.Instance.GetNormalizedBufferedPosition(icon.GetDisplayCoordinate());
            display.RectTransform.anchorMin = position;
            display.RectTransform.anchorMax = position;
            display.RectTransform.anchoredPosition = Vector2.zero;
            display.SetIcon(icon, Color.white);
        }
    }
}
