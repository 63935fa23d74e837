/*
 * Scenario event that tries to execute when the neutral player reports aid delivered to a village
 * whose structure passes the optional group and zone tests. The listener is attached on start and
 * removed on stop, but only while PlayerManager still exists.
 */
using UnityEngine;

namespace ScenarioEvents
{
    public class OnAidDeleverdToVillage : ScenarioEvent
    {
        
        [SerializeField, BitField] private int _byObjectiveGroups;
        [SerializeField] private OptionalZone _byZone;

        protected override void StartListeners()
        {
            PlayerManager.Instance.NeutralPlayer.onAidDeliveredToVillage.AddListener(HandleAidDeliveredToVillage);

            base.StartListeners();
        }

        protected override void StopListeners()
        {
            if (PlayerManager.HasInstance)
            {
                PlayerManager.Instance.NeutralPlayer.onAidDeliveredToVillage.RemoveListener(HandleAidDeliveredToVillage);
            }

            base.StopListeners();
        }

        private void HandleAidDeliveredToVillage(Village village)
        {
            if (IsIncluded(village.Structure))
            {
                TryExecute();
            }
        }

        /// <summary>
        /// A group mask of 0 accepts any groups; a valid zone also requires the object to have a
        /// cell inside that zone.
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
