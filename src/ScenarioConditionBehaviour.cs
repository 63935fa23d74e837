/*
 * Unity component base that leaves its one boolean scenario check for subclasses to implement.
 */
using UnityEngine;

public abstract class ScenarioConditionBehaviour : MonoBehaviour, IScenarioEventCondition
{
    public abstract bool ScenarioEventCanExecute();
}
