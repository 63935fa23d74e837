/*
 * Draws one map icon as a UI element: its sprite, tint and scale, a row of status badges, an info
 * or name label, a rank badge and a flag. SetIcon reads the intel map's current filters, fills the
 * pooled status images, sets the labels, then calls SetRank and SetFlag. The icon and colour are
 * kept so OnEnable can redraw them when the object is reactivated. Awake must run before SetFlag,
 * since it caches the flag's layout element.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IntelMapIconDisplay : MonoBehaviour
{
	[SerializeField] private Image _image = null;
	[SerializeField] private Text _infoText = null;
	[SerializeField] private Text _nameText = null;
	[SerializeField] private RectTransform _statusContainer = null;
	[SerializeField] private Image _statusIcon = null;
	[SerializeField] private Image _rankImage = null;
	[SerializeField] private Image _flagImage = null;
	private IntelMapIcon _icon;
	private RectTransform _rectTransform;
	private LayoutElement _flagLayoutElement;
	private ChildPool<Image> _statusIcons;
	private Color _color;

	public RectTransform RectTransform => _rectTransform;

	private void Awake()
	{
		_rectTransform = transform as RectTransform;
		_flagLayoutElement = _flagImage.GetComponent<LayoutElement>();
		_statusIcons = new ChildPool<Image>(_statusContainer, _statusIcon.gameObject, 5);
		// Hidden once the pool has been built from it, so this scene image does not show by
		// itself.
		_statusIcon.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		// Before the first SetIcon call _icon is null, so enabling does nothing.
		if (_icon != null)
		{
			SetIcon(_icon, _color);
		}
	}

	public void SetIcon(IntelMapIcon icon, Color colour)
	{
		// Lets SetIcon work when called before Awake, as happens on an object that has never been
		// active.
		if (_statusIcons == null)
		{
			_statusIcons = new ChildPool<Image>(_statusContainer, _statusIcon.gameObject, 5);
		}

		List<IntelMapIconDescription> icons = new List<IntelMapIconDescription>();
		icon.GetIconStatusIcons(icons, SingletonBehaviour<UIManager>.Instance.IntelMap.MapFilters);

		// The pool matches the description count exactly; zero descriptions leave no status
		// images.
		_statusIcons.SetElementCount(icons.Count);
		for (int index = 0; index < icons.Count; index++)
		{
			// Get statuses from filters
			_statusIcons[index].sprite = icons[index].sprite;
			_statusIcons[index].color = SingletonBehaviour<InkPot>.Instance.GetStatusColor(icons[index].statusLevel);
		}

		_color = colour;
		_icon = icon;

		_image.sprite = icon.GetIconSprite();
		// The tint is the component-wise product, e.g. white at alpha 0.5 times red gives
		// half-transparent red.
		_image.color = colour * _icon.GetIconColor();
		_image.transform.localScale = Vector3.one * icon.IconScale;

		_infoText.text = _icon.GetInfoText();
		_nameText.text = _icon.GetTitle();

		bool showInfo = EnumMask.Contains(SingletonBehaviour<UIManager>.Instance.IntelMap.MapFilters, IntelMap.MapFilter.Logistics);

		// With Logistics on only the info text can show, otherwise only the name, and an empty
		// string hides either one.
		_infoText.gameObject.SetActive(showInfo && !string.IsNullOrEmpty(_infoText.text));
		_nameText.gameObject.SetActive(!showInfo && icon.ShowName && !string.IsNullOrEmpty(_nameText.text));

		SetRank(icon);
		SetFlag(icon);
	}

	private void SetRank(IntelMapIcon icon)
	{
		UnitPromotion promotion = icon.GetComponent<UnitPromotion>();
		if (null == promotion)
		{
			_rankImage.gameObject.SetActive(false);
			return;
		}

		// With a promotion but no unit, the rank image keeps whatever state a previous call left.
		if (icon.HasUnit)
		{
			bool showRank = EnumMask.Contains(SingletonBehaviour<UIManager>.Instance.IntelMap.MapFilters, IntelMap.MapFilter.Personell);
			_rankImage.color = Color.white;
			_rankImage.sprite = SingletonBehaviour<InkPot>.Instance.GetRankIcon(icon.Unit.Army, promotion.CurrentRank);
			_rankImage.gameObject.SetActive(showRank && _rankImage.sprite != null);
		}
	}

	private void SetFlag(IntelMapIcon icon)
	{
		if (!icon.ShowFlag)
		{
			_flagImage.enabled = false;
			return;
		}

		IFlaggable flaggable = icon.GetComponent<IFlaggable>();

		ArmyType armyType = ArmyType.Neutral;
		if (flaggable != null)
		{
			// Allegiance is used even if neutral; only the CellObject fallback hides the flag for
			// neutral.
			armyType = flaggable.Allegiance;
		}
		else
		{
			CellObject cellObject = icon.GetComponent<CellObject>();
			if (cellObject == null || cellObject.Army == ArmyType.Neutral)
			{
				_flagImage.enabled = false;
				return;
			}

			armyType = cellObject.Army;
		}

		_flagImage.color = Color.white;
		_flagImage.sprite = SingletonBehaviour<GameManager>.Instance.GetFlagSprite(armyType);
		_flagImage.enabled = _flagImage.sprite != null;

		if (_flagImage.sprite != null)
		{
			// Height is width over aspect: a 60x40 pixel sprite has aspect 1.5, so width 30 gives
			// height 20.
			_flagLayoutElement.preferredHeight = (_flagLayoutElement.transform as RectTransform).GetLocalWidth() / AspectFromSprite(_flagImage.sprite);
		}
	}

	private static float AspectFromSprite(Sprite sprite)
	{
		float spriteSizeInPixels = sprite.pixelsPerUnit;
		float w = sprite.rect.width / spriteSizeInPixels;
		float h = sprite.rect.height / spriteSizeInPixels;

		// pixelsPerUnit cancels out, so this equals the rect's pixel width over its pixel height.
		return w / h;
	}
}
