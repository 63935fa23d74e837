/*
 * Scenario event that tries to execute when the enemy player reports a disarmed mine that passes
 * the optional group and zone tests. Its listener is removed on stop only if PlayerManager still
 * exists.
 */
using UnityEngine;

namespace ScenarioEvents
{
    public class OnMineDisarmed : ScenarioEvent
    {
        [SerializeField, BitField] private int _byObjectiveGroups;
        [SerializeField] private OptionalZone _byZone;

        protected override void StartListeners()
        {
            PlayerManager.Instance.EnemyPlayer.onMineDisarmed.AddListener(HandleOnMineDisarmed);

            base.StartListeners();
        }

        protected override void StopListeners()
        {
            if (PlayerManager.HasInstance)
            {
                PlayerManager.Instance.EnemyPlayer.onMineDisarmed.RemoveListener(HandleOnMineDisarmed);
            }

            base.StopListeners();
        }

        private void HandleOnMineDisarmed(Mine mine)
        {
            if (IsIncluded(mine))
            {
                TryExecute();
            }
        }

        /// <summary>
        /// A group mask of 0 skips the group test; with a valid zone, mines without a cell are
        /// rejected.
        /// </summary>
        private bool IsIncluded(CellObject cellObject)
        {
            if (_byObjectiveGroups != 0 && !cellObject.IsInAnyGroup(_byObjectiveGroups))
            {
                return false;
            }

            return !_byZone.IsValid || cellObject.Cell != null && _byZone.Value.Contains(cellObject.Cell.Coordinate);
        }
    }
}
