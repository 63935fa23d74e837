/*
 * Holds the HUD's keyboard defaults as inspector-editable Key fields and turns them into an
 * InControl action set. DefaultBind must run first. It destroys any previous set, builds a fresh
 * ActionSet whose constructor creates one named PlayerAction per HUD command, then attaches each
 * Key field to its action as the default binding. GetAction then maps an Action enum value to its
 * PlayerAction through a switch, so callers can ask for input by enum value instead of by field.
 */
using System;
using InControl;
using UnityEngine;

[Serializable]
public class A11HUDActions
{
    /// <summary>
    /// Stays null until DefaultBind runs, and each later DefaultBind call replaces it, so a
    /// reference taken earlier points at a set on which Destroy has been called.
    /// </summary>
    public ActionSet actionSet { get { return _actionSet; } }

    /// <summary>
    /// Each value has a case in GetAction. A new value needs a PlayerAction field, a constructor
    /// entry, a Key field, a DefaultBind line and a switch case, or GetAction returns null for it.
    /// </summary>
    public enum Action
    {
        Pause,
        Objectives,
        IntelMap,
        CenterOnHQ,
        NextUnit,
        SkipUnit,
        PreviousUnit,
        EndTurn,
        AirstrikeAbility,
        SupplyAbility,
        DroneAbility,
        ToggleNotifications,
        UnitAction1,
        UnitAction2,
        UnitAction3,
        UnitAction4,
        UnitAction5,
        UnitAction6,
        UnitAction7,
        UnitAction8,
        UnitAction9,
        UnitAction10,
        ReturnToHQ
    }

    /// <summary>
    /// Assigned only by DefaultBind.
    /// </summary>
    private ActionSet _actionSet;

    /// <summary>
    /// These initializers are only defaults: values saved on a serialized instance override them,
    /// so editing an initializer does not change bindings already saved in scenes or prefabs.
    /// </summary>
    [Header("Left Buttons")]
    [SerializeField]
    private Key PauseBinding = Key.Escape;
    [SerializeField]
    private Key ObjectivesBinding = Key.F1;
    [SerializeField]
    private Key IntelMapBinding = Key.F2;
    [SerializeField]
    private Key CenterOnHQBinding = Key.F3;

    [Header("Unit Selection Buttons")]
    [SerializeField]
    private Key NextUnitBinding = Key.Period;
    [SerializeField]
    private Key SkipUnitBinding = Key.Space;
    [SerializeField]
    private Key PreviousUnitBinding = Key.Comma;
    [SerializeField]
    private Key EndTurnBinding = Key.Return;
    
    [Header("Ability Buttons")]
    [SerializeField]
    private Key AirstrikeAbilityBinding = Key.F5;
    [SerializeField]
    private Key SupplyAbilityBinding = Key.F6;
    [SerializeField]
    private Key DroneAbilityBinding = Key.F7;
    [SerializeField]
    private Key ToggleNotificationsBinding = Key.F8;
    
    /// <summary>
    /// Number keys 1 to 9 go to unit actions 1 to 9, and Key0 goes to the tenth unit action.
    /// </summary>
    [Header("Action Buttons")]
    [SerializeField]
    private Key UnitAction1Binding = Key.Key1;
    [SerializeField]
    private Key UnitAction2Binding = Key.Key2;
    [SerializeField]
    private Key UnitAction3Binding = Key.Key3;
    [SerializeField]
    private Key UnitAction4Binding = Key.Key4;
    [SerializeField]
    private Key UnitAction5Binding = Key.Key5;
    [SerializeField]
    private Key UnitAction6Binding = Key.Key6;
    [SerializeField]
    private Key UnitAction7Binding = Key.Key7;
    [SerializeField]
    private Key UnitAction8Binding = Key.Key8;
    [SerializeField]
    private Key UnitAction9Binding = Key.Key9;
    /// <summary>
    /// Despite the 0 in its name, this key drives the tenth unit action. DefaultBind attaches it to
    /// the UnitAction0 action, which the enum exposes as UnitAction10 and which carries the name
    /// "Unit Action 10".
    /// </summary>
    [SerializeField]
    private Key UnitAction0Binding = Key.Key0;
    [SerializeField]
    private Key ReturnToHQBinding = Key.Backspace;

