/// <summary>Told by GameSettings when the graphics quality level changes.</summary>
public interface IQualityChangeListener
{
    void OnQualityLevelChanged(GameSettings.QualityLevel quality);
}
