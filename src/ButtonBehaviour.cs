using UnityEngine;
using UnityEngine.UI;

/// <summary>Base of the UI buttons: finds its Button, label and tooltip and calls OnClicked on a click.</summary>
[RequireComponent(typeof(Button))]
public abstract class ButtonBehaviour : MonoBehaviour
{
    protected Button _button;
    protected Text _text;
    protected Tooltip _tooltip;

    public Button Button
    {
        get
        {
            if (_button == null)
            {
                GetReferences();
            }
            return _button;
        }
    }

    protected virtual void Awake()
    {
        GetReferences();
        _button.onClick.AddListener(OnClicked);
    }

    protected void GetReferences()
    {
        _button = GetComponent<Button>();
        _text = GetComponentInChildren<Text>(true);
        _tooltip = GetComponentInChildren<Tooltip>(true);
    }

    protected abstract void OnClicked();
}
