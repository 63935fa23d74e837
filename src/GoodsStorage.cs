using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Abstract class used for creating a GoodStorage component which stores a finite amount of a specific type of goods.
/// </summary>
public abstract class GoodsStorage : StructureBehaviour, IStatusIconDisplayer, IGoodsReciever, IGoodsStore, ISavablePost
{
    /// <summary>
    /// The type of goods that this object can store.
    /// </summary>
    public abstract GoodsType GoodsType { get; }

    /// <summary>
    /// Whether or not this storage just always has an infinite supply of goods.
    /// </summary>
    [Tooltip("Whether or not this storage just always has an infinite supply of goods.")]
    [SerializeField]
    protected bool _infiniteStorage;

    /// <summary>
    /// The maximum number of goods that this storage can store (if applicable).
    /// </summary>
    [Tooltip("The maximum number of goods that this storage can store (if applicable).")]
    [SerializeField]
    [ExposeIf("_infiniteStorage", false)]
    [MinValue(1)]
    protected int _maxAmount = 1;

    /// <summary>
    /// The number of goods that this storage starts with in storage (if applicable).
    /// </summary>
    [Tooltip("The number of goods that this storage starts with in storage (if applicable).")]
    [SerializeField]
    [ExposeIf("_infiniteStorage", false)]
    [MinValue(0)]
    protected int _startingAmount;

    /// <summary>
    /// Fully restock if the right goods are delivered.
    /// </summary>
    [Tooltip("Fully restock if the right goods are delivered.")]
    [SerializeField]
    [ExposeIf("_infiniteStorage", false)]
    protected bool _fullyRestock;

    /// <summary>
    /// Can goods be collected from this goods storage
    /// </summary>
    [Tooltip("Can goods be collected from this goods storage")]
    [SerializeField]
    private bool _isSuppyPoint = true;

    [SerializeField]
    private GoodsStorage _proxyStorage;

    [SerializeField]
    private bool _isVisibleInGarrison;

    [SaveValue]
    protected int _currentAmount;

    private List<IGoodsStorageListener> _storageListeners = new List<IGoodsStorageListener>();


    /// <summary>
    /// The maximum number of goods that this storage can store (if applicable).
    /// </summary>
    public int MaxGoodsAmount { get { return HasProxyStorage ? _proxyStorage.MaxGoodsAmount : _maxAmount; } }

    /// <summary>
    /// The number of goods currently held in this storage.
    /// </summary>
    public int CurrentGoodsAmount { get { return HasProxyStorage ? _proxyStorage.CurrentGoodsAmount : _currentAmount; } }

    /// <summary>
    /// Whether or not there are no goods in this storage.
    /// </summary>
    public bool IsGoodsEmpty { get { return HasProxyStorage ? _proxyStorage.IsGoodsEmpty : _currentAmount == 0 && !_infiniteStorage; } }

    /// <summary>
    /// Whether or not this storage is full.
    /// </summary>
    public bool IsGoodsFull { get { return HasProxyStorage ? _proxyStorage.IsGoodsFull : _currentAmount == _maxAmount || _infiniteStorage; } }
    /// <summary>
    /// Whether or not the storage has any goods left in it (or has infinite storage).
    /// </summary>
    public virtual bool HasGoods { get { return HasProxyStorage ? _proxyStorage.HasGoods : _currentAmount > 0 || _infiniteStorage; } }

    /// <summary>
    /// The proportion of the storage that remains.
    /// </summary>
    public float ProportionRemaining { get { return (float)_currentAmount / _maxAmount; } }

    public bool InfiniteStorage { get { return HasProxyStorage ? _proxyStorage.InfiniteStorage : _infiniteStorage; } }

    public string SaveClassName { get { return GetType().Name; } }

    /// <summary>
    /// Can goods be collected from this goods storage
    /// </summary>
    public bool IsSupplyPoint { get { return _isSuppyPoint; } }

