using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

[SelectionBase]
[RequireComponent(typeof(SelectableObject), typeof(Detectable))]
// Base class for all playable pactwar units
public class Unit : CellObject, ISelectable, ITargetable, IHealthListener, IDetectableListener, INamable, IDetectable, IOmissionSource, ICustomSavable, ISavablePost, IGarrisonRule
{
    // The unique name of the unit; replaces # with a usage count or @ with the equivalent phonetic alphabet word
    [SerializeField, SaveValue, Tooltip("The unique name of the unit.\nReplaces # with a usage count or @ with the equivalent phonetic alphabet word")]
    private string _title;
    // The secondary name of the unit
    [SerializeField, SaveValue, Tooltip("The secondary name of the unit.")]
    private string _subtitle;
    // An overall description of the unit
    [SerializeField, TextArea, Tooltip("The unit's description for display in the UI.")]
    private string _description = "This unit does not have a description. Someone should write one. Probably Sam.";
    // The big icon for this unit that will be displayed in the base dialog
    [SerializeField, Tooltip("The big icon for this unit that will be displayed in the base dialog.")]
    private Sprite _unitIcon;
    // The type of unit; different unit types are referred to in different lists and dictionaries throughout the codebase
    [SerializeField, Tooltip("Which unit is this?")]
    private UnitType _unitType;
    // Which type of unit is this? Categories determine how units interact with each other.
    [SerializeField, Tooltip("The category that this unit belongs to.")]
    private UnitCategory _category;
    // Is the unit a easy target for militia?
    [SerializeField, Tooltip("Is the unit a easy target for militia?")]
    private bool _isSoftTarget;
    // The "layer" on a cell that this unit occupies; no tow units of the same occupancy type can exist together on the same cell
    [SerializeField, Tooltip("The \"layer\" on a cell that this unit occupies. No two units of the same occupancy type can exist together on the same cell.")]
    private OccupancyType _primaryOccupancyType;
    [SerializeField]
    private bool _allowAlternateOccupancy;
    [SerializeField]
    private bool _neverGarrison;

    // The layer that this unit is currently occupying
    private OccupancyType _currentOccupancyType;
    // Component that keeps track of this unit's consumption of resources
    private GoodsConsumer _goodsConsumer;
    // Component that keeps track of this unit's consumption of ammo
    private AmmoConsumer _ammoConsumer;
    // Component that manages the actions that this unit can take
    private ActionPoints _actionPoints;
    // Component that parents all "MoveUnitCommand" controllers
    private MoveAction _moveAction;
    // Storage that this unit is inside
    private UnitStorage _currentStorage;
    // Component that manages whether or not this unit can store other units
    private UnitStorage _unitStorage;
    // The unit's current stance
    private IUnitStance _currentStance;
    // The unit's current AI
    private UnitAI _ai;
    // Component that manages the unit's promotion (also called rank) 
    private UnitPromotion _promotion;
    // The unit's orders
    private UnitOrder _orders;
    // All unit actions available in the inspector for this unit
    private UnitAction[] _actions;
    // The latest command issued to unstore a unit
    private UnstoreUnitCommand _unstoreCommand;

    // The "sources" that make the unit unavailable during the current turn
    // A unit can have multiple omission sources but as soon as there's one source, the unit isn't available
    private List<IOmissionSource> _unitOmissionSources = new List<IOmissionSource>();
    // All "things" that prevent units from loading
    private List<ILoadingOmitter> _unitLoadingOmitters = new List<ILoadingOmitter>();

    // Can the unit perform any action this turn?
    private bool _canStillPerformActionsThisTurn = true;
    // All components that react to being stored/unstored
    private List<IUnitStoredListener> _storageListeners = new List<IUnitStoredListener>();
    // All components that react to being interrupted
    private List<IInterruptListener> _interruptListeners = new List<IInterruptListener>();

    // The unique name of the unit; replaces # with a usage count or @ with the equivalent phonetic alphabet word
    public string Title
    {
        get { return _title; }
    }

