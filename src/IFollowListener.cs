/// <summary>Told when its unit starts and stops following another unit.</summary>
public interface IFollowListener
{
    void OnEnterFollow();
    void OnExitFollow();
}
