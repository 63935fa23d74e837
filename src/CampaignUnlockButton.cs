/*
 * Sets US campaign progress in the player profile, then calls OnShow on the enclosing level menu
 * to refresh it.
 */
using UnityEngine;

public class CampaignUnlockButton : ButtonBehaviour
{
    protected override void OnClicked()
    {
        PlayerProfile.Instance.SetCampaignProgress(Campaign.USCampaign, 20);
        CampaignLevelMenu menu = GetComponentInParent<CampaignLevelMenu>();
        menu.OnShow();
    }
}
