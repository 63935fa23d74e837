/*
 * Implements ISerializerService on Unity's PlayerPrefs. Objects become JSON via JsonUtility, then
 * UTF-8 bytes, then Base64, stored as a string under the key; DeserializeObject reverses those
 * steps.
 */
using System;
using System.Text;
using UnityEngine;

public class PlayerPrefsSerializer : ISerializerService
{
    public void SerializeObject<T>(string key, T obj)
    {
        string jsoned = JsonUtility.ToJson(obj);

        byte[] toEncodeAsBytes = UTF8Encoding.UTF8.GetBytes(jsoned);

        string encoded = Convert.ToBase64String(toEncodeAsBytes);

        PlayerPrefs.SetString(key, encoded);
    }

    public T DeserializeObject<T>(string key)
    {
        string encoded = PlayerPrefs.GetString(key);

        // PlayerPrefs returns an empty string for a missing key, so absent and empty entries both
        // give default(T) with a warning.
        if (string.IsNullOrEmpty(encoded))
        {
            Debug.LogWarningFormat("Couldn't deserialise key from PlayerPrefs: {0}", key);
            return default(T);
        }

        try
        {
            byte[] decodedAsBytes = Convert.FromBase64String(encoded);

            string decoded = UTF8Encoding.UTF8.GetString(decodedAsBytes);

            return JsonUtility.FromJson<T>(decoded);
        }
        catch (Exception caughtException)
        {
            Debug.LogFormat("Deserialization error: {0}", caughtException.Message);
        }

        return default(T);
    }

    public bool KeyExists(string key)
    {
        return PlayerPrefs.HasKey(key);
    }
}
