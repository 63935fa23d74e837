/*
 * Resets the campaign through GameManager, then repopulates the campaign menu with the new data if
 * that dialog is found.
 */
using UnityEngine;

public class CampaignResetButton : ButtonBehaviour
{
    protected override void OnClicked()
    {
        GameManager.Instance.ResetCampaign();
        CampaignMenu menu;
        if (DialogManager.Instance.TryGetDialog(out menu))
        {
            menu.Populate(GameManager.Instance.CampaignData);
        }
    }
}
