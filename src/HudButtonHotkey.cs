using UnityEngine;

public class HudButtonHotkey : ButtonHotKey<A11HUDActions.Action>
{
    protected override void Start()
    {
        _action = HotkeyManager.Instance.GetPlayerAction(_key);
        base.Start();
    }

    /// <summary>
    /// Used to initialize HudButtonHotkey values.
    /// Cannot use awake for this because HotkeyManager may not be awake yet.
    /// </summary>
    public void SetKey(A11HUDActions.Action action)
    {
        _key = action;
        _action = HotkeyManager.Instance.GetPlayerAction(_key);
        base.Start();
    }

}
