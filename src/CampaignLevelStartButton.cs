/*
 * Clicking forwards a start-level request to the nearest enclosing CampaignLevelMenu.
 */
using UnityEngine;

public class CampaignLevelStartButton : ButtonBehaviour
{
    protected override void OnClicked()
    {
        GetComponentInParent<CampaignLevelMenu>().OnStartLevelClicked();
    }
}
