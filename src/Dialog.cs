using UnityEngine;

/// <summary>A menu screen that DialogManager shows, hides and stacks by its DialogType.</summary>
public abstract class Dialog : MonoBehaviour
{
    [SerializeField]
    private DialogType _dialogType = DialogType.Primary;

    private bool _isShowing;

    public DialogType DialogType
    {
        get { return _dialogType; }
    }

    public bool IsPopup
    {
        get { return _dialogType == DialogType.SinglePopup || _dialogType == DialogType.MultiPopup; }
    }

    public bool IsMultiPopup
    {
        get { return _dialogType == DialogType.MultiPopup; }
    }

    public bool IsShowing
    {
        get { return _isShowing; }
    }

    // A dialog left active in the scene stays hidden until DialogManager shows it.
    protected virtual void Awake()
    {
        if (!_isShowing)
        {
            gameObject.SetActive(false);
        }
    }

    // Called once by DialogManager when it registers the dialog.
    public virtual void Initialize()
    {
    }

    public virtual void OnShow()
    {
        _isShowing = true;
        gameObject.SetActive(true);
    }

    public virtual void OnHide()
    {
        _isShowing = false;
        gameObject.SetActive(false);
    }

    public void Close()
    {
        SingletonBehaviour<DialogManager>.Instance.CloseDialog(this);
    }

    public void GoTo()
    {
        SingletonBehaviour<DialogManager>.Instance.GoToDialog(this);
    }
}
