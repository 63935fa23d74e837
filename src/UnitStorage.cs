/*
 * Holds units inside a cell object, up to a fixed number of spaces, filtered by unit category and
 * training status. Storing goes through InstantlyStore: it takes the unit out of any other
 * storage, adds it to the list, notifies the unit and every IUnitStorageListener gathered at
 * PreCellRegistration, then moves the unit to this object's cell. Unstoring and transfers run the
 * reverse path and notify the same listeners. The coroutine variants also play the unit's
 * IUnitStorageAnimator unless the CommandManager is in instant execution. As a garrison option, it
 * moves goods and stored units into the garrison and then lets the player pick a garrison unit to
 * load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Serialization;

public class UnitStorage : CellObjectBehaviour, IStatusIconDisplayer, IOmissionSource, ICellObjectLifetime, ICellObjectOccupationListener, IGarrisonOption, ITooltip
{
    [SerializeField]
    private Sprite _garrisonOptionIcon = null;

    [Tooltip("The unit categories that this storage can store.")]
    [EnumMask]
    [SerializeField, FormerlySerializedAs("StorableUnitCategories")]
    protected UnitCategory _storableUnitCategories = (UnitCategory)EnumMask.Everything;

    [Tooltip("The maximum number of units that this storage can store at once.")]
    [SerializeField]
    protected int _numSpaces = 1;

    [SerializeField]
    private bool _isVisibleInGarrison = false;


    /// <summary>
    /// Index 0 is read by GetFirstStoredUnit, GetStatusIcon and GetStatusIconTooltip, so those need
    /// at least one stored unit.
    /// </summary>
    private List<Unit> _storedUnits = new List<Unit>();
    private List<IUnitStorageListener> _storageListeners = new List<IUnitStorageListener>();

    public ReadOnlyCollection<Unit> StoredUnits => _storedUnits.AsReadOnly();
    public int NumStoredUnits => _storedUnits.Count;
    public bool IsEmpty => _storedUnits.Count == 0;
    public bool IsFull => _storedUnits.Count == _numSpaces;
    public UnitCategory StorableUnitCategories => _storableUnitCategories;

    public bool IsVisibleInGarrison() => _isVisibleInGarrison;

    public bool HasStoredUnits => _storedUnits.Count > 0;

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        // Only listener components already on this object at registration time are collected.
        GetComponents(_storageListeners);
    }

    public bool CanStoreUnit(Unit unit, bool checkTrainingStatus = true)
    {
        // CanStoreUnit is what enforces capacity; InstantlyStore adds without checking it. With
        // one space and one unit stored, this returns false for any unit.
        return !IsFull && ValidStorableUnit(unit, checkTrainingStatus);
    }

    private bool ValidStorableUnit(Unit unit, bool checkTrainingStatus)
    {
        if (EnumMask.Contains(_storableUnitCategories, unit.UnitCategory))
        {
            if (checkTrainingStatus)
            {
                // A unit with any UnitTrainer that is currently training is rejected, unless the
                // caller passes checkTrainingStatus as false.
                UnitTrainer[] trainers = unit.GetComponents<UnitTrainer>();
                for (int i = 0; i < trainers.Length; i++)
                {
                    if (trainers[i].IsCurrentlyTraining)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        return false;
    }

    public bool IsUnitStored(Unit unit)
    {
        return _storedUnits.Contains(unit);
    }

    public Unit GetFirstStoredUnit()
    {
        // The List indexer throws when storage is empty, so check HasStoredUnits first.
        return _storedUnits[0];
    }

    public void InstantlyStore(Unit unit, bool transfer = false)
    {
        // Units already stored here, and units marked NeverGarrison, are ignored without any
        // notification.
        if (_storedUnits.Contains(unit) || unit.NeverGarrison)
        {
            return;
        }

        if (unit.IsStored && unit.CurrentStorage != this)
        {
            // This takes the unit out of the previous storage's list first, so it is never listed
            // in two storages. That storage's listeners are not told.
            unit.CurrentStorage.RemoveUnit(unit);
        }

        AddUnit(unit);

        // A transfer calls OnStorageTransfered instead of OnStored and skips the animator and
        // deactivation, since the unit is already hidden inside a storage.
        if (transfer)
        {
            unit.OnStorageTransfered(this);

            for (int i = 0; i < _storageListeners.Count; i++)
            {
                _storageListeners[i].OnUnitStored(unit);
            }
        }
        else
        {
            unit.OnStored(this);

            for (int i = 0; i < _storageListeners.Count; i++)
            {
                _storageListeners[i].OnUnitStored(unit);
            }

            // If an animator is found in the unit or its children, it places the unit. Otherwise
            // the unit's GameObject is simply deactivated.
            var animator = unit.GetComponentInChildren<IUnitStorageAnimator>();
            if (animator != null)
            {
                animator.InstantlyStore(this);
            }
            else
            {
                unit.gameObject.SetActive(false);
            }
        }

        unit.ChangeCell(this.CellObject.Cell);
    }

    private void AddUnit(Unit unit)
    {
        _storedUnits.Add(unit);

        // Omission source and position syncing apply only when this object is a unit; stored units
        // are moved onto its position.
        if (this.HasUnit)
        {
            unit.AddOmissionSource(this);
            unit.transform.position = transform.position;
        }
    }

    private void RemoveUnit(Unit unit)
    {
        _storedUnits.Remove(unit);

        if (this.HasUnit)
        {
            unit.RemoveOmissionSource(this);
        }
    }

    public void InstantlyUnstore(Unit unit, Cell cell)
    {
        // Unstoring is refused if the target cell already has a unit of the same occupancy type.
        // The unit then stays stored, and only an event log message is shown.
        if (!cell.HasUnit(unit.CurrentOccupancyType))
        {
            RemoveUnit(unit);
            unit.OnUnstored(cell);

            for (int i = 0; i < _storageListeners.Count; i++)
            {
                _storageListeners[i].OnUnitUnstored(unit, cell);
            }
        }
        else
        {
            SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage("Target cell occupied", cell.Position);
        }
    }

    public void InstantlyUnstoreAndDestroy(Unit unit)
    {
        // Unlike InstantlyUnstore, no listeners are notified and the unit gets no OnUnstored call.
        RemoveUnit(unit);
        unit.Remove();
    }

    public void UnstoreDestroyedUnit(Unit unit)
    {
        if (_storedUnits.Contains(unit))
        {
            RemoveUnit(unit);
        }
    }

    public void TransferStoredUnits(UnitStorage newStorage)
    {
        // RemoveUnit shrinks the list each pass, so index 0 is always the next unit. With two
        // units stored, the loop runs twice. A null cell tells listeners the unit went to another
        // storage rather than onto a cell.
        while (_storedUnits.Count > 0)
        {
            var unit = _storedUnits[0];
            RemoveUnit(unit);

            for (int i = 0; i < _storageListeners.Count; i++)
            {
                _storageListeners[i].OnUnitUnstored(unit, null);
            }

            newStorage.InstantlyStore(unit, true);
        }
    }

    public void TransferStoredUnit(Unit unit, UnitStorage newStorage)
    {
        // The new storage stores the unit before this storage removes it and notifies its own
        // listeners.
        newStorage.InstantlyStore(unit, true);
        RemoveUnit(unit);

        for (int i = 0; i < _storageListeners.Count; i++)
        {
            _storageListeners[i].OnUnitUnstored(unit, null);
        }
    }

    public virtual IEnumerator StoreUnitRoutine(Unit unit)
    {
        // An already stored unit ends the routine at once, with no animation.
        if (_storedUnits.Contains(unit))
        {
            yield break;
        }

        // Play storage animation if one exists, and instant execution is not enabled.
        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
        {
            IUnitStorageAnimator targetStorageAnimator = unit.GetComponentInChildren<IUnitStorageAnimator>();

            if (targetStorageAnimator != null)
            {
                // The store animation is awaited before any bookkeeping, so the unit is only
                // listed once the animation ends.
                yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(targetStorageAnimator.PlayStoreAnimation(this));
            }
        }

        // A unit already held in another storage is moved through that storage's
        // TransferStoredUnit, which also notifies that storage's listeners.
        if (unit.CurrentStorage != null)
        {
            unit.CurrentStorage.TransferStoredUnit(unit, this);
        }
        else
        {
            InstantlyStore(unit, false);
        }
    }

    public virtual IEnumerator UnstoreUnitRoutine(Unit unit, Cell cell)
    {
        InstantlyUnstore(unit, cell);

        // The unit is still listed only when InstantlyUnstore refused an occupied cell; in that
        // case no animation plays.
        if (_storedUnits.Contains(unit))
        {
            yield break;
        }

        // Play storage animation in-place if one exists, and instant execution is not enabled.
        if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
        {
            IUnitStorageAnimator targetStorageAnimator = unit.GetComponentInChildren<IUnitStorageAnimator>();

            if (targetStorageAnimator != null)
            {
                yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(targetStorageAnimator.PlayUnstoreAnimation(this, cell));
            }
        }
    }

    public List<Unit> ClearStorage()
    {
        // Hands back the live list and replaces it with an empty one. No listener, omission source
        // or cell change happens here.
        List<Unit> storedUnits = _storedUnits;
        _storedUnits = new List<Unit>();
        return storedUnits;
    }

    public void OnRemove()
    {
        // Each stored unit is removed along with this storage; the list itself is left as it is.
        for (int i = 0; i < _storedUnits.Count; i++)
        {
            _storedUnits[i].Remove();
        }
    }

    public StatusType GetStatusType()
    {
        return StatusType.Storage;
    }

    public Sprite GetStatusIcon()
    {
        return _storedUnits[0].PortraitIcon;
    }

    public StatusIconLevel GetStatusIconLevel()
    {
        return StatusIconLevel.Normal;
    }

    public bool ShouldShowStatusIcon()
    {
        // Shown only when this object is a unit and holds something, which also keeps the index 0
        // reads in the icon and tooltip valid.
        return _unit != null && _storedUnits.Count > 0;
    }

    public string GetStatusIconTooltip()
    {
        return "Transporting " + _storedUnits[0].name;
    }

    public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
    {
        // Stored units follow the carrier to its new cell; a null new cell is skipped.
        if (HasStoredUnits == false || newCell == null)
        {
            return;
        }

        for (int i = 0; i < _storedUnits.Count; i++)
        {
            _storedUnits[i].ChangeCell(newCell);
        }
    }

    public Sprite GetButtonIcon()
    {
        return _garrisonOptionIcon;
    }

    public bool ShouldShowButton(Garrison garrison)
    {
        // True if any garrison unit fits here and either has no CustomLoadingRule that applies
        // right now, or has one that allows loading into this unit. LoadUnit uses the same filter
        // to build its choices.
        if (garrison.HasStoredUnits)
        {
            var storedUnits = garrison.StoredUnits;

            foreach (var unit in storedUnits)
            {
                if (ValidStorableUnit(unit, true) && CanStoreUnit(unit, true))
                {
                    CustomLoadingRule rule = unit.GetComponent<CustomLoadingRule>();
                    if (rule != null && rule.IsApplicableRightNow(_unit))
                    {
                        if (rule.CanUnitBeLoaded(_unit))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void OnGarrisonOptionButtonPressed()
    {
        // The order matters: goods go out first, then this storage's units move into the garrison
        // to free spaces, and only then are the candidates for loading checked.
        Garrison garrison = this.Unit.GetGarrison();

        // Transfer the goods to the garrison if the storage holds any
        GoodsLoader goodsLoader = GetComponent<GoodsLoader>();
        goodsLoader.TryUnstoreGoods(garrison, null);

        // Transfer our stored units to the garrison if possible
        if (HasStoredUnits)
        {
            TransferStoredUnits(garrison);
        }

        // Start the load unit routine
        SingletonBehaviour<CommandManager>.Instance.StartCoroutine(LoadUnit(garrison));
    }

    private IEnumerator LoadUnit(Garrison garrison)
    {
        List<SelectableObject> pickableObjects = new List<SelectableObject>();

        var storedUnits = garrison.StoredUnits;
        for (int i = 0; i < storedUnits.Count; i++)
        {
            if (CanStoreUnit(storedUnits[i], true))
            {
                var rule = storedUnits[i].GetComponent<CustomLoadingRule>();
                if (rule != null && rule.IsApplicableRightNow(_unit))
                {
                    if (rule.CanUnitBeLoaded(_unit))
                    {
                        pickableObjects.Add(storedUnits[i].SelectableObject);
                    }
                }
                else
                {
                    pickableObjects.Add(storedUnits[i].SelectableObject);
                }
            }
        }

        // When nothing qualifies, no picker is shown and the dialog is not refreshed.
        if (pickableObjects.Count == 0)
        {
            yield break;
        }

        SelectableObject pickedObject = null;
        // The callback records the choice, and the loop waits one frame at a time until the picker
        // closes.
        SingletonBehaviour<UIManager>.Instance.BaseDialog.ShowLoadUnits(pickableObjects, obj => pickedObject = obj);

        while(SingletonBehaviour<UIManager>.Instance.BaseDialog.ShowingPicker)
        {
            yield return null;
        }

        // A null pick means the picker closed without a choice, so nothing is transferred.
        if (pickedObject != null)
        {
            Unit unit = pickedObject.GetComponent<Unit>();
            garrison.TransferStoredUnit(unit, this);
        }

        SingletonBehaviour<UIManager>.Instance.BaseDialog.RefreshDialog();
    }

    public string GetTooltipText()
    {
        return "Load unit";
    }

    /// <summary>
    /// The Unity object name serves as IOmissionSource's name.
    /// </summary>
    string IOmissionSource.name => base.name;
}
