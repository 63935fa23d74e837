/*
 * Abstract base for a unit's AI, holding its current mission and a mission time counter.
 * Subclasses supply StartMission, ContinueRoutine and save/load. Continue runs ContinueRoutine as
 * a coroutine on the owning player object. SavableMission stores missions as a list of action
 * names paired with hex targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Unit))]
public abstract class UnitAI : UnitBehaviour, ICustomSavable
{
    protected UnitMission _currentMission;
    protected int _missionTime = 0;

    public abstract void StartMission(UnitMission mission);

    protected abstract IEnumerator ContinueRoutine();

    public bool HasMission
    {
        get
        {
            return _currentMission != null;
        }
    }

    /// <summary>
    /// Dereferences the mission directly, so it throws when there is none; check HasMission first.
    /// </summary>
    public UnitMission.MissionStatus CurrentMissionStatus
    {
        get
        {
            return _currentMission.Status;
        }
    }

    public UnitMission CurrentMission
    {
        get
        {
            return _currentMission;
        }
    }

    public int MissionTime
    {
        get
        {
            return _missionTime;
        }
    }

    /// <summary>
    /// The coroutine is started on the player, so its lifetime follows the player object rather
    /// than this component; _unit must already be set by cell registration.
    /// </summary>
    public Coroutine Continue()
    {
        return _unit.Player.StartCoroutine(ContinueRoutine());
    }

    /// <summary>
    /// Does nothing when there is no mission; otherwise it cancels the mission and clears it, so
    /// HasMission turns false.
    /// </summary>
    public virtual void CancelCurrentMission()
    {
        if (_currentMission != null)
        {
            _currentMission.CancelMission();
            _currentMission = null;
        }
    }

    public abstract string Save();

    public abstract void Load(SaveData saveData);

    [System.Serializable]
    public class SavableMissionCommand
    {
        /// <summary>
        /// Name of the action to run for this command.
        /// </summary>
        public string action;
        public HexCoordinate target;
    }

    // "serializable so Unity Hotloading doesnt break"
    [System.Serializable]
    public class SavableMission
    {
        [SerializeField]
        List<SavableMissionCommand> _commands;

        public SavableMission()
        {
            _commands = new List<SavableMissionCommand>();
        }

        public List<SavableMissionCommand> Commands
        {
            get
            {
                return _commands;
            }
        }

        public void Add(SavableMissionCommand command)
        {
            // Recreates the list if it is null, so Add works even when the constructor's list is
            // absent.
            if (_commands == null)
            {
                _commands = new List<SavableMissionCommand>();
            }
            _commands.Add(command);
        }
    }
}
