/// <summary>Shows or hides an object, fading unless immediate; IsRunning while it fades.</summary>
public interface IVisibilityAnimator
{
    bool IsRunning { get; }
    void SetVisibility(bool visible, bool immediate);
}
