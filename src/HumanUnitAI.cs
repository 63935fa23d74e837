/*
 * Runs a unit's mission one turn at a time, interrupts the unit when a newly seen enemy object of
 * a chosen type is detected, and saves or restores the mission as JSON. ContinueRoutine runs the
 * next turn while the mission status is Normal and drops the mission once the status changes.
 * StartMission and Load both go through SetMission, which also takes a mission time from the
 * player. Save keeps each command's action class name and, for targeted commands, the target cell
 * coordinate; Load rebuilds the commands by finding actions on this GameObject by that name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(Detectable))]
public class HumanUnitAI : UnitAI, IDetectorListener, IBreakdownListener
{
    [Tooltip("Whether or not this unit is considered a \"soft target\" by the enemy AI. Enemy units will attack soft targets as soon as they detect them.")]
    [SerializeField]
    private bool _isSoftTarget;

    [SerializeField]
    [BitField(typeof(CellObjectType))]
    private int _interruptOnDetectionMask = BitField.Everything;

    public bool IsSoftTarget => _isSoftTarget;

    protected override IEnumerator ContinueRoutine()
    {
        if (_currentMission != null && _currentMission.Status == UnitMission.MissionStatus.Normal)
        {
            yield return _currentMission.ExecuteNextTurn();
        }
        // The status is checked again after the turn because ExecuteNextTurn may change it; any
        // status other than Normal clears the mission so it is not run again.
        if (_currentMission != null && _currentMission.Status != UnitMission.MissionStatus.Normal)
        {
            _currentMission = null;
        }
    }

    public void SetMission(UnitMission mission)
    {
        _currentMission = mission;
        // The player writes a new mission time into _missionTime each time a mission is set,
        // including after Load.
        Unit.Player.AssignMissionTime(out _missionTime);
    }

    public override void StartMission(UnitMission mission)
    {
        SetMission(mission);
        // Unlike SetMission alone, this starts running the mission at once.
        Continue();
    }

    public void OnMyDetectorIsDetectingCellObject(CellObject cellObject, bool wasPreviouslyDetectedByPlayer, bool wasPreviouslyDetectedByMyDetector)
    {
        // Interrupts only when the player as a whole had not seen the object before, not when
        // another of the player's detectors already had, and only for enemy objects now detected
        // whose type is in the mask.
        if (!wasPreviouslyDetectedByPlayer && cellObject.Player.IsEnemy && cellObject.Detectable.IsDetectedBy(_unit.Player) && BitField.Contains(_interruptOnDetectionMask, cellObject.CellObjectType))
        {
            _unit.InterruptAction();
            SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage(cellObject.name + " detected!", cellObject.transform.position);
        }
    }

    public void OnBreakdown()
    {
        // Only when the scenario enables this spawn is the enemy player asked to send infantry
        // toward the broken-down unit.
        if (SingletonBehaviour<Scenario>.Instance.EnableTalibanSpawn)
        {
            (SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer as A11EnemyPlayer).SendTalibanInfantryToAttackVehicle(_unit);
        }
    }

    public override string Save()
    {
        if (_currentMission == null)
        {
            return null;
        }
        SavableMission savableMission = new SavableMission();
        List<Command> commandList = _currentMission.CommandList;
        for (int i = 0; i < commandList.Count; i++)
        {
            // Command types other than these two are left out of the save.
            if (commandList[i] is SelfTargetingUnitActionCommand)
            {
                SelfTargetingUnitActionCommand selfTargetingUnitActionCommand = commandList[i] as SelfTargetingUnitActionCommand;
                SavableMissionCommand savableMissionCommand = new SavableMissionCommand();
                savableMissionCommand.action = selfTargetingUnitActionCommand.UnitAction.SaveClassName;
                savableMission.Add(savableMissionCommand);
            }
            else if (commandList[i] is TargetableUnitActionCommand)
            {
                TargetableUnitActionCommand targetableUnitActionCommand = commandList[i] as TargetableUnitActionCommand;
                // Targeted commands with no target or no target cell are skipped, so a loaded
                // mission can be shorter than the one saved.
                if (targetableUnitActionCommand.Target != null && targetableUnitActionCommand.Target.GetCell() != null)
                {
                    SavableMissionCommand savableMissionCommand2 = new SavableMissionCommand();
                    savableMissionCommand2.action = targetableUnitActionCommand.UnitAction.SaveClassName;
                    savableMissionCommand2.target = targetableUnitActionCommand.Target.GetCell().Coordinate;
                    savableMission.Add(savableMissionCommand2);
                }
            }
        }
        return JsonUtility.ToJson(savableMission);
    }

    public override void Load(SaveData saveData)
    {
        SavableMission savableMission = JsonUtility.FromJson<SavableMission>(saveData.customData);
        if (savableMission == null)
        {
            return;
        }
        UnitMission unitMission = new UnitMission(_unit);
        foreach (SavableMissionCommand command in savableMission.Commands)
        {
            // Found by SaveClassName; an action that is neither targetable nor self-targeting is
            // skipped.
            UnitAction action = SaveController.FindAction(base.gameObject, command.action);
            if (action is TargetableUnitAction)
            {
                unitMission.AddCommand(new TargetableUnitActionCommand(action as TargetableUnitAction, SingletonBehaviour<CellManager>.Instance.GetCellAtPosition(command.target)));
            }
            else if (action is SelfTargetingUnitAction)
            {
                unitMission.AddCommand(new SelfTargetingUnitActionCommand(action as SelfTargetingUnitAction));
            }
        }
        // SetMission rather than StartMission, so a loaded mission waits for the next Continue
        // instead of running at once.
        SetMission(unitMission);
    }
}
