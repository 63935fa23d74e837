/*
 * Fills a detail panel for one unit with its icon, description, an optional NATO-style symbol and
 * a fixed list of stat rows drawn from the unit's components. Awake builds four child pools: one
 * for stat rows from the stat prefab, and three for ability, transport and construction icons that
 * share one icon prefab under different content parents. ShowUnitStats empties every pool, keeps
 * the ability, transport and construction sections hidden, and adds the stat rows. Clear hides the
 * content and forgets the unit, and clicking the panel deactivates it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnitInfoPanel : MonoBehaviour, IPointerClickHandler
{
	[SerializeField]
	private Image _unitIcon;

    [SerializeField]
    private GameObject _iconSpace;

    [SerializeField]
    private Image _unitNatoIcon;

	[SerializeField]
	private Text _descriptionText;

    [SerializeField]
    private RectTransform _statsContentParent;

	[SerializeField]
	private RectTransform _abilitiesContentParent;
    
	[SerializeField]
	private RectTransform _transportContentParent;

	[SerializeField]
	private RectTransform _constructionContentParent;

	[SerializeField]
	private RectTransform _abilitiesParent;

	[SerializeField]
	private RectTransform _transportParent;

	[SerializeField]
	private RectTransform _constructionParent;

	[SerializeField]
	private GameObject _iconPrefab;

    [SerializeField]
    private GameObject _statPrefab;

    /// <summary>
    /// Stat rows are added in order on each ShowUnitStats call and emptied at the start of the next
    /// one.
    /// </summary>
    private ChildPool<UnitInfoPanelStatDisplay> _stats;
	private ChildPool<IconWithTooltip> _abilityIcons;
	private ChildPool<IconWithTooltip> _transportIcons;
	private ChildPool<IconWithTooltip> _constructionIcons;

	private Unit _unit;

	public Unit Unit
	{
		get { return this._unit; }
	}

	private void Awake()
	{
        this._stats = new ChildPool<UnitInfoPanelStatDisplay>(this._statsContentParent, this._statPrefab, 5);
		this._abilityIcons = new ChildPool<IconWithTooltip>(this._abilitiesContentParent, this._iconPrefab, 3);
		this._transportIcons = new ChildPool<IconWithTooltip>(this._transportContentParent, this._iconPrefab, 3);
		this._constructionIcons = new ChildPool<IconWithTooltip>(this._constructionContentParent, this._iconPrefab, 3);
	}

	private void Start()
	{
		// A unit shown before Start keeps its content. Otherwise the panel starts cleared.
		if (this._unit == null)
		{
			this.Clear();
		}
	}
	
	/// <summary>
	/// Leaves the pools, description text and symbol space untouched. Pooled rows are only emptied
	/// by the next ShowUnitStats call.
	/// </summary>
	public void Clear()
	{
		this._unitIcon.gameObject.SetActive(false);
		this._statsContentParent.gameObject.SetActive(false);
		this._abilitiesParent.gameObject.SetActive(false);
		this._transportParent.gameObject.SetActive(false);
		this._constructionParent.gameObject.SetActive(false);

		this._unit = null;
	}
	
	public void ShowUnitStats(Unit unit)
	{
		this._unit = unit;
		this._unitIcon.sprite = unit.FullIcon;
		this._descriptionText.text = unit.Description;
        
		// Emptying every pool first stops new rows from being appended to those of a previously
		// shown unit.
		this._stats.Clear();
		this._abilityIcons.Clear();
		this._transportIcons.Clear();
		this._constructionIcons.Clear();

		this._unitIcon.gameObject.SetActive(true);
        this._statsContentParent.gameObject.SetActive(true);
        this._abilitiesParent.gameObject.SetActive(false);
		this._transportParent.gameObject.SetActive(false);
		this._constructionParent.gameObject.SetActive(false);

        // The symbol space follows the setting even when the unit has no IntelMapIcon, in which
        // case the previous sprite remains.
        this._iconSpace.SetActive(GameSettings.useNatoIcons);

        if (GameSettings.useNatoIcons)
        {
            IntelMapIcon intelIcon = unit.GetComponent<IntelMapIcon>();

            if (intelIcon != null)
            {
                this._unitNatoIcon.sprite = intelIcon.GetIconSprite();
                AspectRatioFitter natoAspect = this._unitNatoIcon.GetComponentInParent<AspectRatioFitter>();
                // Matches the fitter to the sprite's shape, so a 64 by 32 sprite rect gives an
                // aspect ratio of 2.
                natoAspect.aspectRatio = this._unitNatoIcon.sprite.rect.width / this._unitNatoIcon.sprite.rect.height;
            }
        }
        
        // Stats
        this._statsContentParent.gameObject.SetActive(true);

        // Action Points
        ActionPoints actionPoints = unit.GetComponent<ActionPoints>();
        // Each stat adds exactly one row, with a "0" placeholder when the component is missing.
        // Five rows therefore always appear in the same order: action points, direct combat
        // strength, indirect combat range, detection range and movement political cost.
        if (actionPoints != null)
        {
            // Each row takes a short value, a tooltip string and an icon from the UI manager's
            // icon set.
            this._stats.Add().Setup(actionPoints.StartingPoints.ToString(), "Action Points: " + actionPoints.StartingPoints, SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.MovementPoints));
        }
        else
        {
            this._stats.Add().Setup("0", "No Action Points", SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.MovementPoints));
        }

        // Direct Combat Strength
        DirectCombatAction directCombatAction = unit.GetComponent<DirectCombatAction>();
        if (directCombatAction != null)
        {
            this._stats.Add().Setup(directCombatAction.CombatStrength.ToString(), "Direct Combat Strength: " + directCombatAction.CombatStrength, SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.DirectCombatStrength));
        }
        else
        {
            this._stats.Add().Setup("0", "No Direct Combat", SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.DirectCombatStrength));
        }

        // Indirect Combat Range
        IndirectCombatAction indirectCombatAction = unit.GetComponent<IndirectCombatAction>();
        if (indirectCombatAction != null)
        {
            this._stats.Add().Setup(indirectCombatAction.CombatRange.ToString(), "Indirect Combat Range: " + indirectCombatAction.CombatRange, SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.IndirectCombatRange));
        }
        else
        {
            this._stats.Add().Setup("0", "No Indirect Combat", SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.IndirectCombatRange));
        }

        // Detection Range
        Detector detector = unit.GetComponent<Detector>();
        if (detector != null)
        {
            // The detection range is read twice, once for the value and once for the tooltip.
            this._stats.Add().Setup(detector.GetCurrentDetectionRange().ToString(), "Detection Range: " + detector.GetCurrentDetectionRange(), SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.FogRevealRange));
        }
        else
        {
            this._stats.Add().Setup("0", "Not a detector", SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.FogRevealRange));
        }

        // Movement Political Cost
        MoveAction moveAction = unit.GetComponent<MoveAction>();
        if (moveAction != null)
        {
            this._stats.Add().Setup(moveAction.ModifiedMovementPoliticalPointsCost.ToString(), "Movement Political Cost: " + moveAction.ModifiedMovementPoliticalPointsCost.ToString(), SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.MovementCost));
        }
        else
        {
            this._stats.Add().Setup("0", "No Movement Action", SingletonBehaviour<UIManager>.Instance.IconManager.GetUnitInfoIcon(UnitInfoIconType.MovementCost));
        }
	}

    public void OnPointerClick(PointerEventData eventData)
    {
        // Deactivating the game object hides the panel without clearing its content or its unit.
        this.gameObject.SetActive(false);
        Debug.Log("!");
    }
}
