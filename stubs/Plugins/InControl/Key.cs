// Stand-in for InControl's Key enum: the keyboard keys the game binds, each mapped to a UnityEngine.KeyCode.
using UnityEngine;

namespace InControl
{
    public enum Key
    {
        Escape,
        F1,
        F2,
        F3,
        F5,
        F6,
        F7,
        F8,
        Period,
        Space,
        Comma,
        Return,
        Backspace,
        Key0,
        Key1,
        Key2,
        Key3,
        Key4,
        Key5,
        Key6,
        Key7,
        Key8,
        Key9
    }

    internal static class KeyExtensions
    {
        public static KeyCode ToKeyCode(this Key key)
        {
            switch (key)
            {
                case Key.Escape: return KeyCode.Escape;
                case Key.F1: return KeyCode.F1;
                case Key.F2: return KeyCode.F2;
                case Key.F3: return KeyCode.F3;
                case Key.F5: return KeyCode.F5;
                case Key.F6: return KeyCode.F6;
                case Key.F7: return KeyCode.F7;
                case Key.F8: return KeyCode.F8;
                case Key.Period: return KeyCode.Period;
                case Key.Space: return KeyCode.Space;
                case Key.Comma: return KeyCode.Comma;
                case Key.Return: return KeyCode.Return;
                case Key.Backspace: return KeyCode.Backspace;
                case Key.Key0: return KeyCode.Alpha0;
                case Key.Key1: return KeyCode.Alpha1;
                case Key.Key2: return KeyCode.Alpha2;
                case Key.Key3: return KeyCode.Alpha3;
                case Key.Key4: return KeyCode.Alpha4;
                case Key.Key5: return KeyCode.Alpha5;
                case Key.Key6: return KeyCode.Alpha6;
                case Key.Key7: return KeyCode.Alpha7;
                case Key.Key8: return KeyCode.Alpha8;
                case Key.Key9: return KeyCode.Alpha9;
                default: return KeyCode.None;
            }
        }
    }
}
