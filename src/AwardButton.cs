using UnityEngine;
using UnityEngine.UI;

/// <summary>An award in the uniform menu: its icon, greyed out until awarded, with its title and description in the tooltip.</summary>
public class AwardButton : MonoBehaviour
{
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private GameObject _newBadge;
    [SerializeField]
    private Tooltip _tooltip;
    [SerializeField]
    private Color _lockedColor = new Color(0.2f, 0.2f, 0.2f, 0.75f);

    public void Populate(AwardCondition award)
    {
        bool isAwarded = award.IsAwarded;
        _icon.sprite = award.AwardIcon;
        _icon.color = isAwarded ? Color.white : _lockedColor;
        _newBadge.SetActive(isAwarded && award.IsNewlyAwarded);
        _tooltip.SetText(award.AwardTitle + "\n" + award.GetFullAwardDescription());
    }
}
