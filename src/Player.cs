/*
 * Tracks what one side of the game owns (structures, units, their behaviour components and
 * detectables) and runs that side's turn as a coroutine. The Register and Deregister methods keep
 * several collections in step: flat lists, a per-type index of behaviour components, a
 * per-UnitType array, and the available-unit list used for next/previous cycling. TurnRoutine
 * moves the phase through Start, Active, End and Waiting. It runs the setup and start hooks, calls
 * OnTurnUpdate once per frame until EndTurn changes the phase, and yields on CommandManager around
 * the end hooks. Subclasses supply PlayerType and may override the virtual hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;

public abstract class Player : MonoBehaviour, ISavable
{
    /// <summary>
    /// Unlike the other fields, this and _missionTime carry SaveValue; CurrentTurn is derived from
    /// this count.
    /// </summary>
    [SaveValue]
    protected int _completedTurns;
    /// <summary>
    /// Pre-incremented in AssignMissionTime, so the first value handed out is 1 and each later call
    /// gets the next integer.
    /// </summary>
    [SaveValue]
    protected int _missionTime;

    /// <summary>
    /// Cursor into _availableUnits for next/previous cycling; RemoveAvailableUnit decrements it
    /// when an entry at or before it is removed, so it can reach -1.
    /// </summary>
    protected int _availableUnitIndex;

    protected TypeInstanceCollection<StructureBehaviour> _structureBehavioursByType =
        new TypeInstanceCollection<StructureBehaviour>();

    protected TypeInstanceCollection<UnitBehaviour> _unitBehavioursByType =
        new TypeInstanceCollection<UnitBehaviour>();

    /// <summary>
    /// One list per UnitType, indexed by the enum value cast to int; the slots start null until
    /// Awake fills them, so Awake must run before any unit is registered or queried.
    /// </summary>
    protected List<Unit>[] _unitsByType = new List<Unit>[EnumCount.UnitType];

    protected List<StructureBehaviour> _allStructureComponents = new List<StructureBehaviour>();
    protected List<Structure> _allStructures = new List<Structure>();
    protected List<UnitBehaviour> _allUnitComponents = new List<UnitBehaviour>();
    protected List<Unit> _allUnits = new List<Unit>();
    protected List<Unit> _availableUnits = new List<Unit>();
    protected List<Detectable> _detectables = new List<Detectable>();

    protected Unit _lastActiveUnit;
    protected TurnPhase _turnPhase;

    public MineEvent onMineDisarmed = new MineEvent();

    public MineEvent onMineExploded = new MineEvent();

    public StructureHitEvent onStructureTakeHit = new StructureHitEvent();

    public UnitEvent onAirstrikeKill = new UnitEvent();

    public UnitEvent onUnitHealed = new UnitEvent();

    public UnitEvent onUnitSpawned = new UnitEvent();

    public UnitEvent onUnitPerformedAmbush = new UnitEvent();

    public UnitEvent onUnitPerformedSnipe = new UnitEvent();

    public UnitHitEvent onUnitTakeHit = new UnitHitEvent();

    public UnityEvent onCommandsComplete = new UnityEvent();
    public UnityEvent onGameSetup = new UnityEvent();

    public UnityEvent onTurnSetup = new UnityEvent();
    public UnityEvent onTurnStart = new UnityEvent();

    public UnityEvent onTurnEnd = new UnityEvent();

    public UnityEvent onAvailableUnitsChanged = new UnityEvent();

    public abstract PlayerType PlayerType { get; }

    public string SaveClassName => GetType().Name;

    public int CompletedTurns => _completedTurns;

    /// <summary>
    /// One-based: with 0 completed turns this is 1. _completedTurns only increments at the very end
    /// of TurnRoutine, so the end hooks still see the number of the turn that is ending.
    /// </summary>
    public int CurrentTurn => _completedTurns + 1;

    public TurnPhase TurnPhase => _turnPhase;

    public bool IsActive => _turnPhase == TurnPhase.Active;

    public bool IsHuman => PlayerType == PlayerType.Human;

    public bool IsEnemy => PlayerType == PlayerType.Enemy;

    public bool IsNeutral => PlayerType == PlayerType.Neutral;

    public int AvailableUnitCount => _availableUnits.Count;

    /// <summary>
    /// AsReadOnly wraps the live list rather than copying it, so callers see later registrations
    /// and removals.
    /// </summary>
    public ReadOnlyCollection<Unit> AllUnits => _allUnits.AsReadOnly();

    public ReadOnlyCollection<Structure> AllStructures => _allStructures.AsReadOnly();

    public ReadOnlyCollection<Detectable> Detectables => _detectables.AsReadOnly();

    public Unit LastActiveUnit => _lastActiveUnit;

    protected virtual void Awake()
    {
        for (var unitType = 0; unitType < _unitsByType.Length; unitType++)
            _unitsByType[unitType] = new List<Unit>();
    }

    public void RegisterStructure(Structure structure)
    {
        structure.RefreshTurnListeners();
        // Every StructureBehaviour on the structure's GameObject is indexed; DeregisterStructure
        // fetches the components again, so it removes whatever components are present at that
        // time.
        StructureBehaviour[] structureComponents = structure.GetComponents<StructureBehaviour>();
        for (int i = 0; i < structureComponents.Length; i++)
        {
            _allStructureComponents.Add(structureComponents[i]);
            _structureBehavioursByType.Add(structureComponents[i]);
        }
        // There is no duplicate check: registering a structure twice lists it twice, and
        // List.Remove in DeregisterStructure drops only one entry.
        _allStructures.Add(structure);
    }

    public void DeregisterStructure(Structure structure)
    {
        StructureBehaviour[] structureComponents = structure.GetComponents<StructureBehaviour>();
        for (int i = 0; i < structureComponents.Length; i++)
        {
            _allStructureComponents.Remove(structureComponents[i]);
            _structureBehavioursByType.Remove(structureComponents[i]);
        }
        _allStructures.Remove(structure);
    }

    public void RegisterUnit(Unit unit)
    {
        _unitsByType[(int)unit.UnitType].Add(unit);
        UnitBehaviour[] unitComponents = unit.GetComponents<UnitBehaviour>();
        for (var i = 0; i < unitComponents.Length; i++)
        {
            _allUnitComponents.Add(unitComponents[i]);
            _unitBehavioursByType.Add(unitComponents[i]);
        }
        _allUnits.Add(unit);
        // Only units available at registration enter the cycling list; later availability changes
        // go through AddAvailableUnit and RemoveAvailableUnit.
        if (unit.IsAvailable)
            AddAvailableUnit(unit);
    }

    public void DeregisterUnit(Unit unit)
    {
        _unitsByType[(int)unit.UnitType].Remove(unit);
        UnitBehaviour[] unitComponents = unit.GetComponents<UnitBehaviour>();
        for (var i = 0; i < unitComponents.Length; i++)
        {
            _allUnitComponents.Remove(unitComponents[i]);
            _unitBehavioursByType.Remove(unitComponents[i]);
        }
        _allUnits.Remove(unit);
        // Does nothing if the unit was never in the available list.
        RemoveAvailableUnit(unit);
    }

    public void AssignMissionTime(out int missionTime)
    {
        // Example: with _missionTime at 4, the caller receives 5 and the stored counter is also 5.
        missionTime = ++_missionTime;
    }

    public T[] GetUnitBehaviours<T>()
        where T : UnitBehaviour
    {
        return _unitBehavioursByType.GetInstances<T>(true);
    }

    public T[] GetStructureBehaviours<T>()
        where T : StructureBehaviour
    {
        return _structureBehavioursByType.GetInstances<T>(true);
    }

    public int GetUnitBehaviourCount<T>()
        where T : UnitBehaviour
    {
        return _unitBehavioursByType.GetCount<T>(true);
    }

    public int GetStructureBehaviourCount<T>()
        where T : StructureBehaviour
    {
        return _structureBehavioursByType.GetCount<T>(true);
    }

    public T GetUnitBehaviour<T>()
        where T : UnitBehaviour
    {
        return _unitBehavioursByType.GetFirstInstance<T>(true);
    }

    public T GetStructureBehaviour<T>()
        where T : StructureBehaviour
    {
        return _structureBehavioursByType.GetFirstInstance<T>(true);
    }

    public bool HasUnitBehaviour<T>() where T : UnitBehaviour
    {
        return _unitBehavioursByType.GetFirstInstance<T>(true) != null;
    }

    public bool HasStructureBehaviour<T>() where T : StructureBehaviour
    {
        return _structureBehavioursByType.GetFirstInstance<T>(true) != null;
    }

    public void AddAvailableUnit(Unit unit)
    {
        // The Contains check keeps the list free of duplicates and raises onAvailableUnitsChanged
        // only on a real change.
        if (_availableUnits.Contains(unit)) return;
        _availableUnits.Add(unit);
        onAvailableUnitsChanged.Invoke();
    }

    public void RemoveAvailableUnit(Unit unit)
    {
        int index = _availableUnits.IndexOf(unit);
        if (index < 0) return;
        // Keeps the cursor on the same relative position. With [A,B,C] and the cursor at 1 (B),
        // removing A (index 0) moves the cursor to 0, still on B. Removing B moves it to 0 (A), so
        // the next unit is C, now at index 1. Removing C (index 2) leaves the cursor at 1.
        if (index <= _availableUnitIndex)
            _availableUnitIndex--;
        _availableUnits.Remove(unit);
        onAvailableUnitsChanged.Invoke();
    }

    public ReadOnlyCollection<Unit> GetUnitsOfType(UnitType unitType)
    {
        return _unitsByType[(int)unitType].AsReadOnly();
    }

    /// <summary>
    /// Linear scan over all units. Returns null when there are no units or all of them are stored.
    /// </summary>
    public Unit GetNearestUnit(Cell cell)
    {
        Unit nearestUnit = null;
        var nearestDistance = int.MaxValue;

        for (var i = 0; i < _allUnits.Count; i++)
        {
            if (_allUnits[i].IsStored)
                continue;

            int distance = _allUnits[i].Cell.Coordinate.DistanceTo(cell.Coordinate);
            // The comparison is strict, so on a tie in distance the unit earlier in _allUnits
            // wins.
            if (distance >= nearestDistance)
                continue;
            nearestUnit = _allUnits[i];
            nearestDistance = distance;
        }

        return nearestUnit;
    }

    /// <summary>
    /// Same nearest search over the registered behaviours of type T, measured from each behaviour's
    /// structure cell. Returns null when none are registered.
    /// </summary>
    public T GetNearestStructureBehaviour<T>(Cell cell)
        where T : StructureBehaviour
    {
        T[] structures = GetStructureBehaviours<T>();
        T nearestStructure = null;
        var nearestDistance = int.MaxValue;

        for (var i = 0; i < structures.Length; i++)
        {
            int distance = structures[i].Structure.Cell.Coordinate.DistanceTo(cell.Coordinate);
            if (distance >= nearestDistance)
                continue;
            nearestStructure = structures[i];
            nearestDistance = distance;
        }

        return nearestStructure;
    }

    public int GetUnitCount(UnitType unitType)
    {
        return _unitsByType[(int)unitType].Count;
    }

    public void RegisterDetectable(Detectable detectable)
    {
        _detectables.Add(detectable);
    }

    public void DeregisterDetectable(Detectable detectable)
    {
        _detectables.Remove(detectable);
    }

    public virtual void OnEnemyDefeated(Unit enemyUnit, ICombatAction playerCombatAction)
    {
        // The attacking unit gains a rank if it has a promotion. The defeated unit also gains one,
        // but only when its promotion allows promotion on loss.
        if (playerCombatAction.Unit.HasPromotion)
            playerCombatAction.Unit.Promotion.IncreaseRank();

        if (enemyUnit.HasPromotion && enemyUnit.Promotion.AllowPromotionOnLoss)
            enemyUnit.Promotion.IncreaseRank();
    }

    public Unit GetNextAvailableUnit()
    {
        return GetRelativeAvailableUnit(1);
    }

    public Unit GetPreviousAvailableUnit()
    {
        return GetRelativeAvailableUnit(-1);
    }

    public bool IsOpponentOf(Player otherPlayer)
    {
        return PlayerType.IsOpponentOf(otherPlayer.PlayerType);
    }

    public bool IsOpponentOf(PlayerType otherPlayerType)
    {
        return PlayerType.IsOpponentOf(otherPlayerType);
    }

    public bool IsAllyOf(Player otherPlayer)
    {
        return PlayerType.IsAllyOf(otherPlayer.PlayerType);
    }

    public bool IsAllyOf(PlayerType otherPlayerType)
    {
        return PlayerType.IsAllyOf(otherPlayerType);
    }

    public void OnCommandsComplete()
    {
        onCommandsComplete.Invoke();
    }

    public virtual void OnUnitActionCommandIssued(UnitAction action)
    {
        _lastActiveUnit = action.Unit;
    }

    public virtual void OnUnitActionCommandFinished(UnitAction action)
    {
    }

    public virtual void OnGameSetup()
    {
        onGameSetup.Invoke();
    }

    protected virtual void OnTurnSetup()
    {
        // Publishes the turn number before onTurnSetup listeners run; at this point the phase
        // still holds its value from the previous turn.
        Game.SetKeyword("turn", CurrentTurn);
        onTurnSetup.Invoke();
    }

    protected virtual void OnTurnStart()
    {
        for (var i = 0; i < _allStructures.Count; i++)
            _allStructures[i].OnTurnStart();

        for (var i = 0; i < _allUnits.Count; i++)
            _allUnits[i].OnTurnStart();

        onTurnStart.Invoke();
    }

    protected virtual void OnTurnEnd()
    {
        for (var i = 0; i < _allStructures.Count; i++)
            _allStructures[i].OnTurnEnd();

        for (var i = 0; i < _allUnits.Count; i++)
            _allUnits[i].OnTurnEnd();

        onTurnEnd.Invoke();
    }

    protected virtual void OnTurnFinalize()
    {
        SelectionManager.Instance.DeselectObject();
        SelectionManager.Instance.DeselectPlayerAbility();
    }

    protected virtual void OnTurnUpdate()
    {
    }

    public void EndTurn()
    {
        // Only a running turn can be ended; calls during End or Waiting do nothing. A call made
        // inside the start hooks sets End before the phase would become Active.
        if (_turnPhase == TurnPhase.Start || _turnPhase == TurnPhase.Active)
            _turnPhase = TurnPhase.End;
    }

    public IEnumerator TurnRoutine()
    {
        OnTurnSetup();

        _turnPhase = TurnPhase.Start;

        GameManager.Instance.OnTurnStart();
        OnTurnStart();
        // Checks the phase again so that an EndTurn issued while the start hooks ran is not
        // overwritten, which lets the update loop be skipped entirely.
        if (_turnPhase == TurnPhase.Start)
            _turnPhase = TurnPhase.Active;

        // Runs OnTurnUpdate once per frame until the phase leaves Active.
        while (IsActive)
        {
            OnTurnUpdate();
            yield return null;
        }

        // Pending commands finish before the end hooks run. The second wait after OnTurnEnd lets
        // commands queued by those hooks finish before the selection is cleared.
        yield return CommandManager.Instance.WaitForExecution();

        GameManager.Instance.OnTurnEnd();
        OnTurnEnd();

        yield return CommandManager.Instance.WaitForExecution();

        OnTurnFinalize();

        // The turn counts as completed only after finalization, and Waiting is the phase a player
        // holds between turns.
        _completedTurns++;
        _turnPhase = TurnPhase.Waiting;
    }

    private Unit GetRelativeAvailableUnit(int offset)
    {
        // With no available units there is nothing to cycle, so null is returned before the cursor
        // is touched.
        if (_availableUnits.Count == 0) return null;

        Unit selectedUnit = SelectionManager.Instance.SelectedUnit;
        // The current selection re-anchors the cursor. If the selected unit is not available,
        // IndexOf gives -1, so "next" asks for index 0.
        if (selectedUnit != null)
            _availableUnitIndex = _availableUnits.IndexOf(selectedUnit);

        return _availableUnits.GetWrapped(_availableUnitIndex + offset);
    }

    /// <summary>
    /// Concrete UnityEvent subclasses for the public events above; the hit events pass the unit or
    /// structure that was hit along with a CellObject.
    /// </summary>
    public class MineEvent : UnityEvent<Mine>
    {
    }

    public class UnitEvent : UnityEvent<Unit>
    {
    }

    public class UnitHitEvent : UnityEvent<Unit, CellObject>
    {
    }

    public class StructureHitEvent : UnityEvent<Structure, CellObject>
    {
    }
}
