/*
 * Scenario event that listens to one turn phase of every player whose type is in the mask, and
 * tries to execute only from a minimum turn onward. StartListeners hooks TryExecute to each
 * matching player's start, commands-complete or end event, depending on the chosen phase. The
 * TryExecute override checks the current player's turn number before handing off to the base
 * implementation.
 */
using System.Collections.ObjectModel;
using UnityEngine;

namespace ScenarioEvents
{
    public class OnPlayerTurn : ScenarioEvent
    {
        [SerializeField] private TurnPhase _evaluateOnTurnPhase;
        
        [SerializeField, EnumMask] private PlayerType _evaluateOnPlayerMask = (PlayerType)EnumMask.Nothing;

        [SerializeField, MinValue(1)] private int _evaluateFromTurn = 1;

        public override void TryExecute()
        {
            var player = PlayerManager.Instance.CurrentPlayer;
            // With _evaluateFromTurn at 3, calls during turns 1 and 2 are ignored; a null current
            // player also blocks execution.
            if (player != null && player.CurrentTurn >= _evaluateFromTurn)
            {
                base.TryExecute();
            }
        }

        protected override void StartListeners()
        {
            ReadOnlyCollection<Player> allPlayers = PlayerManager.Instance.AllPlayers;
            for (int i = 0; i < allPlayers.Count; ++i)
            {
                if (EnumMask.Contains(_evaluateOnPlayerMask, allPlayers[i].PlayerType))
                {
                    switch (_evaluateOnTurnPhase)
                    {
                        case TurnPhase.Start:
                            allPlayers[i].onTurnStart.AddListener(TryExecute);
                            break;
                        case TurnPhase.Active:
                            allPlayers[i].onCommandsComplete.AddListener(TryExecute);
                            break;
                        case TurnPhase.End:
                            allPlayers[i].onTurnEnd.AddListener(TryExecute);
                            break;
                    }
                }
            }

            base.StartListeners();
        }

        protected override void StopListeners()
        {
            // Removes TryExecute from all three events of every player, whatever the mask or
            // phase, so every hook StartListeners added is covered.
            if (PlayerManager.HasInstance)
            {
                ReadOnlyCollection<Player> allPlayers = PlayerManager.Instance.AllPlayers;
                for (int i = 0; i < allPlayers.Count; ++i)
                {
                    allPlayers[i].onTurnStart.RemoveListener(TryExecute);
                    allPlayers[i].onTurnEnd.RemoveListener(TryExecute);
                    allPlayers[i].onCommandsComplete.RemoveListener(TryExecute);
                }
            }

            base.StopListeners();
        }
    }
}
