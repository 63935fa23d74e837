/*
 * Toggle for choosing one campaign asset. Its labels mirror the assigned CampaignData, and turning
 * it on fills the enclosing CampaignMenu with that campaign.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CampaignSelectButton : ToggleBehaviour
{
    [SerializeField]
    private Text _titleText;
    public string Title
    {
        get { return _titleText.text; }
        set { if (_titleText != null) _titleText.text = value; }
    }
    [SerializeField]
    private Text _subtitleText;
    public string Subtitle
    {
        get { return _subtitleText.text; }
        set { if (_subtitleText != null) _subtitleText.text = value; }
    }
    [SerializeField]
    private Text _descriptionText;
    public string Description
    {
        get { return _descriptionText.text; }
        set { if (_descriptionText != null) _descriptionText.text = value; }
    }
    [SerializeField]
    private CampaignData _campaignData;

    /// <summary>
    /// Leaves the labels unchanged when no campaign is assigned.
    /// </summary>
    public void Populate()
    {
        if (_campaignData != null)
        {
            Title = _campaignData.Title;
            Subtitle = _campaignData.Subtitle;
            Description = _campaignData.Description;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Populate();
        // Replays the toggle's initial state so that a toggle which starts on populates the menu
        // at startup without a click.
        OnValueChanged(Toggle.isOn);
    }

    /// <summary>
    /// Editor validation refreshes the labels whenever inspector values change.
    /// </summary>
    private void OnValidate()
    {
        Populate();
    }

    protected override void OnValueChanged(bool value)
    {
        if (value)
        {
            GetComponentInParent<CampaignMenu>().Populate(_campaignData);
        }
    }
}
