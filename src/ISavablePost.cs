/// <summary>A savable component told when its saved fields have been loaded.</summary>
public interface ISavablePost : ISavable
{
    void OnWasLoaded();
}
