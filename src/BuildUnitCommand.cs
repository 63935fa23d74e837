/*
 * Command that spawns a unit prefab at a cell for either a trainer or a builder, then notifies
 * whichever one produced it. Only one of the two producer fields is set, depending on which
 * constructor is used.
 */
using System.Collections;
using UnityEngine;

public class BuildUnitCommand : Command
{
    GameObject _unitPrefab;
    Cell _cell;
    UnitTrainer _unitTrainer;
    UnitBuilder _unitBuilder;

    public BuildUnitCommand(GameObject unitPrefab, Cell cell, UnitBuilder unitBuilder)
    {
        _unitPrefab = unitPrefab;
        _cell = cell;
        _unitBuilder = unitBuilder;
    }

    public BuildUnitCommand(GameObject unitPrefab, Cell cell, UnitTrainer unitTrainer)
    {
        _unitTrainer = unitTrainer;
        _unitPrefab = unitPrefab;
        _cell = cell;
    }

    public override bool IsValid()
    {
        // CheckObject returns false for a null field, so the producer that was not set fails its
        // check and the other one must pass.
        return CheckObject(_unitPrefab) && (CheckObject(_unitTrainer) || CheckObject(_unitBuilder));
    }

    public override IEnumerator ExecutionRoutine()
    {
        if (CommandManager.Instance.InstantExecution == false)
        {
        }

        Unit unit = GameObject.Instantiate(_unitPrefab, _cell.Position, Quaternion.identity).GetComponent<Unit>();
        unit.name = _unitPrefab.name;

        // Runs before the trainer or dialog are notified, so they receive a unit that has already
        // had OnBuilt called.
        unit.OnBuilt();

        if (_unitTrainer != null)
        {
            _unitTrainer.OnTrainingCompleted(unit);
            UIManager.Instance.BaseDialog.RefreshDialog();
        }

        if (_unitBuilder != null && UIManager.Instance.BaseDialog.IsShowing)
        {
            // Waits one frame before telling the base dialog about a built unit, and only does so
            // when that dialog is showing.
            yield return null;
            UIManager.Instance.BaseDialog.OnUnitBuilt(unit);
        }
    }

    public override string ToString()
    {
        return "BuildUnitCommand (" + _unitPrefab.name + ")";
    }
}
