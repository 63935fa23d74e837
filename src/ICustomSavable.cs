/// <summary>A savable component that writes and reads its own data (SaveData.customData).</summary>
public interface ICustomSavable : ISavable
{
    string Save();
    void Load(SaveData saveData);
}
