/*
 * Posts a message to the UI event log once the scenario event has completed. The text goes through
 * the game's keyword registry first, so its placeholders are filled in.
 */
using UnityEngine;

namespace ScenarioActions
{

    public class LogMessage : MonoBehaviour, IScenarioEventExecuteListener
    {
        [SerializeField] private string _message = "{filterCount} {filterCount?object:objects} found!";
        public void OnMyScenarioEventExecute()
        {
        }

        public void OnMyScenarioEventExecuteCompleted()
        {
            SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage(
                SingletonBehaviour<GameManager>.Instance.KeywordRegistry.ReplaceKeywords(this._message));
        }

    }
}
