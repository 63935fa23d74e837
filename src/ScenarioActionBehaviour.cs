/*
 * Unity component base that leaves both scenario event callbacks for subclasses to implement.
 */
using UnityEngine;

public abstract class ScenarioActionBehaviour : MonoBehaviour, IScenarioEventExecuteListener
{
    public abstract void OnMyScenarioEventExecute();
    public abstract void OnMyScenarioEventExecuteCompleted();
}
