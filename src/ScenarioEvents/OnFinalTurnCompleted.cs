/*
 * Scenario event that hooks TryExecute to the scenario's final-turn-completed event, unhooking it
 * on stop only if the Scenario singleton still exists.
 */
namespace ScenarioEvents
{
    public class OnFinalTurnCompleted : ScenarioEvent
    {
        protected override void StartListeners()
        {
            Scenario.Instance.onFinalTurnCompleted.AddListener(TryExecute);

            base.StartListeners();
        }

        protected override void StopListeners()
        {
            if (Scenario.HasInstance)
            {
                Scenario.Instance.onFinalTurnCompleted.RemoveListener(TryExecute);
            }

            base.StopListeners();
        }
    }
}