    // The secondary name of the unit
    public string Subtitle
    {
        get { return _subtitle; }
    }

    // An overall description of the unit
    public string Description
    {
        get { return _description; }
    }

    // The big icon for this unit that will be displayed in the base dialog
    public override Sprite FullIcon
    {
        get { return _unitIcon; }
    }

    // The type of unit; different unit types are referred to in different lists and dictionaries throughout the codebase
    public UnitType UnitType
    {
        get { return _unitType; }
    }

    // The category of this unit
    public UnitCategory UnitCategory
    {
        get { return _category; }
    }

    // Is the unit a easy target for militia?
    public bool IsSoftTarget
    {
        get { return _isSoftTarget; }
    }

    // The "layer" on a cell that this unit occupies; no tow units of the same occupancy type can exist together on the same cell
    public OccupancyType PrimaryOccupancyType
    {
        get { return _primaryOccupancyType; }
    }

    // Can this unit occupies the alternate "layer" on a cell that this unit occupies?
    public bool AllowAlternateOccupancy
    {
        get { return _allowAlternateOccupancy; }
    }

    // Whether the unit will never garrison
    public bool NeverGarrison
    {
        get { return _neverGarrison; }
    }

    // The alternate (opposite) "layer" on a cell that that this unit occupies
    public OccupancyType AlternateOccupancyType
    {
        // Derived from the primary layer, not the current one.
        get { return this.PrimaryOccupancyType.GetAlternateType(); }
    }

    // The layer that this unit is supposed to occupy but it's not always on a cell
    public OccupancyType CurrentOccupancyType
    {
        get { return _currentOccupancyType; }
    }

    // Can this unit be used?
    public bool IsAvailable
    {
        get { return _unitOmissionSources.Count == 0; }
    }

    // Can this unit be loaded into another unit?
    public bool CanBeLoaded
    {
        // An empty list allows loading. Otherwise every omitter must allow it.
        get { return _unitLoadingOmitters.Count == 0 || _unitLoadingOmitters.TrueForAll(TestCanLoadUnit); }
    }

    // Component that keeps track of this unit's consumption of resources
    public GoodsConsumer GoodsConsumer
    {
        get { return _goodsConsumer; }
    }

    // Whether this unit has a goods consumer component
    public bool HasGoodsConsumer
    {
        get { return _goodsConsumer != null; }
    }

    // Component that keeps track of this unit's consumption of ammo
    public AmmoConsumer AmmoConsumer
    {
        get { return _ammoConsumer; }
    }

    // Whether this unit has a ammo consumer component
    public bool HasAmmoConsumer
    {
        get { return _ammoConsumer != null; }
    }

    // Component that manages the actions that this unit can take
    public ActionPoints ActionPoints
    {
        get { return _actionPoints; }
    }

    // Whether this unit has a action points component
    public bool HasActionPoints
    {
        get { return _actionPoints != null; }
    }

    // Component that parents all "MoveUnitCommand" controllers
    public MoveAction MoveAction
    {
        get { return _moveAction; }
    }

    // Whether this unit has a move action component
    public bool HasMoveAction
    {
        get { return _moveAction != null; }
    }

    // Storage that this unit is inside
    public UnitStorage CurrentStorage
    {
        get { return _currentStorage; }
        protected set { _currentStorage = value; }
    }

    // Whether this unit is inside a storage
    public bool IsStored
    {
        get { return _currentStorage != null; }
    }

    // Component that manages whether or not this unit can store other units
    public UnitStorage UnitStorage
    {
        get { return _unitStorage; }
    }

    // Whether this unit has a unit storage
    public bool HasUnitStorage
    {
        get { return _unitStorage != null; }
    }

    // Whether this unit has units stored
    public bool HasStoredUnits
    {
        get { return HasUnitStorage && UnitStorage.HasStoredUnits; }
    }

