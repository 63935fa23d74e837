/*
 * Menu button that, once populated with a true flag, becomes non-interactable and greys its label;
 * clicking does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignContinueButton : ButtonBehaviour
{
    [SerializeField] private Text _LabelText;

    public void Populate(bool continueCampaign)
    {
        if (continueCampaign)
        {
            Button.interactable = false;
            _LabelText.color = Color.gray;
        }
    }

    protected override void OnClicked()
    {

    }
}
