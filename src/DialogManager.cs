/*
 * Keeps a stack of the Dialog components found under this object and decides which are visible as
 * dialogs are opened, closed and navigated back. Awake registers each child dialog by its runtime
 * type name, and Start opens the initial dialog and hides the rest, so lookups work only after
 * Awake. The end of _dialogStack is the top. PushDialog clears part of the stack according to the
 * new dialog's DialogType. ShowTopDialogs and HideTopDialogs act from the top down to the first
 * dialog whose IsPopup is false. The events fire only when IsShowing actually changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DialogManager : SingletonBehaviour<DialogManager>
{
    [SerializeField]
    private DialogReference _initialDialog;

    private Dialog[] _allDialogs;

    public DialogEvent onShowDialog = new DialogEvent();
    public DialogEvent onHideDialog = new DialogEvent();

    /// <summary>
    /// The last element is the top. A dialog appears at most once, because GoToDialog moves or
    /// trims to an existing entry instead of pushing it again.
    /// </summary>
    private List<Dialog> _dialogStack = new List<Dialog>();
    /// <summary>
    /// Keyed by GetType().Name, the concrete class name without its namespace, so only the first
    /// instance of each class is kept.
    /// </summary>
    private Dictionary<string, Dialog> _dialogRegistry = new Dictionary<string, Dialog>();

    public Dialog TopDialog
    {
        get
        {
            if (_dialogStack.Count > 0)
            {
                return _dialogStack[_dialogStack.Count - 1];
            }
            return null;
        }
    }


    public override void Awake()
    {
        base.Awake();

        // Passing true includes inactive children, so dialogs that start disabled are still
        // registered.
        _allDialogs = GetComponentsInChildren<Dialog>(true);
        foreach(var d in _allDialogs)
        {
            var typeName = d.GetType().Name;
            if (!_dialogRegistry.ContainsKey(typeName))
            {
                _dialogRegistry.Add(typeName, d);
                // Only registered dialogs are repositioned and initialized; duplicates are left
                // untouched.
                d.transform.localPosition = Vector3.zero;
                d.Initialize();
            }
            else
            {
                Debug.LogWarning(string.Format("Found multiple instances of {0} in {1}", typeName, name));
            }
        }
    }

    private void Start()
    {
        foreach(var d in _allDialogs)
        {
            // Only the dialog matching _initialDialog is pushed. Each other dialog is hidden,
            // which raises onHideDialog only for those that were showing.
            if(d == _initialDialog.Dialog)
            {
                GoToDialog(d);
            }
            else
            {
                HideDialog(d);
            }
        }
    }

    public void CloseDialog(Dialog dialog)
    {
        // A dialog closed while hidden under another layer leaves the current view alone; only a
        // visible one causes the layer beneath to be re-shown.
        bool showTopDialogs = dialog.IsShowing;

        if(showTopDialogs)
        {
            HideDialog(dialog);
        }

        // Removes the dialog from any position in the stack, not only the top.
        _dialogStack.Remove(dialog);

        if (TopDialog == null)
            return;

        if(showTopDialogs)
        {
            ShowTopDialogs();
        }
    }

    public T GetDialog<T>() where T : Dialog
    {
        return GetDialog(typeof(T).Name) as T;
    }

    public bool TryGetDialog<T>(out T dialog) where T : Dialog
    {
        Dialog found;
        // Unlike GetDialog<T>, this never throws: an unknown name, or an entry that is not a T,
        // yields false.
        dialog = _dialogRegistry.TryGetValue(typeof(T).Name, out found) ? found as T : null;
        return dialog != null;
    }

    public Dialog GetDialog(DialogReference dialogReference)
    {
        return GetDialog(dialogReference.TypeName);
    }

    public void GoBackDialog(Dialog dialog)
    {
        // If dialog is in the stack, everything above it is popped so the next call pops dialog
        // itself; otherwise only the current top is popped.
        if(_dialogStack.Contains(dialog))
        {
            while(TopDialog != dialog)
            {
                PopDialog();
            }
        }

        GoBackDialog();
    }

    public void GoBackDialog()
    {
        PopDialog();
        // Backing out of the last dialog reopens the initial dialog instead of leaving the stack
        // empty.
        if(TopDialog == null)
        {
            GoToDialog(_initialDialog.Dialog);
        }

        ShowTopDialogs();
    }

    public void GoToDialog(Dialog dialog)
    {
        if(_dialogStack.Contains(dialog))
        {
            // A multi popup already open moves to the top, and dialogs above it stay. Any other
            // dialog has everything above it popped.
            if(dialog.IsMultiPopup)
            {
                _dialogStack.Remove(dialog);
                PushDialog(dialog);
            }
            else
            {
                while (TopDialog != dialog)
                {
                    PopDialog();
                }

                ShowTopDialogs();
            }
        }
        else
        {
            PushDialog(dialog);
        }
    }

    private Dialog GetDialog(string typeName)
    {
        Dialog dialog;
        if (_dialogRegistry.TryGetValue(typeName, out dialog))
        {
            // Destroyed Unity objects compare equal to null, so this catches a registered dialog
            // destroyed after Awake.
            if (dialog == null)
                throw new UnityException(string.Format("{0} has been removed from {1}", typeName, name));

            return dialog;
        }

        throw new UnityException(string.Format("{0} is not amoung the children found in {1}", typeName, name));
    }

    private void HideDialog(Dialog dialog)
    {
        if (dialog.IsShowing)
        {
            dialog.OnHide();
            onHideDialog.Invoke(dialog);
        }
    }

    private void HideTopDialogs()
    {
        int i = _dialogStack.Count;
        while (--i >= 0)
        {
            var dialog = _dialogStack[i];
            HideDialog(dialog);

            if (!dialog.IsPopup)
                return;
        }
    }

    private void PopDialog()
    {
        var dialog = TopDialog;

        if(dialog != null)
        {
            HideDialog(dialog);
            _dialogStack.Remove(dialog);
        }
    }

    private void PushDialog(Dialog dialog)
    {
        // MultiPopup stacks over the current entries. SinglePopup first pops popups at the top.
        // Primary also hides, without removing, the dialog left beneath them. Root pops the whole
        // stack.
        switch (dialog.DialogType)
        {
            case DialogType.MultiPopup:
                break;
            case DialogType.SinglePopup:
                RemoveTopPopups();
                break;
            case DialogType.Primary:
                RemoveTopPopups();
                HideTopDialogs();
                break;
            case DialogType.Root:
                RemoveAllDialogs();
                break;
        }

        _dialogStack.Add(dialog);
        ShowDialog(dialog);
    }

    private void RemoveAllDialogs()
    {
        while (_dialogStack.Count > 0)
        {
            PopDialog();
        }
    }

    private void RemoveTopPopups()
    {
        // The count is checked first so TopDialog is never null when IsPopup is read.
        while (_dialogStack.Count > 0 && TopDialog.IsPopup)
        {
            PopDialog();
        }
    }

    private void ShowDialog(Dialog dialog)
    {
        if (!dialog.IsShowing)
        {
            dialog.OnShow();
            onShowDialog.Invoke(dialog);
        }
    }

    private void ShowTopDialogs()
    {
        // Example: for stack [Main, Shop, PopA], if PopA's IsPopup is true and Shop's is false,
        // PopA and Shop are shown and Main keeps its state.
        int i = _dialogStack.Count;
        while(--i >= 0)
        {
            var dialog = _dialogStack[i];
            ShowDialog(dialog);
            
            if(!dialog.IsPopup)
                return;
        }
    }
}
