using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>The popup that lists objects to pick one from; an ObjectPickerButton per object calls back with the pick and closes it.</summary>
public class ObjectPickerDialog : UIManager.PopupDialog
{
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private RectTransform _buttonContainer;
    [SerializeField]
    private ObjectPickerButton _buttonPrefab;

    private ChildPool<ObjectPickerButton> _buttons;

    public void Populate(IList<SelectableObject> selectableObjects, UnityAction<SelectableObject> selectionCallback, bool showHUDWhileOpen, string title)
    {
        if (_buttons == null)
        {
            _buttons = new ChildPool<ObjectPickerButton>(_buttonContainer, _buttonPrefab.gameObject, 0);
            _buttonPrefab.gameObject.SetActive(false);
        }

        _titleText.text = title;
        _showHUDWhileOpen = showHUDWhileOpen;
        AddToQueue(); // shown first, so that the buttons wake (each makes its unit display) before they are set up

        _buttons.Clear();
        for (int i = 0; i < selectableObjects.Count; i++)
        {
            _buttons.Add().Setup(this, selectableObjects[i], selectionCallback);
        }
    }

    public override void OnShowDialog()
    {
        _isShowing = true;
        gameObject.SetActive(true);
    }

    public override void OnHideDialog()
    {
        _isShowing = false;
        gameObject.SetActive(false);
    }

    // Closing without a pick leaves the caller's picked object unset (cancelled).
    public override void OnGuardClicked()
    {
        RemoveFromQueue();
    }
}
