/*
 * Builds each cell object's marker on the intel map. IntelMapIcon collects and priority-sorts its
 * status-icon modifiers after cell registration, then registers with the map. The map then asks it
 * for sprite, colour, title, info text, visibility and display coordinate. It also keeps the
 * coordinate where the human player last saw the object, so enemy units are drawn there rather
 * than at their live cell. The subclasses override single queries: the cave shows only at game
 * over, the ration icon shows stock, the FOB icon picks an extension sprite, and the village icon
 * picks a sprite from highway and waterworks state.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntelMapCaveIcon : IntelMapIcon
{
    public override bool IsVisible()
    {
        // Hidden until a game manager exists and reports game over.
        return GameManager.HasInstance && GameManager.Instance.GameOver;
    }
}

[RequireComponent(typeof(RationStorage))]
public class IntelMapFOBIcon : IntelMapRationIcon
{
	/// <summary>
	/// Both lists are indexed by the FOBExtensionType value.
	/// </summary>
	[SerializeField, EnumIndexed(typeof(FOBExtensionType))] private List<Sprite> _icons;
	[SerializeField, EnumIndexed(typeof(FOBExtensionType))] private List<Sprite> _natoIcons;
	private ForwardOperatingBase _fob;

	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);
		_fob = GetComponent<ForwardOperatingBase>();
	}

	public override Sprite GetIconSprite()
	{
		// An extension sprite is used only when exactly one extension is present. No extensions,
		// or several, fall back to the base sprite.
		if(_fob.HasExtension && _fob.Extensions.Count==1)
			return GameSettings.CheckNatoSprites(_icons[(int)_fob.Extensions[0].ExtensionType], _natoIcons[(int)_fob.Extensions[0].ExtensionType]);
		return base.GetIconSprite();
	}
}

// Struct describing how the icon image can be empowered with various status icons with different priorities.
public struct IntelMapIconDescription
{
	public Sprite sprite;
	public StatusIconLevel statusLevel;

	public IntelMapIconDescription(Sprite sprite)
	{
		this.sprite = sprite;
		statusLevel = StatusIconLevel.Normal;
	}

	public IntelMapIconDescription(Sprite sprite, StatusIconLevel statusLevel)
	{
		this.sprite = sprite;
		this.statusLevel = statusLevel;
	}
}

[RequireComponent(typeof(CellObject)), DisallowMultipleComponent]
public class IntelMapIcon : CellObjectBehaviour, IDetectableListener, ITurnListener, ICellObjectLifetime, ICellObjectOccupationListener
{
	[Header("Standard Icon")]

	[Tooltip("The color of the icon for this object.")]
	[SerializeField]
	protected Color _iconColor = Color.white;
	// The icon that will be shown on the intel map to represent this object.
	[Tooltip("The icon that will be shown on the intel map to represent this object.")]
	[SerializeField]
	protected Sprite _iconSprite;
	
	[Header("NATO Icon")]

	[Tooltip("The color of the NATO icon for this object.")]
	[SerializeField]
	protected Color _iconNatoColor = Color.white;
	[Tooltip("The NATO icon variation for this object.")]
	[SerializeField]
	protected Sprite _iconNatoSprite;

	[Tooltip("Relative scale of the icon n the intel map.")]
	[SerializeField]
	protected float _iconScale = 1;

	/// <summary>
	/// Bit fields of IntelMap.MapFilter values, exposed through ShowInFilter and HideInFilter.
	/// </summary>
	[SerializeField, BitField(typeof(IntelMap.MapFilter))]
	private int _showInFilter;

	[SerializeField, BitField(typeof(IntelMap.MapFilter))]
	private int _hideInFilter;

	// Show this unit's army flag in the intel map.
	[Tooltip("Show this unit's army flag in the intel map.")]
	[SerializeField]
	protected bool _showFlag;

	// Show this unit's name in the intel map.
	[Tooltip("Show this unit's name in the intel map.")]
	[SerializeField]
	protected bool _showName;

	/// <summary>
	/// The coordinate shown for non-human units. UpdateLastDetected refreshes it, as do detections
	/// by the human player.
	/// </summary>
	protected HexCoordinate _lastDetectedCoordinate;

    /// <summary>
    /// Null when the cell object does not implement IDetectable, in which case UpdateLastDetected
    /// never changes the coordinate.
    /// </summary>
    private IDetectable _detectable;
    
    private List<IIntelMapIconModifier> _iconModifiers = new List<IIntelMapIconModifier>();
	private List<IIntelMapIconInfoModifier> _iconInfoModifier = new List<IIntelMapIconInfoModifier>();

	public Player Player { get { return _cellObject.Player; } }
	public bool ShowFlag { get { return _showFlag; } }
	public bool ShowName { get { return _showName; } }

	public int Priority { get { return 1000; } }
	public int ShowInFilter { get { return _showInFilter; } }
	public int HideInFilter { get { return _hideInFilter; } }
	public float IconScale { get { return _iconScale; } }


	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);

		_detectable = _cellObject as IDetectable;
	}

	public override void PostCellRegistration()
    {
		GetComponents(_iconModifiers);
		GetComponents(_iconInfoModifier);
		// Sorted in descending order, so modifiers with priorities 5, 20 and 10 append their icons
		// in the order 20, 10, 5.
		_iconModifiers.Sort((a, b) => b.IntelStatusIconPriority.CompareTo(a.IntelStatusIconPriority));
		UIManager.Instance.IntelMap.RegisterIcon(this);
        // Seeds the last known coordinate once the object is on its cell.
        UpdateLastDetected();
    }

	public void OnRemove()
	{
		UIManager.Instance.IntelMap.DeregisterIcon(this);
	}

	public HexCoordinate GetDisplayCoordinate()
	{
		// Non-units and human-owned objects use their live cell.
		if (_unit == null || _cellObject.Player.IsHuman)
		{
			if (_cellObject.Cell == null)
			{
				Debug.LogFormat("'{0}' cell is null", name);
			}
			return _cellObject.Cell.Coordinate;
		}
		else // Lower the quality of the info when the marker is shown to the human player.
		{
			return _lastDetectedCoordinate;
		}
	}

	public virtual string GetTitle()
	{
		var namable = GetComponent<INamable>();
		if (namable != null)
		    return namable.Title;
	    return string.Empty;
	}
    
	public virtual string GetInfoText()
	{
		string text = string.Empty;
		
		// Each modifier can rewrite the text produced by the ones before it, in GetComponents
		// order.
		foreach (var modifier in _iconInfoModifier)
		{
			modifier.UpdateInfo(ref text);
		}
		
		return text;
	}

    public virtual Sprite GetIconSprite()
    {
		return GameSettings.CheckNatoSprites(_iconSprite, _iconNatoSprite);
    }

	public virtual Color GetIconColor()
	{
		return GameSettings.CheckNato(_iconNatoSprite, _iconColor, _iconNatoColor);
	}

	public virtual bool IsVisible()
	{
		if(_unit != null)
		{
			// A unit is hidden when it is stored. It is also hidden when its cell's structure has
			// its own IntelMapIcon and is not a road, river or village. It is hidden when it is
			// not airborne and shares the cell with an air unit. Finally, it is hidden when its
			// occupancy is neither Air nor Any and the cell has a ground unit.
			if(_unit.IsStored || (_unit.Cell.HasStructure && _unit.Cell.Structure.HasComponent<IntelMapIcon>() && _unit.Cell.Structure.StructureType != StructureType.Road && _unit.Cell.Structure.StructureType != StructureType.River && _unit.Cell.Structure.StructureType != StructureType.Village || (_unit.CurrentOccupancyType != OccupancyType.Air && _unit.Cell.HasUnit(OccupancyType.Air) || _unit.CurrentOccupancyType != OccupancyType.Air && _unit.CurrentOccupancyType != OccupancyType.Any && _unit.Cell.HasUnit(OccupancyType.Ground))))
			{
				return false;
			}
		}
		
		// Human-owned and neutral objects always pass this check. Other objects pass only while
		// the human player detects them.
		if(_cellObject.PlayerType == PlayerType.Human || _cellObject.PlayerType == PlayerType.Neutral || _cellObject.HasDetectable && _cellObject.Detectable.IsDetectedBy(PlayerType.Human))
		{
			return true;
		}
		
		return false;
	}

	public void GetIconStatusIcons(List<IntelMapIconDescription> sprites, IntelMap.MapFilter mapFilter)
	{
		for (int index = 0; index < _iconModifiers.Count; index++)
		{
			_iconModifiers[index].AppendIntelStatusIcon(sprites, mapFilter);
		}
	}

	// Marker for player tells us unit is visible, meaning we can update our last known position.
	public void OnMyDetectableBecameDetected(IDetectionSource detectionSource, bool skipAnimation)
	{
		// Only detections by the human player move the last known position.
		if (detectionSource.DetectingPlayerType == PlayerType.Human && _cellObject.Cell != null)
		{
			_lastDetectedCoordinate = _cellObject.Cell.Coordinate;
		}
	}

	public void OnMyDetectableBecameUndetected(bool skipAnimation)
	{

	}

	public void OnTurnStart()
	{
		UpdateLastDetected();
	}

	public void OnTurnEnd()
	{
		UpdateLastDetected();
	}

	private void UpdateLastDetected()
	{
		if (_detectable != null)
		{
			// The coordinate updates when the object has no Detectable or the human player detects
			// it. A stored unit keeps its previous coordinate.
			if (!_detectable.HasDetectable || _detectable.Detectable.IsDetectedBy(PlayerManager.Instance.HumanPlayer))
			{
				if (!HasUnit || !_unit.IsStored)
					_lastDetectedCoordinate = _cellObject.Cell.Coordinate;
			}
		}
	}

	public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
	{
		// Any occupation change marks the map dirty. The guard skips this when no UIManager
		// exists.
		if (UIManager.HasInstance)
			UIManager.Instance.IntelMap.MarkDirty();
	}
}

[RequireComponent(typeof(RationStorage))]
public class IntelMapRationIcon : IntelMapIcon
{
	private RationStorage _rationStorage;

	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);
		_rationStorage = GetComponent<RationStorage>();
	}

	public override string GetInfoText()
	{
		// Shows current/max stock, semi-transparent white while stock is above zero and red at
		// zero. For example, 0 of 10 renders "0/10" in #FF0000FF.
		return string.Format("<color={2}>{0}/{1}</color>", _rationStorage.CurrentGoodsAmount, _rationStorage.MaxGoodsAmount, "#" + ColorUtility.ToHtmlStringRGBA(_rationStorage.CurrentGoodsAmount > 0 ? new Color(1, 1, 1, 0.5f) : Color.red));
	}
}

[RequireComponent(typeof(Village))]
public class IntelMapVillageIcon : IntelMapIcon
{
	[Tooltip("The sprite that is displayed on the intel map when the waterworks is not broken down.")]
	[SerializeField]
	private Sprite _waterworksSprite;
	[Tooltip("The NATO sprite that is displayed on the intel map when the waterworks is not broken down.")]
	[SerializeField]
	private Sprite _natoWaterworksSprite;
	[Tooltip("The sprite that is displayed on the intel map when the waterworks is broken down.")]
	[SerializeField]
	private Sprite _brokenDownSprite;
	[Tooltip("The NATO sprite that is displayed on the intel map when the waterworks is broken down.")]
	[SerializeField]
	private Sprite _natoBrokenDownSprite;

	[SerializeField]
	private Sprite _villageHighwaySprite;
	[SerializeField]
	private Sprite _villageNATOHighwaySprite;
	[SerializeField]
	private Sprite _waterworksHighwaySprite;
	[SerializeField]
	private Sprite _natoWaterworksHighwaySprite;
	[SerializeField]
	private Sprite _brokenDownHighwaySprite;
	[SerializeField]
	private Sprite _natoBrokenDownHighwaySprite;

	private Village _village;
	private HighwayAccessChain _highwayAccess;


	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);
		_village = GetComponent<Village>();
		_highwayAccess = GetComponent<HighwayAccessChain>();
	}

	public override Sprite GetIconSprite()
	{
		// Highway-connected villages use the highway sprite set. Both sets use the same
		// precedence: broken waterworks, then working waterworks, then the plain village sprite.
		if (_highwayAccess != null && _highwayAccess.IsConnectedToHighway)
		{
			if (_village.HasWaterworks)
			{
				if (_village.Waterworks.IsBroken)
				{
					return GameSettings.CheckNatoSprites(_brokenDownHighwaySprite, _natoBrokenDownHighwaySprite);
				}
				else
				{
					return GameSettings.CheckNatoSprites(_waterworksHighwaySprite, _natoWaterworksHighwaySprite);
				}
			}
			else
			{
				return GameSettings.CheckNatoSprites(_villageHighwaySprite, _villageNATOHighwaySprite);
			}
		}

		if (_village.HasWaterworks)
		{
			if (_village.Waterworks.IsBroken)
			{
				return GameSettings.CheckNatoSprites(_brokenDownSprite, _natoBrokenDownSprite);
			}
			else
			{
				return GameSettings.CheckNatoSprites(_waterworksSprite, _natoWaterworksSprite);
			}
		}

		// A village with no waterworks and no highway link uses the standard icon.
		return base.GetIconSprite();
	}

}
