/*
 * Base for actions that need no target. Execute starts the subclass routine as a coroutine owned
 * by the CommandManager singleton, not by this component. By default the action costs no political
 * points and allows deficit spending.
 */
using System.Collections;
using UnityEngine;

public abstract class SelfTargetingUnitAction : UnitAction
{
    public virtual bool PoliticalPointsAllowDeficitSpend
    {
        get { return true; }
    }

    public virtual PoliticalPointsCause PoliticalPointsCause
    {
        get { return PoliticalPointsCause.Logistics; }
    }

    public Coroutine Execute()
    {
        return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(ExecutionRoutine());
    }

    protected abstract IEnumerator ExecutionRoutine();

    public virtual int GetPoliticalPointsCost()
    {
        return 0;
    }
}