    // Can the unit perform any action this turn?
    public bool CanStillPerformActionsThisTurn
    {
        get { return _canStillPerformActionsThisTurn; }
    }

    // The unit's current stance
    public IUnitStance CurrentStance
    {
        get { return _currentStance; }
    }

    // Whether or not the unit is in a special stance
    public bool IsInStance
    {
        get { return _currentStance != null; }
    }

    // The unit's current AI
    public UnitAI AI
    {
        get { return _ai; }
    }

    // Whether this unit has an AI
    public bool HasAI
    {
        get { return _ai != null; }
    }

    // Component that manages the unit's promotion (also called rank) 
    public UnitPromotion Promotion
    {
        get { return _promotion; }
    }

    // Whether or not this unit has a promotion component
    public bool HasPromotion
    {
        get { return _promotion != null; }
    }

    // Whether the unit is in a sand storm
    public bool InSandStorm
    {
        get { return TerrainManager.Instance.InSandStorm; }
    }

    // The unit's orders
    public UnitOrder Orders
    {
        get { return _orders; }
    }

    // All unit actions available in the inspector for this unit
    public ReadOnlyCollection<UnitAction> Actions
    {
        get { return _actions.AsReadOnly(); }
    }

    // The origin point of the unit visual representation
    public Vector3 VisualOrigin
    {
        get
        {
            if (_moveAction != null && _moveAction.Animator != null)
            {
                // If the unit has a moveaction with an animator component, the base of the unit is at its center
                return _moveAction.Animator.VisualOrigin;
            }
            else
            {
                // Otherwise, at the unit's position
                return transform.position;
            }
        }
    }
    #region ICustomSavable

    public string SaveClassName
    {
        // Uses the runtime type, so subclasses save under their own class name.
        get { return GetType().Name; }
    }

    #endregion

    protected override void Awake()
    {
        // The unit starts on its primary layer.
        _currentOccupancyType = _primaryOccupancyType;

        // These lists collect listeners from this object and its children.
        GetComponentsInChildren(_storageListeners);
        GetComponentsInChildren(_interruptListeners);

        _goodsConsumer = GetComponent<GoodsConsumer>();
        _moveAction = GetComponent<MoveAction>();
        _actions = GetComponents<UnitAction>();
        _ai = GetComponent<UnitAI>();
        _ammoConsumer = GetComponent<AmmoConsumer>();
        _unitStorage = GetComponent<UnitStorage>();
        _promotion = GetComponent<UnitPromotion>();
        _actionPoints = GetComponent<ActionPoints>();
        GetComponents(_unitLoadingOmitters);
        // The rest of the initialization moved to Initialize(), which gets called in CellObject.Register

        base.Awake();
    }

    public override CellObjectType CellObjectType
    {
        get { return CellObjectType.Unit; }
    }

    public override void Initialize()
    {
        base.Initialize();

        // Garrisoning happens before the unit is registered with the player and before its name is
        // resolved.
        if (IsOnGarrisonCell())
        {
            // If this unit is being placed into the scene on an existing structure, deposit it into that structure's garrison
            GetGarrison().InstantlyStore(this, false);
        }

        _player.RegisterUnit(this);
        UIManager.Instance.StatusIconDisplay.RegisterUnit(this);
        NameGenerator.ResolveName(this, _title);

        // Only units that can move are placed on the terrain.
        if (_moveAction != null)
        {
            // Put units into their initial positions (call CellObject.OnMove, etc.)
            _moveAction.PositionOnTerrain();
        }

        //call to A11 Director
        this.Player.onUnitSpawned.Invoke(this);
    }

    /// <summary>
    /// Updates the primary layer and then moves to it. When the current layer already matches, the
    /// cell is not touched.
    /// </summary>
    public void ChangePrimaryOccupancyType(OccupancyType newOccupancyType)
    {
        _primaryOccupancyType = newOccupancyType;
        ChangeOccupancyType(_primaryOccupancyType);
    }

