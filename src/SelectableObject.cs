using System.Collections.Generic;
using UnityEngine;
using Retro;

/// <summary>
/// A component that calls OnSelected/OnDeselected when this object is selected/deselected.
/// </summary>
public class SelectableObject : MonoBehaviour, ICellObjectLifetime
{
    [SerializeField]
    [SoundPrototype]
    private string _onSelectSound;

    private SoundFactoryHandle _selectHandle;

    [Tooltip("Defines the behaviour when a cell with multiple selectable objects is clicked.\n\nIf one object has a higher priorty than the others it will always be selected. Otherwise the ObjectPicker dialog will be shown.")]
    [SerializeField]
    private SelectionPriority _selectionPriority = SelectionPriority.Normal;

    /// <summary>
    /// Gets the <see cref="SelectionPriority"/> which defines behaviour when a cell with multiple selectable objects is clicked.
    /// If one object has a higher priorty than the others it will always be selected. Otherwise the ObjectPicker dialog will be shown.
    /// </summary>
    public SelectionPriority SelectionPriorty => _selectionPriority;


    [Tooltip("Whether or not to show the SelectedObjectDisplay in the bottom left corner when this object is selected.")]
    [SerializeField]
    private bool _showUIPanel = true;
    private List<ISelectable> _selectables = new List<ISelectable>();

    /// <summary>
    /// Tells this object and all its ISelectable children that they are selected.
    /// </summary>
    public void OnSelected()
    {
        // Children are collected lazily on first selection and cached; a cache that stays empty is
        // refilled on every selection, and children added later are never picked up.
        if (_selectables.Count == 0)
        {
            GetComponentsInChildren(_selectables);
        }

        for (int i = 0; i < _selectables.Count; i++)
        {
            _selectables[i].OnSelected();
        }

        if (_showUIPanel)
        {
            UIManager.Instance.SelectedObjectDisplay.Show(this);
        }
        GameCamera.Instance.StrategyCamera.PanTo(this.transform.position);

        // The "soundWait" key must match the StopAll in OnDeselected, so a quick deselect cancels
        // the delayed sound before it starts.
        RetroTween.Single(this, "soundWait")
            .Wait(1)
            .Action((o) =>
            {
                // The loop starts silent and fades up to full volume over 0.5.
                _selectHandle = SoundFactory.Prefetch(_onSelectSound)
                                            .SetTransform(transform, Vector3.zero)
                                            .PlayLoop()
                                            .SetVolume(0f)
                                            .Fade(1f, 0.5f, SoundFactorySilenceBehaviour.Pause);
            });
    }

    /// <summary>
    /// Tells this object and all its ISelectable children that they are deselected.
    /// </summary>
    public void OnDeselected()
    {
        for (int i = 0; i < _selectables.Count; i++)
        {
            _selectables[i].OnDeselected();
        }

        UIManager.Instance.SelectedObjectDisplay.Hide();
        RetroTween.Instance.StopAll(this, "soundWait");

        // The handle is null until the delayed action has run once.
        if (_selectHandle != null && _selectHandle.IsValid())
        {
            // The sound is unparented before its fade-out so it no longer follows this object's
            // transform.
            _selectHandle.instance.transform.SetParent(null);
            _selectHandle.Fade(0f, 0.5f, SoundFactorySilenceBehaviour.Pause);
        }
    }

    /// <inheritdoc />
    public void OnRemove()
    {
        // SelectionManager is only touched while the Game still exists.
        if (Game.Exists && SelectionManager.Instance.SelectedObject == this)
        {
            SelectionManager.Instance.DeselectObject();
        }
    }
}
