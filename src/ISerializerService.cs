/// <summary>Stores objects under string keys (PlayerPrefsSerializer keeps them in PlayerPrefs).</summary>
public interface ISerializerService
{
    void SerializeObject<T>(string key, T obj);
    T DeserializeObject<T>(string key);
    bool KeyExists(string key);
}
