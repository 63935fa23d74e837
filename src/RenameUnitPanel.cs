using UnityEngine;
using UnityEngine.UI;

/// <summary>The panel that renames a unit: an input field holding the name, confirmed or cancelled (CancelUnitRenameButton).</summary>
public class RenameUnitPanel : MonoBehaviour, IRenameDialog
{
    [SerializeField]
    private InputField _nameInput;
    [SerializeField]
    private Button _confirmButton;

    private INamable _namable;

    private void Awake()
    {
        _confirmButton.onClick.AddListener(Confirm);
        _nameInput.onEndEdit.AddListener(text =>
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Confirm();
            }
        });
    }

    public void ShowRename(INamable namable)
    {
        _namable = namable;
        _nameInput.text = namable.Title;
        gameObject.SetActive(true);
    }

    public void Close()
    {
        _namable = null;
        gameObject.SetActive(false);
    }

    private void Confirm()
    {
        if (_namable != null && !string.IsNullOrEmpty(_nameInput.text.Trim()))
        {
            _namable.SetTitle(_nameInput.text.Trim());
        }
        Close();
    }
}
