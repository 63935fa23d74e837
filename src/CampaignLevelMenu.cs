/*
 * Shows a campaign's title texts and one select button per level, then the chosen level's texts,
 * inside a Dialog. Initialize must run before any Populate call, because it creates the button
 * pool that ClearCampaignData empties. Populate(CampaignData) resets both campaign and level
 * state, fills the campaign texts and adds one button per level. Populate(LevelData) replaces only
 * the level part. OnShow pulls the current campaign from the GameManager singleton when one
 * exists, and OnStartLevelClicked hands the stored campaign and level back to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CampaignLevelMenu : Dialog
{
	[SerializeField] private Text _campaignTitleText = null;
	[SerializeField] private Text _campaignSubtitleText = null;
	[SerializeField] private Text _campaignDescriptionText = null;
	[SerializeField] private Text _levelTitleText = null;
	[SerializeField] private Text _levelSubtitleText = null;
	[SerializeField] private Text _levelDescriptionText = null;
	[SerializeField] private RectTransform _container = null;
	[SerializeField] private CampaignLevelSelectButton _levelSelectButtonPrefab = null;
	/// <summary>
	/// Level buttons are pooled and parented under _container; this stays null until Initialize
	/// runs.
	/// </summary>
	private ChildPool<CampaignLevelSelectButton> _levelSelectButtons = null;
	
	public string CampaignTitle
	{
		get { return _campaignTitleText.text; }
		// The setters skip a missing Text reference, so an assignment to an unassigned field is
		// ignored rather than throwing.
		set
		{
			if (_campaignTitleText != null)
			{
				_campaignTitleText.text = value;
			}
		}
	}
	
	public string CampaignSubtitle
	{
		get { return _campaignSubtitleText.text; }
		set
		{
			if (_campaignSubtitleText != null)
			{
				_campaignSubtitleText.text = value;
			}
		}
	}
	
	public string CampaignDescription
	{
		get { return _campaignDescriptionText.text; }
		set
		{
			if (_campaignDescriptionText != null)
			{
				_campaignDescriptionText.text = value;
			}
		}
	}

	public string LevelTitle
	{
		get { return _levelTitleText.text; }
		set
		{
			if (_levelTitleText != null)
			{
				_levelTitleText.text = value;
			}
		}
	}
	
	public string LevelSubtitle
	{
		get { return _levelSubtitleText.text; }
		set
		{
			if (_levelSubtitleText != null)
			{
				_levelSubtitleText.text = value;
			}
		}
	}
	
	public string LevelDescription
	{
		get { return _levelDescriptionText.text; }
		set
		{
			if (_levelDescriptionText != null)
			{
				_levelDescriptionText.text = value;
			}
		}
	}
	
	/// <summary>
	/// Set only through Populate and the clear methods below.
	/// </summary>
	public CampaignData CampaignData { get; protected set; }
	public LevelData CampaignLevelData { get; protected set; }
	public bool HasCampaignData => CampaignData != null;
	public bool HasCampaignLevelData => CampaignLevelData != null;

	public override void Initialize()
	{
		_levelSelectButtons = new ChildPool<CampaignLevelSelectButton>(_container, _levelSelectButtonPrefab.gameObject, 20);
	}

	public void Populate(CampaignData campaignData)
	{
		// Clearing level data as well means a newly chosen campaign never shows a level left over
		// from the previous one.
		ClearCampaignData();
		ClearCampaignLevelData();

		CampaignData = campaignData;

		CampaignTitle = CampaignData.Title;
		CampaignSubtitle = CampaignData.Subtitle;
		CampaignDescription = CampaignData.Description;

		List<LevelData> levels = new List<LevelData>();
		CampaignData.GetLevels(levels);
		// Each button receives the level's index in this list, not the LevelData itself. For
		// example, three levels produce buttons for indices 0, 1 and 2.
		for (int level = 0; level < levels.Count; level++)
		{
			CampaignLevelSelectButton button = _levelSelectButtons.Add();
			button.Populate(CampaignData, level);
		}

		PopulateButtons();
		
	}

	public void Populate(LevelData campaignLevelData)
	{
		// A null level is accepted: the level texts stay empty and CampaignLevelData stays null.
		ClearCampaignLevelData();

		CampaignLevelData = campaignLevelData;

		if (CampaignLevelData != null)
		{
			LevelTitle = CampaignLevelData.Title;
			LevelSubtitle = CampaignLevelData.Subtitle;
			LevelDescription = CampaignLevelData.Description;
		}
		
		PopulateButtons();
	}
	
	public void OnStartLevelClicked()
	{
		// Passes whatever is stored, which is a null level if none has been chosen since the last
		// campaign was populated.
		SingletonBehaviour<GameManager>.Instance.StartLevel(CampaignData, CampaignLevelData);
	}

	public override void OnShow()
	{
		base.OnShow();

		if (SingletonBehaviour<GameManager>.HasInstance)
		{
			Populate(SingletonBehaviour<GameManager>.Instance.CampaignData);
		}
	}


	private void ClearCampaignData()
	{
		CampaignData = null;
		CampaignTitle = string.Empty;
		CampaignSubtitle = string.Empty;
		CampaignDescription = string.Empty;
		// Returns every level button to the pool, so the next campaign starts from an empty list.
		_levelSelectButtons.Clear();
	}

	private void ClearCampaignLevelData()
	{
		CampaignLevelData = null;
		LevelTitle = string.Empty;
		LevelSubtitle = string.Empty;
		LevelDescription = string.Empty;
	}

	private void PopulateButtons()
	{
		
	}
}