    // Change the layer that this unit occupies
    public void ChangeOccupancyType(OccupancyType newOccupancyType)
    {
        // Order matters here. The unit leaves the cell while its old layer is still current, then
        // re-enters on the new layer. If that layer is taken, this throws after the unit has
        // already vacated and switched layers.
        if (newOccupancyType != _currentOccupancyType)
        {
            this.Cell.Vacate(this);
            OnChangeOccupancy(newOccupancyType);
            if (this.Cell.Occupy(this) == false)
            {
                throw new UnityException(string.Format("{0} is trying to occupy an occupied Cell ({1}) with {2}", name, this.Cell.GetUnit(newOccupancyType), newOccupancyType));
            }
        }
    }

    // Whether or not the cell that this cell object is on has a structure
    public bool IsOnGarrisonCell()
    {
        return GetGarrison() != null;
    }

    public Garrison GetGarrison()
    {
        // Returns null when the unit has no cell or the cell has no structure. A structure's own
        // garrison takes priority over its parent's.
        if (this.Cell != null && this.Cell.HasStructure)
        {
            if (this.Cell.Structure.HasGarrison)
            {
                return this.Cell.Structure.Garrison;
            }
            else
            {
                ChildStructure childStructure;
                // Falls back to the parent structure's garrison when the cell holds a child
                // structure.
                if (this.Cell.Structure.TryGetComponent(out childStructure) && childStructure.ParentStructure != null && childStructure.ParentStructure.HasGarrison)
                {
                    //If the unit is on a child structure's cell, and the child structure's parent structure has a garrison, stop it from moving and put it in the garrison.
                    return childStructure.ParentStructure.Garrison;
                }
            }
        }

        return null;
    }

    // Tell the game that this unit is unavailable until the start of the next turn
    public void MakeUnavailableThisTurn()
    {
        AddOmissionSource(this);
    }

    public void RemoveOmissionSource(IOmissionSource omissionSource)
    {
        // Removing a source that was never added does nothing. Only removing the last remaining
        // source hands the unit back to the player's available units.
        if (_unitOmissionSources.Contains(omissionSource))
        {
            _unitOmissionSources.Remove(omissionSource);

            if (_unitOmissionSources.Count == 0)
            {
                this.Player.AddAvailableUnit(this);
            }
        }
    }

    /// <summary>
    /// Duplicate sources are ignored. Each distinct source must later be removed before the unit
    /// becomes available again.
    /// </summary>
    public void AddOmissionSource(IOmissionSource omissionSource)
    {
        if (_unitOmissionSources.Contains(omissionSource) == false)
        {
            _unitOmissionSources.Add(omissionSource);

            if (_unitOmissionSources.Count > 0)
            {
                if (this.Player is HumanPlayer)
                {
                    (this.Player as HumanPlayer).RemoveUnitWithPendingMission(this);
                }

                this.Player.RemoveAvailableUnit(this);
            }
        }
    }

    // Whether or not a ILoadingOmitter is preventing this unit from loading
    private bool TestCanLoadUnit(ILoadingOmitter obj)
    {
        return obj.CanLoadUnit;
    }

    // Garrison this unit if it's supposed to be garrisoned
    public void TryGarrison()
    {
        if (_neverGarrison)
        {
            return;
        }

        //If selecting and deselecting in rapid succesion, we don't want the unit to leave and immediately re-enter the garrison.
        if (_unstoreCommand != null)
        {
            SingletonBehaviour<CommandManager>.Instance.RemoveCommand(_unstoreCommand);
            _unstoreCommand = null;
            return;
        }

        Unit groundUnit = this.Cell != null ? this.Cell.GetUnit(OccupancyType.Ground) : null;
        // Garrisons only if the ground layer is empty or held by this unit, the structure belongs
        // to the same player type, the unit is not already stored, and it is not mid-move.
        if (this.Cell != null && this.Cell.HasStructure && (groundUnit == null || groundUnit == this) && this.Cell.Structure.PlayerType == this.PlayerType && _currentStorage == null && (_moveAction == null || _moveAction.IsMoving == false))
        {
            if (this.Cell.Structure.HasGarrison)
            {
                SingletonBehaviour<CommandManager>.Instance.AddCommand(new StoreUnitCommand(this, this.Cell.Structure.Garrison), _player);
            }
            else
            {
                // A child structure garrisons only when it accepts this unit through
                // CanAutoGarrison.
                ChildStructure childStructure = this.Cell.Structure.GetComponent<ChildStructure>();
                if (childStructure != null && childStructure.CanAutoGarrison(this))
                {
                    SingletonBehaviour<CommandManager>.Instance.AddCommand(new StoreUnitCommand(this, childStructure.Garrison), _player);
                }
            }
        }
    }

