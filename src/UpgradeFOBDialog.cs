/// <summary>The popup offering the upgrades of a forward operating base.</summary>
public class UpgradeFOBDialog : UIManager.PopupDialog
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
