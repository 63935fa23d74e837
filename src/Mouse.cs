using UnityEngine;

/// <summary>The mouse, read through UnityEngine.Input.</summary>
public static class Mouse
{
    public enum Button
    {
        Left = 0,
        Right = 1,
        Middle = 2
    }

    public static Vector2 Position
    {
        get { return Input.mousePosition; }
    }

    public static bool GetButton(Button button)
    {
        return Input.GetMouseButton((int)button);
    }

    public static bool GetButtonDown(Button button)
    {
        return Input.GetMouseButtonDown((int)button);
    }

    public static bool GetButtonUp(Button button)
    {
        return Input.GetMouseButtonUp((int)button);
    }
}