    // Send this unit out of storage
    public void TryUngarrison()
    {
        //This ensures that if the unit is selected and deselected immediately, it doesn't usually bounce around
        transform.position = this.Cell.Position;

        Garrison garrison = _currentStorage as Garrison;
        if (garrison != null)
        {
            if (garrison.IsUnitStored(this))
            {
                // Towed artillery leaves only when an artillery pit exists on the structure's
                // cell. Without a pit, no command is queued and the unit stays stored.
                if(this.UnitCategory == UnitCategory.Artillery && this.UnitType == UnitType.TowedArtillery)
                {
                    //Unload artillery if an Artillery Pit
                    ArtilleryPit pit = ArtilleryPit.GetArtilleryPit(garrison.Structure.Cell);
                    if (pit != null)
                    {
                        // The pit holds one artillery unit, so a different occupant is unloaded
                        // first.
                        if(pit.HasArtilleryUnit && pit.ArtilleryUnit != this)
                        {
                            pit.UnloadArtillery();
                        }

                        // Kept so that TryGarrison can cancel this command if the unit is
                        // deselected before it runs. OnUnstored clears it.
                        _unstoreCommand = new UnstoreUnitCommand(this, garrison, pit.Structure.Cell);
                        SingletonBehaviour<CommandManager>.Instance.AddCommand(_unstoreCommand, _player);
                    }
                }
                else
                {
                    _unstoreCommand = new UnstoreUnitCommand(this, garrison, garrison.Structure.Cell);
                    SingletonBehaviour<CommandManager>.Instance.AddCommand(_unstoreCommand, _player);
                }
            }
            else
            {
                Debug.Log("Unit still has storage");
                // The unit still points at this garrison, but the garrison does not list it, so
                // the reference is cleared. A storage that is not a Garrison is left untouched.
                CurrentStorage = null;
            }
            return;
        }
    }

    // Whether this unit has a specific type of component
    public bool HasComponent<T>() where T : Component
    {
        return GetComponent<T>() != null;
    }

    // The cell that this unit occupies; this will return null if this unit is inside a unit storage
    public Cell GetCell()
    {
        return this.Cell;
    }

    // Unit-specific actions to perform when this object is removed from the scene
    protected override void OnRemove()
    {
        // The unit is made unavailable before it is deregistered, so the player's available list
        // drops it first.
        if (_player != null)
        {
            MakeUnavailableThisTurn();
        }

        if (_currentStorage != null)
        {
            // A destroyed unit must also be removed from the storage holding it.
            _currentStorage.UnstoreDestroyedUnit(this);
        }

        if (_player != null)
        {
            _player.DeregisterUnit(this);
        }

        if (UIManager.HasInstance)
        {
            UIManager.Instance.StatusIconDisplay.DeregisterUnit(this);
        }
    }

    // Replaces the name of the unit with the appropriate sequence (ex: "#-MK47")
    public void FormatTitle(string format)
    {
        NameGenerator.ResolveName(this, format);
    }

