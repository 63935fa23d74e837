/// <summary>
/// Holds one PlayerPrefsSerializer, created in the static constructor and returned by Serializer.
/// </summary>
public static class Services
{
    private static ISerializerService _serializer;

    static Services()
    {
        _serializer = new PlayerPrefsSerializer();
    }

    public static ISerializerService Serializer
    {
        get { return _serializer; }
    }
}
