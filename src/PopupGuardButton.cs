/// <summary>The screen-wide button behind an open popup; a click on it goes to the open popup (UIManager.OnGuardClicked).</summary>
public class PopupGuardButton : ButtonBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    protected override void OnClicked()
    {
        UIManager.Instance.OnGuardClicked();
    }
}