    // Sets the name of the unit with no name replacement
    public void SetTitle(string title)
    {
        // Truncated to MaxNameLength. The GameObject name becomes "title - subtitle", for example
        // "Alpha" and "Tank" give "Alpha - Tank".
        if (title.Length > MaxNameLength)
        {
            title = title.Substring(0, MaxNameLength);
        }

        _title = title;
        name = string.Format("{0} - {1}", _title, _subtitle);
    }

    // Make this unit unable to perform any actions until the start of the next turn
    public void ConsumeTurn()
    {
        _canStillPerformActionsThisTurn = false;

        if (HasActionPoints)
        {
            ActionPoints.ConsumeAllPoints();
        }
    }

    // Respond to a damaging event, cancelling current commands/orders
    public void InterruptAction()
    {
        // Listeners are notified only when a command or an AI mission was actually cancelled. The
        // AI mission is cancelled before the command.
        bool hasCommand = SingletonBehaviour<CommandManager>.Instance.HasActionCommand(this);
        bool hasAIMission = _ai != null && _ai.HasMission;
        if (hasCommand || hasAIMission)
        {
            Debug.LogFormat(this, "INTERRUPTION: {0}", name);
            if (hasAIMission)
            {
                _ai.CancelCurrentMission();
            }
            if (hasCommand)
            {
                SingletonBehaviour<CommandManager>.Instance.InterruptCurrentCommand();
            }
            for (int i = 0; i < _interruptListeners.Count; i++)
            {
                _interruptListeners[i].OnInterrupt();
            }
        }
        // Runs even when nothing was interrupted. An unselected unit on a friendly structure is
        // sent back into its garrison.
        if (SingletonBehaviour<SelectionManager>.Instance.SelectedUnit != this)
        {
            TryGarrison();
        }
    }

    // Put the unit in a special stance (wait and hide orders are currently the only ones)
    public Coroutine EnterStance(IUnitStance stance)
    {
        // Entering the current stance again returns null and starts nothing. The previous stance
        // is not exited here.
        if (stance == _currentStance)
        {
            return null;
        }
        _currentStance = stance;

        return stance.EnterStance();
    }

    // Remove the unit from any special stances (wait and hide orders are currently the only ones)
    public Coroutine ExitStance()
    {
        // Expects IsInStance. The stance is cleared before its exit coroutine starts.
        IUnitStance oldStance = _currentStance;
        _currentStance = null;
        return oldStance.ExitStance();
    }

    // React to being stored
    public void OnStored(UnitStorage storage)
    {
        // The unit leaves its cell before the storage is recorded, so it never counts as both on a
        // cell and stored.
        VacateCell();
        CurrentStorage = storage;

        if (_unitStorage != null && _unitStorage.IsEmpty == false)
        {
            // Transfer any stored units into the lowest level garrison
            Garrison lowestGarrison = CurrentStorage as Garrison;
            if (lowestGarrison != null)
            {
                _unitStorage.TransferStoredUnits(lowestGarrison);
            }
        }

        // Respond to storage event
        for (int i = 0; i < _storageListeners.Count; i++)
        {
            _storageListeners[i].OnStored(storage);
        }

        if (SingletonBehaviour<SelectionManager>.Instance.SelectedUnit == this)
        {
            SingletonBehaviour<SelectionManager>.Instance.DeselectObject();
        }
        if (SingletonBehaviour<UIManager>.Instance.BaseDialog.IsShowing)
        {
            SingletonBehaviour<UIManager>.Instance.BaseDialog.RefreshDialog();
        }
        transform.position = storage.transform.position;
        if (HasAI)
        {
            AI.CancelCurrentMission();
        }
    }

    // React to having been stored when one of our containing storages is transfered to another storage
    public void OnStorageTransfered(UnitStorage newStorage)
    {
        CurrentStorage = newStorage;
        transform.position = newStorage.transform.position;
        if (HasAI)
        {
            AI.CancelCurrentMission();
        }
    }

