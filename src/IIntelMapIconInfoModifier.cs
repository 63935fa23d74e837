/// <summary>Adds to the info text of its object's intel map icon.</summary>
public interface IIntelMapIconInfoModifier
{
    void UpdateInfo(ref string info);
}
