/*
 * Command that shrinks a unit or structure to nothing over half a second and then removes it from
 * play. When the command manager runs instantly, the animation is skipped and the object is
 * removed at once. Validity is checked against the GameObject, not the cell object.
 */
using UnityEngine;
using System.Collections;

public class DisappearCommand : Command
{
    GameObject _gameObject;
    CellObject _cellObject;

    public DisappearCommand(Unit unit)
    {
        _cellObject = unit;
        _gameObject = unit.gameObject;
    }

    public DisappearCommand(Structure structure)
    {
        _cellObject = structure;
        _gameObject = structure.gameObject;
    }

    public override bool IsValid()
    {
        return CheckObject(_gameObject);
    }

    public override IEnumerator ExecutionRoutine()
    {
        if (CommandManager.Instance.InstantExecution == false)
        {
            Duration duration = new Duration(0.5f);

            while (!duration.HasElapsed)
            {
                // The scale follows ProportionRemaining from 1 down toward 0 and replaces whatever
                // local scale the object had.
                _gameObject.transform.localScale = new Vector3(duration.ProportionRemaining, duration.ProportionRemaining, duration.ProportionRemaining);
                yield return null;
            }
        }

        _cellObject.Remove();

        // Waits one more frame after the removal before the command finishes.
        yield return null;
    }
}
