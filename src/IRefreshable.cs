/// <summary>A part of a menu that refreshes when the menu is shown or hidden (see Menu).</summary>
public interface IRefreshable
{
    void Show();
    void Hide();
}
