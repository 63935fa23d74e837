/*
 * Scenario event that runs TryExecute when the human player's game-setup event fires, removing the
 * listener on stop only while PlayerManager still exists.
 */
namespace ScenarioEvents
{
    public class OnGameSetup : ScenarioEvent
    {
        protected override void StartListeners()
        {
            PlayerManager.Instance.HumanPlayer.onGameSetup.AddListener(TryExecute);

            base.StartListeners();
        }

        protected override void StopListeners()
        {
            if (PlayerManager.HasInstance)
            {
                PlayerManager.Instance.HumanPlayer.onGameSetup.RemoveListener(TryExecute);
            }

            base.StopListeners();
        }
    }
}
