/// <summary>The in-game pause menu popup (opened and closed by OpenPauseMenuButton and ClosePauseMenuButton).</summary>
public class PauseMenu : UIManager.PopupDialog
{
    public override void OnShowDialog()
    {
        _isShowing = true;
        gameObject.SetActive(true);
    }

    public override void OnHideDialog()
    {
        _isShowing = false;
        gameObject.SetActive(false);
    }

    public override void OnGuardClicked()
    {
        RemoveFromQueue();
    }
}
