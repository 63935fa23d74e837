/*
 * Scenario action that, when its event runs, adds a notice with text, sprite and priority for a
 * given turn (at least 1) to the intel map timeline.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class AddTimelineNotice : ScenarioActionBehaviour
    {
        [SerializeField, MinValue(1)]
        private int _turn;

        [SerializeField]
        private string _text;

        [SerializeField]
        private Sprite _sprite;

        [SerializeField]
        private int _priority;

        public override void OnMyScenarioEventExecute()
        {
            SingletonBehaviour<UIManager>.Instance.IntelMap.Timeline.AddNotice(_turn, _text, _sprite, _priority);
        }

        public override void OnMyScenarioEventExecuteCompleted()
        { }
    }
}
