/*
 * Shows one campaign's title, subtitle and description, and enables the level-select button only
 * once a campaign has been given. Populate stores the campaign and writes its texts. OnShow and
 * Populate both re-evaluate the button, and OnContinueLevelClicked forwards the stored campaign to
 * the GameManager singleton.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignMenu : Dialog
{
	[SerializeField] private Text _titleText = null;
	[SerializeField] private Text _subtitleText = null;
	[SerializeField] private Text _descriptionText = null;
	[SerializeField] private CampaignContinueButton _continueButton = null;
	[SerializeField] private Button _selectLevelButton = null;

	public string Title
	{
		get { return _titleText.text; }
		set
		{
			if (_titleText != null)
			{
				_titleText.text = value;
			}
		}
	}
	
	public string Subtitle
	{
		get { return _subtitleText.text; }
		set
		{
			if (_subtitleText != null)
			{
				_subtitleText.text = value;
			}
		}
	}
	
	public string Description
	{
		get { return _descriptionText.text; }
		set
		{
			if (_descriptionText != null)
			{
				_descriptionText.text = value;
			}
		}
	}
	
	public CampaignData CampaignData { get; protected set; }
	public bool HasCampaignData => CampaignData != null;

	public override void OnShow()
	{
		base.OnShow();

		// Rechecking on every show keeps the button disabled until Populate has been called with a
		// campaign.
		PopulateButtons();
	}

	public void Populate(CampaignData campaignData)
	{
		CampaignData = campaignData;

		Title = CampaignData.Title;
		Subtitle = CampaignData.Subtitle;
		Description = CampaignData.Description;

		PopulateButtons();
	}

	public void OnContinueLevelClicked()
	{
		SingletonBehaviour<GameManager>.Instance.ContinueCampaign(CampaignData);
	}
	
	private void PopulateButtons()
	{
		_selectLevelButton.interactable = HasCampaignData;
	}
}
