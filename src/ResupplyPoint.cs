using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Can resupply units with rations at the beggining of their owner's turn.
///
/// If the ResupplyPoint is connected to a FOB, Ammo from that FOB is dispensed when it is on the user's team.
/// </summary>
[RequireComponent(typeof(UnitStorage), typeof(Structure))]
[RequireComponent(typeof(RationStorage))]
public class ResupplyPoint : StructureBehaviour, ITurnListener
{
    #region FIELDS
    public enum ResupplyMode
    {
        FullResupply,
        PartialResupply
    }

    [Tooltip("The resupply mode that this garrison performs.")]
    [SerializeField]
    private ResupplyMode _garrisonResupplyMode;

    [Tooltip("The amount of supply this garrison will restore when re-supplying (if applicable).")]
    [ExposeIf("_garrisonResupplyMode", ResupplyMode.PartialResupply)]
    [SerializeField] 
    private int _garrisonResupplyAmount = 1;

    [Tooltip("Resupply garrisonned units even when storage is empty.")]
    [SerializeField] 
    private bool _alwaysResupply;

    [Tooltip("The supply types that this garrison can re-supply.")]
    [SerializeField, EnumMask]
    private GoodsType _garrisonResupplyTypes = (GoodsType)EnumMask.Everything;

    [Tooltip("The number of cells in a radius around this garrison that a unit can perform an InstantResupplyAction in.")]
    [MinValue(0)]
    [SerializeField]
    private int _instantResupplyActionRadius;

    [Tooltip("The number of cells in a radius around this garrison that automatic emergency re-supplies will be performed in.")]
    [MinValue(0)]
    [SerializeField]
    private int _emergencyResupplyRadius;

    [Tooltip("The supply types that this garrison can perform an automatic emergency re-supply with.")]
    [SerializeField, EnumMask]
    private GoodsType _emergencyResupplyTypes = (GoodsType)EnumMask.Everything;

    [Tooltip("Whether or not this resupply point also resupplies ammo.")]
    [SerializeField]
    private bool _resupplyAmmo = true;

    private UnitStorage _unitStorage;
    private RationStorage _rationStorage;
    private AmmoStorage _ammoStorage;
    
    /// <summary>
    /// Units already charged by TryUseResupply(Unit, ...) since the last OnTurnStart. Later
    /// requests for them succeed without charging again.
    /// </summary>
    private List<Unit> _unitsSuppliedThisTurn = new List<Unit>();
    /// <summary>
    /// Buffer reused by GetCellsInRadius on every highlight.
    /// </summary>
    private List<Cell> _resupplyCells = new List<Cell>();
    #endregion

    #region PROPERTIES
    /// <summary>
    /// The number of cells in a radius around this garrison that a unit can perform an InstantResupplyAction in.
    /// </summary>
    public int InstantResupplyActionRadius    { get { return _instantResupplyActionRadius; } }
    public int EmergencyResupplyRadius        { get { return _emergencyResupplyRadius; } }
    public GoodsType EmergencyResupplyTypes { get { return _emergencyResupplyTypes; } }

    /// <summary>
    /// Whether or not the resupply point has rations available (or has no ration storage).
    /// </summary>
    public bool HasRations { get { return _rationStorage == null || !_rationStorage.IsGoodsEmpty; } }
    #endregion

