/*
 * Base for queued game actions: each subclass supplies a coroutine to run and a validity test, and
 * CheckObject is the shared helper most of those tests use.
 */
using System.Collections;
using UnityEngine;

public abstract class Command
{
    bool _instantExecution;

    public bool InstantExecution { get { return _instantExecution; } }

    /// <summary>
    /// Returns this so the flag can be set inline when the command is built.
    /// </summary>
    public Command WithInstantExecution()
    {
        _instantExecution = true;
        return this;
    }

    public abstract IEnumerator ExecutionRoutine();

    public abstract bool IsValid();

    /// <summary>
    /// A CellObject, or a CellObjectBehaviour resolved to its CellObject, is valid only while
    /// IsAlive, so a dead unit fails even though it is not null. Any other non-null object passes,
    /// including a behaviour whose CellObject is null. Null fails.
    /// </summary>
    public bool CheckObject(object testObject)
    {
        var cellObject = testObject as CellObject;
        var cellObjectBehaviour = testObject as CellObjectBehaviour;

        if (cellObject == null && cellObjectBehaviour != null)
        {
            cellObject = cellObjectBehaviour.CellObject;
        }

        if (cellObject != null)
        {
            return cellObject.IsAlive;
        }

        if (testObject == null)
        {
            return false;
        }

        return true;
    }
}
