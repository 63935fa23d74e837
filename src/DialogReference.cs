/// <summary>
/// Finds the DialogManager's dialog of type T on first access and caches it, retrying while nothing
/// is cached and a manager exists; Close and Goto act on that dialog.
/// </summary>
public struct DialogReference<T> where T : Dialog
{
    private T _dialog;

    public T Dialog
    {
        get
        {
            if (_dialog == null && SingletonBehaviour<DialogManager>.HasInstance)
            {
                _dialog = SingletonBehaviour<DialogManager>.Instance.GetDialog<T>();
            }
            return _dialog;
        }
    }

    public void Close()
    {
        Dialog.Close();
    }

    public void Goto()
    {
        Dialog.GoTo();
    }
}
