using UnityEngine;
using UnityEngine.UI;

/// <summary>A button of the unit action bar: shows a unit action's icon and tooltip, selects the action when clicked, hotkeyed by its slot.</summary>
public class UnitActionButton : ButtonBehaviour
{
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private GameObject _selectedHighlight;

    private UnitAction _action;
    private HudButtonHotkey _hotkey;

    protected override void Awake()
    {
        base.Awake();
        _hotkey = GetComponent<HudButtonHotkey>();
    }

    public void SetAction(UnitAction action, int slot)
    {
        gameObject.SetActive(true);
        if (_tooltip == null)
        {
            // Added while the bar is hidden (a popup is open): not awake yet.
            GetReferences();
            _hotkey = GetComponent<HudButtonHotkey>();
        }
        _action = action;
        _icon.sprite = action.GetIcon();
        _tooltip.SetText(action.GetTooltipText());
        transform.SetSiblingIndex(slot);

        if (_hotkey != null)
        {
            // The Return to HQ order answers its own key; past the tenth slot the others have none.
            _hotkey.enabled = slot < 10 || action is MoveToHQAction;
            if (_hotkey.enabled)
            {
                _hotkey.SetKey(action is MoveToHQAction ? A11HUDActions.Action.ReturnToHQ : A11HUDActions.Action.UnitAction1 + slot);
            }
        }
    }

    public void OnSelected()
    {
        _selectedHighlight.SetActive(true);
    }

    public void OnDeselected()
    {
        _selectedHighlight.SetActive(false);
    }

    protected override void OnClicked()
    {
        if (SelectionManager.Instance.SelectedUnitAction == _action)
        {
            SelectionManager.Instance.DeselectUnitAction();
        }
        else
        {
            SelectionManager.Instance.SelectUnitAction(_action);
        }
    }
}
