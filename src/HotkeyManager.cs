/*
 * Singleton holding the serialized HUD key bindings. Awake builds their action set, and
 * GetPlayerAction looks up an action by enum value.
 */
using InControl;
using UnityEngine;

public class HotkeyManager : SingletonBehaviour<HotkeyManager>
{
    [SerializeField]
    private A11HUDActions _hudActions;

    public A11HUDActions HudActions
    {
        get { return _hudActions; }
    }

    public override void Awake()
    {
        base.Awake();
        _hudActions.DefaultBind();
    }

    public PlayerAction GetPlayerAction(A11HUDActions.Action action)
    {
        return _hudActions.GetAction(action);
    }
}
