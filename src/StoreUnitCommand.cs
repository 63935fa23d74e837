/*
 * Command that moves a unit into a storage and does nothing if the unit is already stored there.
 * The storage routine is started on the CommandManager, and this command waits for it to end.
 */
using System.Collections;

public class StoreUnitCommand : Command
{
    Unit _unit;
    UnitStorage _unitStorage;

    public StoreUnitCommand(Unit unit, UnitStorage unitStorage)
    {
        _unitStorage = unitStorage;
        _unit = unit;
    }

    public override bool IsValid()
    {
        return CheckObject(_unit) && CheckObject(_unitStorage);
    }

    public override IEnumerator ExecutionRoutine()
    {
        // Stored state is checked when the command runs, not in IsValid.
        if (!_unitStorage.IsUnitStored(_unit))
        {
            yield return CommandManager.Instance.StartCoroutine(_unitStorage.StoreUnitRoutine(_unit))
;
        }
    }
}
