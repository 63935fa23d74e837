/*
 * Defines an asset that ties one kind of election event to army, unit, structure and mine masks
 * and a vote adjustment. Callers use the Is…Event properties and RequiresArmyMask to tell which
 * kind of event it handles, then call the matching GetEventAdjustment overload. The overloads that
 * take a unit, structure or mine return SampleInteger() of the adjustment only when both the army
 * mask and that object's type mask contain its values; otherwise they return 0. The parameterless
 * overload applies no mask test.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class ElectionEventHandler : ScriptableObject
{
    /// <summary>
    /// Decides which of the classification properties below return true.
    /// </summary>
    [SerializeField]
    ElectionEventHandlerType _eventType;
    /// <summary>
    /// Every filtered overload tests this mask first, so an object whose army is not in it yields 0
    /// whatever its type mask holds.
    /// </summary>
    [SerializeField]
    [BitField(typeof(ArmyType))]
    int _armyMask;
    [SerializeField]
    [BitField(typeof(UnitType))]
    int _unitMask;
    [SerializeField]
    [BitField(typeof(StructureType))]
    int _structureMask;
    [SerializeField]
    [BitField(typeof(MineType))]
    int _mineMask;
    [SerializeField]
    AdjustmentValue _voteAdjustment;
    public ElectionEventHandlerType EventType { get { return _eventType; } }
    /// <summary>
    /// Both clearing and detonating a mine count as mine events.
    /// </summary>
    public bool IsMineEvent
    {
        get
        {
            switch (_eventType)
            {
                case ElectionEventHandlerType.OnMineCleared:
                case ElectionEventHandlerType.OnMineDetonated:
                    return true;
                default:
                    return false;
            }
        }
    }
    public bool IsStructureEvent
    {
        get
        {
            switch (_eventType)
            {
                case ElectionEventHandlerType.OnStructureDestroyed:
                    return true;
                default:
                    return false;
            }
        }
    }
    public bool IsUnitEvent
    {
        get
        {
            switch (_eventType)
            {
                case ElectionEventHandlerType.OnUnitKilled:
                case ElectionEventHandlerType.OnUnitPerformedAmbush:
                case ElectionEventHandlerType.OnUnitTakeHit:
                    return true;
                default:
                    return false;
            }
        }
    }
    /// <summary>
    /// True for structure and unit events but false for mine events, even though
    /// GetEventAdjustment(Mine) still tests _armyMask.
    /// </summary>
    public bool RequiresArmyMask
    {
        get
        {
            switch (_eventType)
            {
                case ElectionEventHandlerType.OnStructureDestroyed:
                case ElectionEventHandlerType.OnUnitKilled:
                case ElectionEventHandlerType.OnUnitTakeHit:
                case ElectionEventHandlerType.OnUnitPerformedAmbush:
                    return true;
                default:
                    return false;
            }
        }
    }
    /// <summary>
    /// Used where no unit, structure or mine is involved, so no mask is checked.
    /// </summary>
    public int GetEventAdjustment()
    {
        return _voteAdjustment.SampleInteger();
    }
    /// <summary>
    /// Both masks must pass. For example, a unit whose army is in the mask but whose unit type is
    /// outside _unitMask gives 0.
    /// </summary>
    public int GetEventAdjustment(Unit unit)
    {
        if (BitField.Contains(_armyMask, unit.Army) && BitField.Contains(_unitMask, unit.UnitType))
        {
            return _voteAdjustment.SampleInteger();
        }
        return 0;
    }
    /// <summary>
    /// Uses the same army test as for units, paired with _structureMask.
    /// </summary>
    public int GetEventAdjustment(Structure structure)
    {
        if (BitField.Contains(_armyMask, structure.Army) && BitField.Contains(_structureMask, structure.StructureType))
        {
            return _voteAdjustment.SampleInteger();
        }
        return 0;
    }
    /// <summary>
    /// Uses the same army test, paired with _mineMask.
    /// </summary>
    public int GetEventAdjustment(Mine mine)
    {
        if (BitField.Contains(_armyMask, mine.Army) && BitField.Contains(_mineMask, mine.MineType))
        {
            return _voteAdjustment.SampleInteger();
        }
        return 0;
    }
}
