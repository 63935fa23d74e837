/*
 * Button representing one garrison option. Setup shows it with the option's tooltip and icon, and
 * a click triggers the option and refreshes the base dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class GarrisonedUnitOptionButton : ButtonBehaviour
{
    IGarrisonOption _option;
    Image _iconImage;

    protected override void Awake()
    {
        base.Awake();
        // Caches the icon Image from the children.
        _iconImage = gameObject.GetComponentInChildrenOnly<Image>();
    }

    public void Setup(IGarrisonOption option)
    {
        gameObject.SetActive(true);
        _option = option;
        _tooltip.SetText(option.GetTooltipText());
        _iconImage.sprite = option.GetButtonIcon();
    }

    protected override void OnClicked()
    {
        _option.OnGarrisonOptionButtonPressed();
        UIManager.Instance.BaseDialog.RefreshDialog();
    }

}
