/// <summary>How a dialog stacks when shown (see DialogManager.PushDialog).</summary>
public enum DialogType
{
    Root,
    Primary,
    SinglePopup,
    MultiPopup
}
