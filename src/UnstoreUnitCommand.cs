/*
 * Command that releases a stored unit from a storage into a given cell and does nothing if the
 * unit is not stored. The release routine runs on the CommandManager while this command waits for
 * it. IsValid checks the unit and storage but not the cell.
 */
using System.Collections;

public class UnstoreUnitCommand : Command
{
    Unit _unit;
    UnitStorage _unitStorage;
    Cell _cell;

    public UnstoreUnitCommand(Unit unit, UnitStorage unitStorage, Cell cell)
    {
        _unitStorage = unitStorage;
        _unit = unit;
        _cell = cell;
    }

    public override bool IsValid()
    {
        return CheckObject(_unit) && CheckObject(_unitStorage);
    }

    public override IEnumerator ExecutionRoutine()
    {
        if (_unitStorage.IsUnitStored(_unit))
        {
            yield return CommandManager.Instance.StartCoroutine(_unitStorage.UnstoreUnitRoutine(_unit, _cell));
        }
    }
}