    #region UNITY_CALLBACKS
    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        // RationStorage and UnitStorage are required components, but AmmoStorage may be absent, so
        // _ammoStorage is null-checked before use.
        _rationStorage = GetComponent<RationStorage>();
        _unitStorage = GetComponent<UnitStorage>();
        _ammoStorage = GetComponent<AmmoStorage>();
    }
    #endregion

    #region INTERFACE_METHODS
    /// <summary>
    /// Clears the list of units supplied this turn.
    /// </summary>
    public void OnTurnStart()
    {
        _unitsSuppliedThisTurn.Clear();
    }

    /// <summary>
    /// Garrison restock passes consumeSupply false, so it never draws rations. It still needs
    /// non-empty storage unless _alwaysResupply is set.
    /// </summary>
    public void OnTurnEnd()
    {
        // Restock garrisoned units' resupplies
        if(_unitStorage != null)
        {
            var storedUnits = _unitStorage.StoredUnits;
            for (int i = 0; i < storedUnits.Count; i++)
            {
                // If the unit consumes goods (and it wants the goods the garrison has)
                if (storedUnits[i].HasGoodsConsumer && !storedUnits[i].GoodsConsumer.IsGoodsFull
                    && _garrisonResupplyTypes.Contains(storedUnits[i].GoodsConsumer.GoodsType))
                {
                    // Restock that supply according to the garrison's stock.
                    TryResupply(storedUnits[i], _garrisonResupplyAmount, _garrisonResupplyMode == ResupplyMode.FullResupply, false);
                }
            }
        }
    }
    #endregion

    #region METHODS
    /// <summary>
    /// Attempts to resupply the specified unit.
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="amount"></param>
    private void TryResupply(Unit unit, int amount, bool fullyResupply, bool consumeSupply)
    {
        if (unit.GoodsConsumer.IsGoodsFull)
        {
            return;
        }

        // Costs one ration when consumeSupply is set, whatever the amount, and proceeds even with
        // empty storage when _alwaysResupply is set.
        if (!_rationStorage.IsGoodsEmpty || _alwaysResupply)
        {
            if (consumeSupply)
            {
                _rationStorage.RemoveGoods(1);
            }

            if (fullyResupply)
            {
                unit.GoodsConsumer.FullyRestock();
            }
            else
            {
                // Partial mode adds amount of the unit's own goods type.
                unit.GoodsConsumer.RecieveGoods(unit.GoodsConsumer.GoodsType, amount);
            }
        }        
    }

    /// <summary>
    /// Whether or not this <see cref="Structure"/> can supply the specified <see cref="Unit"/> with the specified amount.
    /// </summary>
    /// <param name="targetUnit"></param>
    /// <param name="amount"></param>
    public bool TryUseResupply(Unit targetUnit, int amount, bool consumeSupply)
    {
        // A unit charged earlier this turn passes for free, so repeated checks within one turn
        // cost it only once.
        if(_unitsSuppliedThisTurn.Contains(targetUnit))
        {
            return true;
        }

        if (_rationStorage.CurrentGoodsAmount >= amount)
        {
            // With consumeSupply false this only tests the stock. The unit is not recorded, so a
            // later consuming call still charges it.
            if (consumeSupply)
            {
                _unitsSuppliedThisTurn.Add(targetUnit);
                _rationStorage.RemoveGoods(amount);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Whether or not this <see cref="Structure"/> can supply this <see cref="Structure"/> with the specified amount.
    /// </summary>
    /// <param name="amount"></param>
    public bool TryUseResupply(int amount, bool consumeSupply)
    {
        // Has no per-unit tracking, so every consuming call removes amount.
        if (_rationStorage.CurrentGoodsAmount >= amount)
        {
            if (consumeSupply)
            {
                _rationStorage.RemoveGoods(amount);
            }
            return true;
        }

        return false;
    }
    #endregion

    private void Update()
    {
        // Does nothing until Initializer reports the game started.
        if(!Initializer.IsStarted)
        {
            return;
        }

        // Runs every frame during the owner's turn, so ammo flows to local ammo consumers whenever
        // there is stock and a unit is short of ammo.
        if (_resupplyAmmo && SingletonBehaviour<PlayerManager>.Instance.CurrentPlayer == _structure.Player && _ammoStorage != null && _ammoStorage.HasGoods && _unitStorage != null)
        {
            var storedUnits = _unitStorage.StoredUnits;
            for (int i = 0; i < storedUnits.Count; i++)
            {
                AmmoConsumer ammoConsumer = storedUnits[i].AmmoConsumer;
                if (ammoConsumer != null && !ammoConsumer.IsGoodsFull && ammoConsumer.AmmoSource == AmmoStorageSource.Local)
                {
                    Debug.Log(ammoConsumer);
                    // Takes the smaller of what the unit lacks and what is stored. For example,
                    // max 10, current 4 and stock 3 gives 3, which empties storage.
                    var amountToWithdraw = Mathf.Min(ammoConsumer.MaxGoodsAmount - ammoConsumer.CurrentGoodsAmount, _ammoStorage.CurrentGoodsAmount);
                    _ammoStorage.RemoveGoods(amountToWithdraw);
                    ammoConsumer.RecieveGoods(GoodsType.Ammo, amountToWithdraw);
                    
                    // Remaining units wait until stock returns.
                    if(_ammoStorage.IsGoodsEmpty)
                    {
                        break;
                    }
                }
            }
        }
    }

    public void TryFullyResupplyUnit(Unit unit)
    {
        // The amount is ignored in full mode, and this path consumes one ration.
        TryResupply(unit, 0, true, true);
    }


    public void HighlightInstantResupplyRadius()
    {
        SingletonBehaviour<CellManager>.Instance.GetCellsInRadius(_resupplyCells, this.Structure.Cell, _instantResupplyActionRadius, true);

        SingletonBehaviour<GameCamera>.Instance.HighlightWorld.PingCells(_resupplyCells, "ResupplyPoint");
    }
}
