using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>Makes a Button act as an on/off toggle, using its own colours while toggled on (see UIStyleDefinition).</summary>
[RequireComponent(typeof(Button))]
public class ToggleButtonBehaviour : MonoBehaviour
{
    public class ToggledEvent : UnityEvent<bool> { }

    [SerializeField]
    private bool _isOn;
    [SerializeField]
    private ColorBlock _toggledOnColours = new ColorBlock().WithDefaultValues();

    public ToggledEvent onToggled = new ToggledEvent();

    private Button _button;
    private ColorBlock _toggledOffColours;

    public bool IsOn
    {
        get { return _isOn; }
        set
        {
            _isOn = value;
            ApplyColours();
            onToggled.Invoke(_isOn);
        }
    }

    private void Awake()
    {
        _button = GetComponent<Button>();
        _toggledOffColours = _button.colors;
        _button.onClick.AddListener(() => IsOn = !IsOn);
        ApplyColours();
    }

    public void SetToggledOnColours(ColorBlock colours)
    {
        _toggledOnColours = colours;
        if (_button != null && !_isOn)
        {
            _toggledOffColours = _button.colors;
        }
        ApplyColours();
    }

    private void ApplyColours()
    {
        if (_button != null)
        {
            _button.colors = _isOn ? _toggledOnColours : _toggledOffColours;
        }
    }
}