    /// <summary>
    /// Derives from InControl's PlayerActionSet. Each CreatePlayerAction call in the constructor
    /// registers the action with this set, so every field below is populated once construction
    /// finishes.
    /// </summary>
    [Serializable]
    public class ActionSet : PlayerActionSet
    {
        public PlayerAction Pause;
        public PlayerAction Objectives;
        public PlayerAction IntelMap;
        public PlayerAction CenterOnHQ;
        public PlayerAction NextUnit;
        public PlayerAction SkipUnit;
        public PlayerAction PreviousUnit;
        public PlayerAction EndTurn;
        public PlayerAction AirstrikeAbility;
        public PlayerAction SupplyAbility;
        public PlayerAction DroneAbility;
        public PlayerAction ToggleNotifications;
        public PlayerAction UnitAction1;
        public PlayerAction UnitAction2;
        public PlayerAction UnitAction3;
        public PlayerAction UnitAction4;
        public PlayerAction UnitAction5;
        public PlayerAction UnitAction6;
        public PlayerAction UnitAction7;
        public PlayerAction UnitAction8;
        public PlayerAction UnitAction9;
        /// <summary>
        /// Holds the tenth unit action, not a zeroth one.
        /// </summary>
        public PlayerAction UnitAction0;
        public PlayerAction ReturnToHQ;

        /// <summary>
        /// The strings given here are the names the actions carry inside the set. The field names
        /// play no part in that.
        /// </summary>
        public ActionSet()
        {
            Pause = CreatePlayerAction("Pause");
            Objectives = CreatePlayerAction("Objectives");
            IntelMap = CreatePlayerAction("Intel Map");
            CenterOnHQ = CreatePlayerAction("Center on HQ");
            NextUnit = CreatePlayerAction("NextUnit");
            SkipUnit = CreatePlayerAction("Skip Unit");
            PreviousUnit = CreatePlayerAction("Previous Unit");
            EndTurn = CreatePlayerAction("End Turn");
            AirstrikeAbility = CreatePlayerAction("Airstrike Ability");
            SupplyAbility = CreatePlayerAction("Supply Ability");
            DroneAbility = CreatePlayerAction("Drone Ability");
            ToggleNotifications = CreatePlayerAction("Toggle Notifications");
            UnitAction1 = CreatePlayerAction("Unit Action 1");
            UnitAction2 = CreatePlayerAction("Unit Action 2");
            UnitAction3 = CreatePlayerAction("Unit Action 3");
            UnitAction4 = CreatePlayerAction("Unit Action 4");
            UnitAction5 = CreatePlayerAction("Unit Action 5");
            UnitAction6 = CreatePlayerAction("Unit Action 6");
            UnitAction7 = CreatePlayerAction("Unit Action 7");
            UnitAction8 = CreatePlayerAction("Unit Action 8");
            UnitAction9 = CreatePlayerAction("Unit Action 9");
            UnitAction0 = CreatePlayerAction("Unit Action 10");
            ReturnToHQ = CreatePlayerAction("Return to HQ");
        }
    }

