using InControl;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Clicks the Button beside it when its hotkey action is pressed; the subclass resolves _key to _action.</summary>
[RequireComponent(typeof(Button))]
public abstract class ButtonHotKey<T> : MonoBehaviour
{
    [SerializeField]
    protected T _key;

    protected PlayerAction _action;

    private Button _button;

    protected virtual void Start()
    {
        _button = GetComponent<Button>();
    }

    private void Update()
    {
        if (_action != null && _button != null && _action.WasPressed && _button.isActiveAndEnabled && _button.IsInteractable())
        {
            _button.onClick.Invoke();
        }
    }
}
