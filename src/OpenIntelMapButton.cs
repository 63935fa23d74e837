/*
 * Clicking adds the intel map to the UI manager's dialog queue.
 */
using UnityEngine;

public class OpenIntelMapButton : ButtonBehaviour
{
    protected override void OnClicked()
    {
        UIManager.Instance.IntelMap.AddToQueue();
    }
}