    public GoodsStorage ProxyStorage { get { return _proxyStorage; } }
    public bool HasProxyStorage { get { return _proxyStorage != null; } }

    /// <summary>
    /// Gets the sprite to display as the status icon when this goods storage holds goods.
    /// </summary>
    /// <returns></returns>
    public abstract Sprite GetStatusIcon();

    public bool IsVisibleInGarrison()
    {
        return _isVisibleInGarrison;
    }

    private void Awake()
    {
        GetComponentsInChildren(_storageListeners);
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        // Initialize the storage to the maximum amount if infinite, otherwise to the starting amount.
        if (_infiniteStorage)
        {
            _currentAmount = _maxAmount;
        }
        else
        {
            _currentAmount = _startingAmount;
        }

        if (!HasProxyStorage)
        {
            _storageListeners.ForEach(s => s.OnAddGoods(GoodsType, _currentAmount));
        }
    }

    public void SetInfiniteStorage(bool infiniteStorage)
    {
        FullyRestock();
        _infiniteStorage = infiniteStorage;
    }

    /// <summary>
    /// Removes an amount of goods from the goods storage.
    /// </summary>
    /// <param name="amount"></param>
    public virtual void RemoveGoods(int amount)
    {
        if (!_infiniteStorage && HasProxyStorage)
        {
            _proxyStorage.RemoveGoods(amount);
        }
        else if (!_infiniteStorage)
        {
            _currentAmount = Mathf.Max(0, _currentAmount - amount);
            _storageListeners.ForEach(s => s.OnRemoveGoods(GoodsType, _currentAmount));
        }
    }

    /// <summary>
    /// Adds an amount of goods back to the goods storage.
    /// </summary>
    /// <param name="amount"></param>
    public void AddGoods(int amount)
    {
        if (!_infiniteStorage && !HasProxyStorage)
        {
            _currentAmount = Mathf.Min(_maxAmount, _currentAmount + amount);
            _storageListeners.ForEach(s => s.OnAddGoods(GoodsType, _currentAmount));
        }
    }

    /// <summary>
    /// Recieves goods of the specified type.
    /// </summary>
    /// <param name="goods"></param>
    /// <param name="amount"></param>
    public void RecieveGoods(GoodsType goods, int amount)
    {
        if (!_infiniteStorage && !HasProxyStorage)
        {
            if (_fullyRestock)
            {
                FullyRestock();
            }
            else
            {
                _currentAmount = Mathf.Min(_maxAmount, _currentAmount + amount);
                _storageListeners.ForEach(s => s.OnAddGoods(GoodsType, _currentAmount));
            }
        }
    }

    public void FullyRestock()
    {
        if (!_infiniteStorage && !HasProxyStorage)
        {
            _currentAmount = _maxAmount;
            _storageListeners.ForEach(s => s.OnAddGoods(GoodsType, _currentAmount));
        }
    }

    public void SetCurrentGoodsAmount(int amount)
    {
        if(!_infiniteStorage && !HasProxyStorage)
        {
            _currentAmount = amount;
            _storageListeners.ForEach(s => s.OnAddGoods(GoodsType, _currentAmount));
        }
    }

    public StatusType GetStatusType()
    {
        return StatusType.Storage;
    }
    public StatusIconLevel GetStatusIconLevel()
    {
        return StatusIconLevel.Normal;
    }

    public bool ShouldShowStatusIcon()
    {
        return _currentAmount > 0;
    }

    public string GetStatusIconTooltip()
    {
        return "Transporting " + StringUtils.Titelize(GoodsType.ToString()).ToLower();
    }

    public bool CanRecieveGoodsNow(GoodsType goods)
    {
        if (goods != GoodsType || HasProxyStorage)
        {
            return false;
        }
        return _currentAmount < _maxAmount;
    }

    public void OnWasLoaded()
    {
        if(!HasProxyStorage)
        {
            GetComponentsInChildren(_storageListeners);
            _storageListeners.ForEach(s => s.OnAddGoods(GoodsType, _currentAmount));
        }
    }
}
