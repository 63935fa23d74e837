/*
 * Serves colors, sprites, textures and ping styles, all set in the inspector, from a singleton,
 * looked up by enum value or by name. Most getters cast the enum to an int and use it as an index
 * into a list laid out in that enum's order. Each list must therefore hold an entry for every
 * value that callers pass. Rank icons come from one of two lists, chosen by army. Ping styles are
 * found by name, with a warning and a fallback when the name is missing.
 */
using Insurgency.ImageEffects;
using System;
using System.Collections.Generic;
using UnityEngine;

public class InkPot : SingletonBehaviour<InkPot>
{
    /// <summary>
    /// Pairs a lookup name with a style; GetPingSwatch matches the name exactly and is
    /// case-sensitive.
    /// </summary>
    [Serializable]
    public struct PingSwatch
    {
        public string name;
        public PingStyle style;
    }

    [SerializeField]
    private List<PingSwatch> _pingSwatches;

    [Header("Path Colors")]
    [SerializeField]
    private Color _currentMoveColor = Color.green;
    [SerializeField]
    private Color _currentAttackColor = Color.red;
    [SerializeField]
    private Color _multiTurnColor = Color.grey;
    [SerializeField]
    private Color _adjacentPathColor = Color.grey;
    /// <summary>
    /// The default list holds a single null entry, so only marker value 0 can be looked up until
    /// more entries are added.
    /// </summary>
    [SerializeField, EnumIndexed(typeof(TurnMarkerType))]
    private List<Sprite> _turnMarkerSprites = new List<Sprite>() { null };

    [Header("Selection Colors")]
    [SerializeField, EnumIndexed(typeof(PlayerType))]
    private Color[] _selectionReticuleColors;

    [Header("Intel Map")]
    [SerializeField, EnumIndexed(typeof(ContactType))]
    private List<Color> _contactPinColors = new List<Color>() { Color.red };
    [SerializeField, EnumIndexed(typeof(ContactType))]
    private List<Sprite> _contactPinSprites = new List<Sprite>() { null };
    [SerializeField, EnumIndexed(typeof(StatusIconLevel))]
    private List<Color> _statusIconLevels = new List<Color>() { Color.red };
    [SerializeField, EnumIndexed(typeof(StatusType))]
    private List<Sprite> _statusTypeIcon = new List<Sprite>() { null };
    /// <summary>
    /// These lists start empty, so any lookup into them throws ArgumentOutOfRangeException until
    /// they are filled in the inspector.
    /// </summary>
    [SerializeField, EnumIndexed(typeof(JunctionType))]
    private List<Color> _junctionColors = new List<Color>();
    [SerializeField, EnumIndexed(typeof(ArmyType))]
    private List<Sprite> _armyFlags = new List<Sprite>();
    [SerializeField, EnumIndexed(typeof(ArmyType))]
    private List<Texture2D> _armyFlagTextures = new List<Texture2D>();
    [SerializeField, EnumIndexed(typeof(GoodsType))]
    private List<Sprite> _goodsIcons = new List<Sprite>();
    [SerializeField]
    private List<Sprite> _playerRanks = new List<Sprite>();
    [SerializeField]
    private List<Sprite> _enemyRanks = new List<Sprite>();
    [SerializeField]
    private Color _bridgeColor = Color.black;

    #region Properties
    public Color CurrentPathColor { get { return _currentMoveColor; } }
	public Color CurrentAttackColor { get { return _currentAttackColor; } }
	public Color MultiTurnColor { get { return _multiTurnColor; } }
	public Color AdjacentPathColor { get { return _adjacentPathColor; } }
    /// <summary>
    /// Returns the list itself, so a caller that changes it changes the shared colors.
    /// </summary>
    public List<Color> JunctionColors { get { return _junctionColors; } }
    public Color BridgeColor { get { return _bridgeColor; } }
    #endregion
    
    public Sprite GetSprite(TurnMarkerType markerType)
    {
        // An out-of-range marker throws instead of returning null, unlike GetRankIcon.
        return _turnMarkerSprites[(int)markerType];
    }

    /// <summary>
    /// Ranks are 1-based. For example, rank 1 returns element 0, while rank 3 with only two entries
    /// returns null. Armies not listed in the switch also get null.
    /// </summary>
    public Sprite GetRankIcon(ArmyType army, int rank)
    {
        switch (army)
        {
            case ArmyType.USArmy:
            case ArmyType.AfghanArmy:
                if (rank > 0 && rank <= _playerRanks.Count)
                    return _playerRanks[rank - 1];
                break;
            case ArmyType.Militia:
            case ArmyType.Taliban:
                if (rank > 0 && rank <= _enemyRanks.Count)
                    return _enemyRanks[rank - 1];
                break;
        }
        return null;
    }

	public PingStyle GetPingSwatch(string name)
	{
		// FindIndex stops at the first match, so if two swatches share a name, the first one wins.
		var index = _pingSwatches.FindIndex(p => p.name == name);
        if (index >= 0)
        {
            return _pingSwatches[index].style;
        }
        
        Debug.LogWarningFormat("Cannot find Ping Swatch '{0}'", name);
        // A missing name logs a warning and returns a default-constructed style instead of
        // throwing.
        return new PingStyle();
	}

    public Color GetSelectionColor(PlayerType playerType)
    {
        return _selectionReticuleColors[(int)playerType];
    }
    public Color GetContactPinColor(ContactType contactType)
    {
        return _contactPinColors[(int)contactType];
    }
    public Sprite GetContactPinSprite(ContactType contactType)
    {
        return _contactPinSprites[(int)contactType];
    }
    public Color GetStatusColor(StatusIconLevel statusLevel)
    {
        return _statusIconLevels[(int)statusLevel];
    }
    public Sprite GetStatusIcon(StatusType statusType)
    {
        return _statusTypeIcon[(int)statusType];
    }
    public Sprite GetArmyFlag(ArmyType army)
    {
        // Flags and flag textures are separate lists indexed by the same army value, so their
        // orders must match.
        return _armyFlags[(int)army];
    }
    public Texture2D GetArmyFlagTexture(ArmyType army)
    {
        return _armyFlagTextures[(int)army];
    }
    public Sprite GetGoodsIcon(GoodsType goodsType)
    {
        return _goodsIcons[(int)goodsType];
    }
}
