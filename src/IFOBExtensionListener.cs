/// <summary>Told when its FOB extension is attached to a forward operating base.</summary>
public interface IFOBExtensionListener
{
    void OnAttachToFOB(ForwardOperatingBase fob);
}