    /// <summary>
    /// The old set is destroyed before a new one replaces it, so repeated calls do not leave the
    /// previous set active alongside the new one. The Key fields are read at call time, so
    /// inspector edits take effect only on the next call.
    /// </summary>
    public void DefaultBind()
    {
        if(_actionSet!=null)
        {
            _actionSet.Destroy();
        }
        _actionSet = new ActionSet();
        _actionSet.Pause.AddDefaultBinding(PauseBinding);
        _actionSet.Objectives.AddDefaultBinding(ObjectivesBinding);
        _actionSet.IntelMap.AddDefaultBinding(IntelMapBinding);
        _actionSet.CenterOnHQ.AddDefaultBinding(CenterOnHQBinding);
        _actionSet.NextUnit.AddDefaultBinding(NextUnitBinding);
        _actionSet.SkipUnit.AddDefaultBinding(SkipUnitBinding);
        _actionSet.PreviousUnit.AddDefaultBinding(PreviousUnitBinding);
        _actionSet.EndTurn.AddDefaultBinding(EndTurnBinding);
        _actionSet.AirstrikeAbility.AddDefaultBinding(AirstrikeAbilityBinding);
        _actionSet.SupplyAbility.AddDefaultBinding(SupplyAbilityBinding);
        _actionSet.DroneAbility.AddDefaultBinding(DroneAbilityBinding);
        _actionSet.ToggleNotifications.AddDefaultBinding(ToggleNotificationsBinding);
        _actionSet.UnitAction1.AddDefaultBinding(UnitAction1Binding);
        _actionSet.UnitAction2.AddDefaultBinding(UnitAction2Binding);
        _actionSet.UnitAction3.AddDefaultBinding(UnitAction3Binding);
        _actionSet.UnitAction4.AddDefaultBinding(UnitAction4Binding);
        _actionSet.UnitAction5.AddDefaultBinding(UnitAction5Binding);
        _actionSet.UnitAction6.AddDefaultBinding(UnitAction6Binding);
        _actionSet.UnitAction7.AddDefaultBinding(UnitAction7Binding);
        _actionSet.UnitAction8.AddDefaultBinding(UnitAction8Binding);
        _actionSet.UnitAction9.AddDefaultBinding(UnitAction9Binding);
        // This line binds the tenth unit action, which the enum exposes as UnitAction10.
        _actionSet.UnitAction0.AddDefaultBinding(UnitAction0Binding);
        _actionSet.ReturnToHQ.AddDefaultBinding(ReturnToHQBinding);
    }
    
    /// <summary>
    /// Reads _actionSet directly, so DefaultBind must have run first. Before that, every listed
    /// value dereferences null and throws. It returns null only for integers cast to Action that
    /// match no enum value, such as (Action)99.
    /// </summary>
    public PlayerAction GetAction(Action action)
    {
        switch (action)
        {
                case Action.Pause:
                    return _actionSet.Pause;
                case Action.Objectives:
                    return _actionSet.Objectives;
                case Action.IntelMap:
                    return _actionSet.IntelMap;
                case Action.CenterOnHQ:
                    return _actionSet.CenterOnHQ;
                case Action.NextUnit:
                    return _actionSet.NextUnit;
                case Action.SkipUnit:
                    return _actionSet.SkipUnit;
                case Action.PreviousUnit:
                    return _actionSet.PreviousUnit;
                case Action.EndTurn:
                    return _actionSet.EndTurn;
                case Action.AirstrikeAbility:
                    return _actionSet.AirstrikeAbility;
                case Action.SupplyAbility:
                    return _actionSet.SupplyAbility;
                case Action.DroneAbility:
                    return _actionSet.DroneAbility;
                case Action.ToggleNotifications:
                    return _actionSet.ToggleNotifications;
                case Action.UnitAction1:
                    return _actionSet.UnitAction1;
                case Action.UnitAction2:
                    return _actionSet.UnitAction2;
                case Action.UnitAction3:
                    return _actionSet.UnitAction3;
                case Action.UnitAction4:
                    return _actionSet.UnitAction4;
                case Action.UnitAction5:
                    return _actionSet.UnitAction5;
                case Action.UnitAction6:
                    return _actionSet.UnitAction6;
                case Action.UnitAction7:
                    return _actionSet.UnitAction7;
                case Action.UnitAction8:
                    return _actionSet.UnitAction8;
                case Action.UnitAction9:
                    return _actionSet.UnitAction9;
                // The enum's UnitAction10 maps to the field named UnitAction0.
                case Action.UnitAction10:
                    return _actionSet.UnitAction0;
                case Action.ReturnToHQ:
                    return _actionSet.ReturnToHQ;
            default:
                return null;
        }
    }
}
