/*
 * Scenario event tied to the intel map's show-state changes; two flags choose whether showing,
 * hiding or both trigger execution.
 */
using UnityEngine;

namespace ScenarioEvents
{
    public class OnIntelMapStateChanged : ScenarioEvent
    {
        [SerializeField] private bool _onShow;
        [SerializeField] private bool _onHide;
        
        protected override void StartListeners()
        {
            UIManager.Instance.IntelMap.onShowStateChanged.AddListener(HandleOnShowStateChanged);

            base.StartListeners();
        }

        protected override void StopListeners()
        {
            if (UIManager.HasInstance)
            {
                UIManager.Instance.IntelMap.onShowStateChanged.RemoveListener(HandleOnShowStateChanged);
            }

            base.StopListeners();
        }

        private void HandleOnShowStateChanged(bool show)
        {
            // With both flags off no change triggers; with both on, every change does.
            if (_onShow && show || _onHide && !show)
            {
                TryExecute();
            }
        }
    }
}
