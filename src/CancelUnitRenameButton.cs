/*
 * Closes the enclosing rename panel when clicked; the panel is located once in Awake and cached.
 */
using UnityEngine;

public class CancelUnitRenameButton : ButtonBehaviour
{
    RenameUnitPanel _renameUnitDialog;


    protected override void Awake()
    {
        base.Awake();
        _renameUnitDialog = GetComponentInParent<RenameUnitPanel>();
    }

    protected override void OnClicked()
    {
        _renameUnitDialog.Close();
    }

}
