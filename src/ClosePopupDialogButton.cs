/*
 * Removes its enclosing popup dialog from the queue on click, finding that dialog once in Awake
 * and caching it.
 */
using UnityEngine;
using PopupDialog = UIManager.PopupDialog;

public class ClosePopupDialogButton : ButtonBehaviour
{
    PopupDialog _dialog;


    protected override void Awake()
    {
        base.Awake();
        _dialog = GetComponentInParent<PopupDialog>();
    }

    protected override void OnClicked()
    {
        _dialog.RemoveFromQueue();
    }

}