    // React to being ejected from a storage
    public void OnUnstored(Cell newCell)
    {
        // Storage is cleared before the unit re-enters a cell, so IsStored is already false when
        // occupancy runs.
        CurrentStorage = null;
        ChangeCell(newCell);
        OccupyCell();

        if (_moveAction != null)
        {
            _moveAction.PositionOnTerrain();
        }

        // Reactivated because the GameObject may have been inactive while stored.
        gameObject.SetActive(true);

        for (int i = 0; i < _storageListeners.Count; i++)
        {
            _storageListeners[i].OnUnstored(newCell);
        }

        // Cleared so that a later TryGarrison does not try to cancel a command that has already
        // run.
        _unstoreCommand = null;
    }

    // Move this unit to a new cell
    public void ChangeCell(Cell newCell)
    {
        if (newCell != this.Cell)
        {
            // Snaps only when the unit is more than about 4.47 units away (sqrMagnitude above 20).
            // For example, an offset of (3, 0, 3) gives 18 and keeps the current position, while
            // (4, 0, 3) gives 25 and jumps to the cell.
            if ((transform.position - newCell.Position).sqrMagnitude > 20)
            {
                transform.position = newCell.Position;
            }
            newCell.AddCellObject(this);
        }
    }

    // React to occupancy type changes
    public void OnChangeOccupancy(OccupancyType newOccupancyType)
    {
        _currentOccupancyType = newOccupancyType;
    }

    // Evaluate if the unit has any performable actions
    public void EvaluatePerformableActions()
    {
        // Dead units keep their previous value. An action counts only when it is both performable
        // now and unlocked. With no actions at all, the result is false.
        if(!IsAlive)
        {
            return;
        }
        _canStillPerformActionsThisTurn = false;

        for (int i = 0; i < _actions.Length; i++)
        {
            if (_actions[i].CanBePerformedNow() && _actions[i].IsUnlocked())
            {
                _canStillPerformActionsThisTurn = true;
                break;
            }
        }
    }

    // React to being selected
    public void OnSelected()
    {
        TryUngarrison();
    }

    // React to being deselected
    public void OnDeselected()
    {
        TryGarrison();
    }

    // React to new turn call
    public override void OnTurnStart()
    {
        // Clears only the source added by MakeUnavailableThisTurn. Sources added by other objects
        // keep the unit unavailable into the new turn.
        RemoveOmissionSource(this);

        base.OnTurnStart();

        EvaluatePerformableActions();
    }

    // React to being healed
    public void OnHeal()
    {
    }

    // React to taking damage
    public void OnTakeHit(Health health, CellObject source)
    {
        _player.onUnitTakeHit.Invoke(this, source); //call to A11 Director
        SingletonBehaviour<History>.Instance.LogCasualty(_army, _unitType);
    }

    // React to having been detected
    public void OnMyDetectableBecameDetected(IDetectionSource detectionSource, bool skipAnimation)
    {
    }

    // React to having been undetected
    public void OnMyDetectableBecameUndetected(bool skipAnimation)
    {
    }

    public void OnUnitActionExecutionStarted(UnitAction action)
    {

    }
    // React to having finished performing a unit action
    public void OnUnitActionExecutionFinished(UnitAction action)
    {
        // If the unit could still act, re-evaluate its actions
        if (_canStillPerformActionsThisTurn && IsAlive)
        {
            EvaluatePerformableActions();

            if (_canStillPerformActionsThisTurn == false)
            {
                // Consume this unit's turn when there are no more performable actions
                ConsumeTurn();
            }
        }

        // Deselect the unit when it has no action points left, otherwise deselect the action if it should no longer be selected
        if (SingletonBehaviour<SelectionManager>.Instance.SelectedUnit == this && HasActionPoints && !ActionPoints.HasAvailablePoints)
        {
            SingletonBehaviour<SelectionManager>.Instance.SelectedUnit.MakeUnavailableThisTurn();
            SingletonBehaviour<SelectionManager>.Instance.DeselectObject();
        }
        else if (SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction != null)
        {
            if (SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction.DeselectAfterAction || SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction.CanBePerformedNow() == false)
            {
                SingletonBehaviour<SelectionManager>.Instance.DeselectUnitAction();
            }
        }
    }

