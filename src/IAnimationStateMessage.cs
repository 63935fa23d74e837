/// <summary>A component told, by name, of events of its animator's states (e.g. "LandExit").</summary>
public interface IAnimationStateMessage
{
    void OnMechanimEvent(string eventName);
}
