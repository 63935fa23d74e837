/*
 * Base component for objects placed on the hex grid. Awake caches sibling components, collects
 * listener components, indexes goods storages by goods type, and registers with the cell manager
 * and the initializer. Initialize is the IInitializable entry point. It puts the object in the
 * cell under its position, resolves its player, and occupies the cell between the pre- and
 * post-registration hooks. Cell changes come in through OnCellChanged and are passed on to
 * occupation listeners. Removal runs through RemoveObject, which vacates the cell, notifies
 * subclass and lifetime listeners, and deactivates the GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CellObject : MonoBehaviour, IInitializable, ICellMovementListener, IIconable
{
	public const int MaxNameLength = 25;

	[Tooltip("The sqaure icon that is show when this object is selected (and in other places).")]
	[SerializeField]
	protected Sprite _portraitIcon;

	[Tooltip("Used to identify groups of objects in the scenario components.")]
	[SerializeField, BitField, SaveValue]
	protected int _objectiveGroupMask;

	[Tooltip("The army that this object belongs to, also determines the the player that controls this object.")]
	[SerializeField, SaveValue]
	protected ArmyType _army = ArmyType.Neutral;

	[SaveValue]
	private bool _wantsToOccupyCell = true;

	/// <summary>
	/// Only OnCellChanged assigns this in this class.
	/// </summary>
	private Cell _cell;

	// This property should be accessed by sub classes
	protected Player _player;

	// This property should be accessed by sub classes
	protected SelectableObject _selectableObject;

	// This property should be accessed by sub classes
	protected Health _health;

	// This property should be accessed by sub classes
	protected Detectable _detectable;

	private CellObjectState _state;
	/// <summary>
	/// Filled in Awake without this object itself. Otherwise OnUnitEnteredMyCell would relay the
	/// call to itself and recurse without end.
	/// </summary>
	private List<ICellMovementListener> _cellMovementListeners = new List<ICellMovementListener>();
	/// <summary>
	/// Gathered from this object and its children, excluding this object.
	/// </summary>
	private List<ICellObjectOccupationListener> _cellObjectOccupationListeners = new List<ICellObjectOccupationListener>();

	/// <summary>
	/// Indexed by (int)GoodsType and sized EnumCount.GoodsType. A slot stays null when no storage
	/// of that type exists.
	/// </summary>
	protected GoodsStorage[] _goodsStorages;
	private ITurnListener[] _turnListeners;


	public abstract CellObjectType CellObjectType { get; }
	public ArmyType Army { get { return _army; } }
	public PlayerType PlayerType { get { return _army.GetPlayerType(); } }

	public Sprite PortraitIcon { get { return _portraitIcon; } }
	public abstract Sprite FullIcon { get; }

	public bool WantsToOccupyCell { get { return _wantsToOccupyCell; } }
	/// <summary>
	/// Requires Cell to be set, because it asks that cell whether this object is its occupant.
	/// </summary>
	public bool IsOccupyingCell { get { return Cell.IsOccupiedBy(this); } }

	public Cell Cell { get { return _cell; } }
	public Player Player { get { return _player; } }
	public SelectableObject SelectableObject { get { return _selectableObject; } }

	public Health Health { get { return _health; } }
	public bool HasHealth { get { return _health != null; } }

	public Detectable Detectable { get { return _detectable; } }
	public bool HasDetectable { get { return _detectable != null; } }

	public CellObjectState State { get { return _state; } }
	/// <summary>
	/// Objects that are Initializing or Removing count as not alive.
	/// </summary>
	public bool IsAlive { get { return _state == CellObjectState.SummoningFinished || _state == CellObjectState.Operational; } }
	public bool IsInitializing { get { return _state == CellObjectState.Initializing; } }
	public static bool IsNotNullAndInitialized(CellObject cellObject) { return cellObject != null && !cellObject.IsInitializing; }


	public bool TryGetComponent<T>(out T component)
	{
		component = GetComponent<T>();
		return component != null;
	}


	protected virtual void Awake()
	{
		_health = GetComponent<Health>();
		_detectable = GetComponent<Detectable>();
		_selectableObject = GetComponent<SelectableObject>();

		RefreshCellObjectOccupationListeners();
		RefreshTurnListeners();

		GetComponents(_cellMovementListeners);
		// CellObject is itself an ICellMovementListener, so GetComponents returns it too.
		_cellMovementListeners.RemoveAll( l => l == this );

		GoodsStorage[] goodsStorages = GetComponents<GoodsStorage>();
		_goodsStorages = new GoodsStorage[EnumCount.GoodsType];
		for (int i=0; i<goodsStorages.Length; i++)
		{
			// If two storages report the same GoodsType, the later one overwrites the earlier in
			// that slot.
			_goodsStorages[(int)goodsStorages[i].GoodsType] = goodsStorages[i];
		}

		CellManager.Instance.AddCellObject(this);
		Initializer.Register(this, InitializerOrder.Default);
	}

	public virtual void Initialize()
	{
		// The target cell is found from the world position, so the object must already be placed
		// over a valid cell.
		Cell cell = CellManager.Instance.GetCellAtPosition(transform.position);
		if (cell != Cell)
		{
			cell.AddCellObject(this);
		}

		_player = _army.GetPlayer();

		ICellRegistrationListener[] listeners = GetComponents<ICellRegistrationListener>();
		for (int i=0; i<listeners.Length; i++)
		{
			listeners[i].PreCellRegistration(this);
		}

		// From here IsInitializing is false. The OccupyCell call below therefore reaches
		// occupation listeners, which NotifyCellOccupationListeners skips while initializing.
		_state = CellObjectState.Operational;

		if (WantsToOccupyCell)
		{
			OccupyCell(Cell, null);
		}

		for (int i=0; i<listeners.Length; i++)
		{
			listeners[i].PostCellRegistration();
		}
	}

	/// <summary>
	/// Public so the listener cache can be rebuilt after Awake, for example when child components
	/// change.
	/// </summary>
	public void RefreshCellObjectOccupationListeners()
	{
		GetComponentsInChildren(_cellObjectOccupationListeners);
		_cellObjectOccupationListeners.RemoveAll(o => o == this as ICellObjectOccupationListener);
	}

	public void RefreshTurnListeners()
	{
		_turnListeners = GetComponents<ITurnListener>();
	}

	/// <summary>
	/// The new army is accepted only if it maps to the same player type as the current one.
	/// Otherwise the call does nothing and no IArmyListener is told.
	/// </summary>
	public void SetArmy(ArmyType armyType)
	{
		if (armyType.GetPlayerType() == Army.GetPlayerType())
		{
		    _army = armyType;

			IArmyListener[] listeners = GetComponents<IArmyListener>();
			for (int i=0; i<listeners.Length; i++)
			{
				listeners[i].OnSetArmy(_army);
			}
		}
	}

	/// <summary>
	/// A null new cell means the object left its cell. Listeners then get a null new cell and
	/// isOccupyingNewCell set to false.
	/// </summary>
	public void OnCellChanged(Cell newCell)
	{
		var oldCell = _cell;

		_cell = newCell;
		if (_cell != null)
		{
			if (oldCell == null)
			{
				// In this situation we are being initialized.
				transform.position = _cell.Position;
			}

			// Occupying takes over the notification. If the object does not want to occupy,
			// listeners are told it is in the cell without occupying it.
			if (!IsInitializing && WantsToOccupyCell)
			{
				OccupyCell(_cell, oldCell);
				return; // Notification done by OccupyCell;
			}
		}

		NotifyCellOccupationListeners(_cell, oldCell, false);
	}

	public virtual void OnTurnStart()
	{
		for (int i=0; i<_turnListeners.Length; i++)
		{
			_turnListeners[i].OnTurnStart();
		}
	}

	public virtual void OnTurnEnd()
	{
		for (int i=0; i<_turnListeners.Length; i++)
		{
			_turnListeners[i].OnTurnEnd();
		}
	}

	public virtual void OnBuilt() 
	{
		var buildListeners = new List<IBuildListener>();
		GetComponents<IBuildListener>(buildListeners);
		buildListeners.ForEach(b => b.OnBuilt());
	}

	/// <summary>
	/// Only an Operational object is removed. A second call made while Removing does nothing,
	/// because RemoveObject has already changed the state.
	/// </summary>
	public void Kill()
	{
		switch(_state)
		{
		case CellObjectState.Operational:
			RemoveObject();
			break;
		}
	}

	/// <summary>
	/// Clearing the flag keeps later cell changes from re-occupying. Listeners get the same cell as
	/// both new and old, with occupation false.
	/// </summary>
	public void VacateCell()
	{
		_wantsToOccupyCell = false;
		Cell.Vacate(this);
		NotifyCellOccupationListeners(Cell, Cell, false);
	}

	/// <summary>
	/// Passing the current cell as both arguments takes the same-cell branch of the private
	/// overload, which calls Cell.Occupy and notifies.
	/// </summary>
	public bool OccupyCell()
	{
		return OccupyCell(Cell, Cell);
	}

	/// <summary>
	/// Same state guard as Kill.
	/// </summary>
	public void Remove()
	{
		switch(_state)
		{
		case CellObjectState.Operational:
			RemoveObject();
			break;
		}
	}

	/// <summary>
	/// Returns null when the object has no storage for that goods type.
	/// </summary>
	public GoodsStorage GetGoodsStorage(GoodsType goods) { return _goodsStorages[(int)goods]; }

	/// <summary>
	/// With mask 0b0110 and groupMask 0b0011, the AND is 0b0010, so this is true.
	/// </summary>
	public bool IsInAnyGroup(int groupMask)
	{
		return (_objectiveGroupMask & groupMask) != 0;
	}

	/// <summary>
	/// With the same values, 0b0010 differs from 0b0011, so this is false. An empty groupMask
	/// always yields true.
	/// </summary>
	public bool IsInAllGroups(int groupMask)
	{
		return (_objectiveGroupMask & groupMask) == groupMask;
	}

	public void AddToGroups(int groupMask)
	{
		_objectiveGroupMask |= groupMask;
	}

	public void RemoveFromGroups(int groupMask)
	{
		_objectiveGroupMask &= ~groupMask;
	}

	public void ClearGroups()
	{
		_objectiveGroupMask = 0;
	}

	#region ICellMovementListener

	public virtual void OnUnitEnteredMyCell(Unit unit)
	{
		for (int i=0; i<_cellMovementListeners.Count; i++)
		{
			_cellMovementListeners[i].OnUnitEnteredMyCell(unit);
		}
	}

	public virtual void OnUnitExitedMyCell(Unit unit)
	{
		for (int i=0; i<_cellMovementListeners.Count; i++)
		{
			_cellMovementListeners[i].OnUnitExitedMyCell(unit);
		}
	}

	#endregion

	/// <summary>
	/// Listeners are not called while the object is still initializing.
	/// </summary>
	private void NotifyCellOccupationListeners(Cell newCell, /*May be null*/ Cell oldCell, bool isOccupyingNewCell)
	{
		if (IsInitializing)
		{
			return;
		}

		for (int i=0; i<_cellObjectOccupationListeners.Count; i++)
		{
			_cellObjectOccupationListeners[i].OnMyCellOccupationChanged(newCell, oldCell, isOccupyingNewCell);
		}
	}

	/// <summary>
	/// For a different cell, the object is handed to that cell's AddCellObject and the result is
	/// read back from IsOccupyingCell. Only the same-cell branch calls Occupy and notifies here.
	/// </summary>
	private bool OccupyCell(Cell newCell, Cell oldCell)
	{
		_wantsToOccupyCell = true;

		bool occupyingNewCell = false;
		if (newCell != Cell)
		{
			newCell.AddCellObject(this);
			occupyingNewCell = IsOccupyingCell;
		}
		else
		{
			occupyingNewCell = Cell.Occupy(this);
			NotifyCellOccupationListeners(Cell, oldCell, occupyingNewCell);
		}

		return occupyingNewCell;
	}

	private void OnDestroy()
	{
		if (Cell != null)
		{
			Cell.RemoveCellObject(this);
		}
	}

	/// <summary>
	/// The state is changed first, so Kill and Remove ignore repeated calls and IsAlive is false
	/// inside every callback below. The subclass OnRemove runs before the component lifetime
	/// listeners, and deactivation comes last.
	/// </summary>
	private void RemoveObject()
	{
		_state = CellObjectState.Removing;
		PlayerManager.Instance.MarkForDestruction(this);
		Initializer.Deregister(this);

		VacateCell();
		OnRemove();

		ICellObjectLifetime[] lifetimeListeners = GetComponents<ICellObjectLifetime>();
		for (int i=0; i<lifetimeListeners.Length; i++)
		{
			lifetimeListeners[i].OnRemove();
		}

		gameObject.SetActive(false);
	}

	protected abstract void OnRemove();

	/// <summary>
	/// A null or destroyed behaviour gives false. A behaviour with no CellObject on its GameObject
	/// counts as alive. Otherwise the result is IsAlive.
	/// </summary>
	public static bool CheckAlive(MonoBehaviour behaviour)
	{
		if (behaviour == null)
		{
			return false;
		}

		CellObject cellObject = behaviour.GetComponent<CellObject>();
		return cellObject == null || cellObject.IsAlive;
	}
}
