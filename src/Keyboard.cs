using UnityEngine;

/// <summary>The keyboard, read through UnityEngine.Input.</summary>
public static class Keyboard
{
    public static bool GetKey(KeyCode key)
    {
        return Input.GetKey(key);
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return Input.GetKeyDown(key);
    }
}
