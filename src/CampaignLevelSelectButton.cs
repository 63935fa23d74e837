/*
 * Toggle entry for one level of a campaign. Populate copies that level's text into the labels.
 * Switching the toggle on hands the level to the enclosing CampaignLevelMenu and starts it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CampaignLevelSelectButton : ToggleBehaviour
{
    [SerializeField]
    private Text _orderText;
    /// <summary>
    /// The setters skip a missing Text, so an unassigned label is tolerated, but the getters read
    /// the field directly.
    /// </summary>
    public string Order
    {
        get { return _orderText.text; }
        set { if (_orderText != null) _orderText.text = value; }
    }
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
    private Text _tutorialText;
    public Text TutorialText
    {
        get { return _tutorialText; }
        set { _tutorialText = value; }
    }
    [SerializeField]
    private Image _lockGraphic;
    public Image LockGraphic
    {
        get { return _lockGraphic; }
        set { _lockGraphic = value; }
    }
    [SerializeField]
    private Image _combatGraphic;
    public Image CombatGraphic
    {
        get { return _combatGraphic; }
        set { _combatGraphic = value; }
    }

    int _levelIndex;
    public LevelData LevelData { get; protected set; }
    public CampaignData CampaignData { get; protected set; }
    /// <summary>
    /// Must be called before the toggle is switched on, since OnValueChanged passes the stored
    /// LevelData along. The level is looked up by index in the campaign, and the order label is
    /// one-based, so index 0 shows "1".
    /// </summary>
    public void Populate(CampaignData campaignData, int index)
    {
        _levelIndex = index;
        CampaignData = campaignData;
        LevelData = CampaignData[_levelIndex];
        Order = (_levelIndex + 1).ToString();
        Title = LevelData.Title;
        Subtitle = LevelData.Subtitle;
        Description = LevelData.Description;
        TutorialText.enabled = LevelData.IsTutorial;
        // The lock graphic and the combat graphic are driven from this same flag, so exactly one
        // of them is shown.
        bool isUnlocked = true;
        Toggle.interactable = isUnlocked;
        LockGraphic.gameObject.SetActive(!isUnlocked);
        CombatGraphic.gameObject.SetActive(isUnlocked);
    }

    protected override void OnValueChanged(bool value)
    {
        Debug.Log(value);
        if (value)
        {
            // Populate runs first so the menu holds this level before OnStartLevelClicked acts on
            // it; only switching on triggers this, not switching off.
            GetComponentInParent<CampaignLevelMenu>().Populate(LevelData);
            GetComponentInParent<CampaignLevelMenu>().OnStartLevelClicked();
        }
    }

}
