/*
 * Scenario action that activates or deactivates every listed game object according to one
 * configured flag.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class SetGameObjectActive : ScenarioActionBehaviour
    {
        [SerializeField] private GameObject[] _gameObjects;
        [SerializeField] private bool _active = true;

        public override void OnMyScenarioEventExecute()
        {
            for (int i = 0; i < _gameObjects.Length; ++i)
            {
                _gameObjects[i].SetActive(_active);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }
    }
}