    // If this unit is currently garrisoned, can it be ungarrisoned
    public bool CanDegarrison()
    {
        // Towed artillery can leave only a garrison whose structure cell has an artillery pit.
        // When it is not in any garrison, the answer is false. All other unit types always return
        // true.
        if(this.UnitType == UnitType.TowedArtillery)
        {
            Garrison garrison = GetGarrison();
            if(garrison != null)
            {
                ArtilleryPit pit = ArtilleryPit.GetArtilleryPit(garrison.Structure.Cell);
                return pit != null;
            }

            return false;
        }

        return true;
    }

    public override void OnBuilt()
    {
        // The army modifier for this unit type is applied before the base build logic runs.
        _army = Scenario.Instance.GetArmyModifier(_unitType, _army);

        base.OnBuilt();
    }

    public override void OnUnitExitedMyCell(Unit unit)
    {
        base.OnUnitExitedMyCell(unit);

        if(AllowAlternateOccupancy == false)
        {
            return;
        }

        //Swap occupany type back after alternate occupant is done with cell
        //e.g. This could be a PTRD unit returning to its primary occupancy type after it fired at an air target
        if(unit.CurrentOccupancyType == PrimaryOccupancyType && CurrentOccupancyType == AlternateOccupancyType)
        {
            ChangeOccupancyType(PrimaryOccupancyType);
        }
    }
    #region ICustomSavable

    public string Save()
    {
        // storedIn stays -1 when the unit is not stored or its storage has no SaveTarget.
        UnitSave saveData = new UnitSave();
        if(IsStored)
        {
            SaveTarget target = CurrentStorage.GetComponent<SaveTarget>();
            if(target != null)
            {
                saveData.storedIn = SingletonBehaviour<SaveController>.Instance.FindIndexByTarget(target);
            }
            else
            {
                Debug.LogWarningFormat("{0} doesn't have a SaveTarget to store {1}", CurrentStorage.name, name);
            }
            
        }

        return JsonUtility.ToJson(saveData);
    }

    public void Load(SaveData saveData)
    {
        UnitSave data = JsonUtility.FromJson<UnitSave>(saveData.customData);
        if (data != null)
        {
            // A negative index means the unit was not stored. A storage that already holds the
            // unit or refuses it is skipped.
            if (data.storedIn >= 0)
            {
                UnitStorage storage = SingletonBehaviour<SaveController>.Instance.FindTargetByIndex<UnitStorage>(data.storedIn);
                if (storage != null)
                {
                    if(storage.IsUnitStored(this) == false && storage.CanStoreUnit(this, true))
                    {
                        storage.InstantlyStore(this, false);
                    }
                }
                else
                {
                    // The index resolved to a target that is not a UnitStorage, so it is only
                    // logged.
                    SaveTarget target = SingletonBehaviour<SaveController>.Instance.FindTargetByIndex(data.storedIn);
                    if(target != null)
                    {
                        Debug.LogFormat(target, "{0} trying to be stored in {1} via index: {2}", name, target.name, data.storedIn);
                    }
                }
            }
            
            
        }
    }

    public void OnWasLoaded()
    {
        // Reapplied after loading so the truncation and the GameObject name match the restored
        // title and subtitle.
        SetTitle(_title);
        SetArmy(_army);
    }

    [Serializable]
    public class UnitSave
    {
        /// <summary>
        /// -1 marks "not stored". Valid save indices are expected to be zero or more.
        /// </summary>
        public int storedIn = -1;
    }

    #endregion
    #region IOmissionSource

    /// <summary>
    /// Explicit implementation that exposes the GameObject name through IOmissionSource.
    /// </summary>
    string IOmissionSource.name
    {
        get { return name; }
    }

    #endregion
}
