/// <summary>Told when its unit's current action is interrupted.</summary>
public interface IInterruptListener
{
    void OnInterrupt();
}
