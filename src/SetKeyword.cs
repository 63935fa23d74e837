/*
 * Serializable helper that writes a value to a named game keyword only when its enabled flag is
 * set; the constructor supplies the default key.
 */
using System;
using UnityEngine;

[Serializable]
public class SetKeyword
{
    [SerializeField] private bool _setKeyword;
    [SerializeField] private string _key;

    public SetKeyword(string key)
    {
        _key = key;
    }
    
    public void TrySet(string value)
    {
        if (_setKeyword)
        {
            Game.SetKeyword(_key, value);
        }
    }

    public void TrySet(int value)
    {
        if (_setKeyword)
        {
            Game.SetKeyword(_key, value);
        }
    }

    public void TrySet(float value)
    {
        if (_setKeyword)
        {
            Game.SetKeyword(_key, value);
        }
    }
}
