/*
 * Shows the campaign's awards as pooled buttons and the player's rank progress as a fill image.
 * Initialize builds the pool, and it must run before OnShow, because the refresh that OnShow
 * triggers fills that pool. While the dialog is shown, it listens for profile changes and rebuilds
 * its content on each one, and OnHide stops listening. If the dialog stays open more than five
 * seconds, hiding it marks every award as seen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UniformMenu : Dialog
{
    [SerializeField]
    private Image _experienceFill;

    [SerializeField]
    private AwardButton _awardButtonPrefab;

    [SerializeField]
    private RectTransform _container;

    private ChildPool<AwardButton> _awardButtons;

    private float _showStartTime;

	//=====================================================================================
    public override void Initialize()
    {
        if (_awardButtons == null)
        {
            _awardButtons = new ChildPool<AwardButton>(_container, _awardButtonPrefab.gameObject, 59);
        }
    }

	//=====================================================================================
    public override void OnShow()
    {
        base.OnShow();
        
        if (PlayerProfile.HasInstance)
        {
            PlayerProfile.Instance.onProfileChanged.AddListener(OnProfileChanged);
            // Refreshes once right away so the content matches the current profile before any
            // change event fires.
            OnProfileChanged();
        }

        _showStartTime = Time.timeSinceLevelLoad;
    }

	//=====================================================================================
    public override void OnHide()
    {
        base.OnHide();

        if (PlayerProfile.HasInstance)
        {
            PlayerProfile.Instance.onProfileChanged.RemoveListener(OnProfileChanged);

            // Example: shown at 10 s and hidden at 16 s gives 6 > 5, so awards are marked seen;
            // hiding at exactly 15 s does not.
            if (Time.timeSinceLevelLoad - _showStartTime > 5)
            {
                PlayerProfile.Instance.SetAllAwardsAsSeen();
            }
        }
    }

	//=====================================================================================
    private void OnProfileChanged()
    {
        if (GameManager.HasInstance)
        {
            CampaignData campaignData = GameManager.Instance.CampaignData;
            List<AwardCondition> playedAwards = new List<AwardCondition>();
            // Clearing first keeps repeated refreshes from stacking duplicate buttons.
            _awardButtons.Clear();
            campaignData.GetAwards(playedAwards);

            for (int i = 0; i < playedAwards.Count; i++)
            {
                _awardButtons.Add().Populate(playedAwards[i]);
            }

            _experienceFill.fillAmount = PlayerProfile.Instance.GetRankProgress();
        }
    }
}
