using UnityEngine;
using UnityEngine.UI;

/// <summary>Base of the UI toggles: finds its Toggle and calls OnValueChanged when it flips.</summary>
[RequireComponent(typeof(Toggle))]
public abstract class ToggleBehaviour : MonoBehaviour
{
    protected Toggle _toggle;

    public Toggle Toggle
    {
        get
        {
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }
            return _toggle;
        }
    }

    protected virtual void Awake()
    {
        Toggle.onValueChanged.AddListener(OnValueChanged);
    }

    protected abstract void OnValueChanged(bool value);
}
