/*
 * Tracks the units a base has trained or is training so that training can be capped per unit
 * category, and exposes the base's optional builder, garrison and supply storage.
 * PreCellRegistration caches those sibling components, so the accessors that read them depend on
 * it having run. Selecting the base fills the UI's BaseDialog, and deselecting removes it from the
 * dialog queue. Save writes the trained units as SaveController target indices in JSON, and Load
 * turns those indices back into units. Units still in training are not saved.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;

[RequireComponent(typeof(Structure))]
public abstract class Base : StructureBehaviour, ISelectable, ICustomSavable
{
    /// <summary>
    /// Indexed by (int)UnitCategory, so the array needs an entry for every category value read by
    /// the training methods.
    /// </summary>
    [Tooltip("The maximum number of units (per category) trained at this base that are allowed to exist at once.")]
    [SerializeField]
    [EnumIndexed(typeof(UnitCategory))]
    protected int[] _maxTrainedUnits;

    protected UnitBuilder _unitBuilder;

    protected Garrison _garrison;

    protected SupplyStorage _supplyStorage;

    [Tooltip("The name of this base that will be displayed at the top of the BaseDialog.")]
    [SerializeField]
    protected string _baseName = "Base";

    /// <summary>
    /// Entries can go null or dead; the counting methods prune them before counting.
    /// </summary>
    protected List<Unit> _unitsTrainedAtThisBase = new List<Unit>();
    protected List<Unit> _unitsBeingTrainedAtThisBase = new List<Unit>();

    public Garrison Garrison
    {
        get { return _garrison; }
    }

    public bool HasUnitBuilder
    {
        get { return _unitBuilder != null; }
    }

    public UnitBuilder UnitBuilder
    {
        get { return _unitBuilder; }
    }

    /// <summary>
    /// With no builder this returns a new empty read-only list, so callers never get null.
    /// </summary>
    public ReadOnlyCollection<GameObject> BuildableUnitPrefabs
    {
        get
        {
            return _unitBuilder == null
                ? new List<GameObject>(0).AsReadOnly()
                : _unitBuilder.BuildablePrefabs;
        }
    }

    public ReadOnlyCollection<Unit> GarrisonedUnits
    {
        get { return _garrison.StoredUnits; }
    }

    public bool HasSupplyStorage
    {
        get { return _supplyStorage != null; }
    }

    public SupplyStorage SupplyStorage
    {
        get { return _supplyStorage; }
    }

    public string BaseName
    {
        get { return _baseName; }
    }

    public string SaveClassName
    {
        // Uses the runtime type, so each subclass reports its own name.
        get { return GetType().Name; }
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        // Any of these may be absent, which the Has* properties report as false.
        _unitBuilder = GetComponent<UnitBuilder>();
        _garrison = GetComponent<Garrison>();
        _supplyStorage = GetComponent<SupplyStorage>();
    }

    public void RegisterTrainedUnit(Unit unit)
    {
        _unitsTrainedAtThisBase.Add(unit);
    }

    public void RegisterUnitBeingTrained(Unit unit)
    {
        _unitsBeingTrainedAtThisBase.Add(unit);
    }

    public void DeregisterUnitBeingTrained(Unit unit)
    {
        _unitsBeingTrainedAtThisBase.Remove(unit);
    }

    //Selectable Implementation
    public void OnSelected()
    {
        SingletonBehaviour<UIManager>.Instance.BaseDialog.Populate(this);
    }

    public void OnDeselected()
    {
        SingletonBehaviour<UIManager>.Instance.BaseDialog.RemoveFromQueue();
    }

    public void OnTurnStart()
    {
        //Do nothing
    }

    //Unit Training
    public bool CanTrainUnitOfCategory(UnitCategory category)
    {
        // Trained and in-training units both count toward the cap. With a cap of 3, 2 trained and
        // 1 in training gives 3 < 3, which is false, so no more can be started.
        return GetNumTrainedUnitsOfCategory(category) + GetNumUnitsInTrainingOfCategory(category) <
               _maxTrainedUnits[(int) category];
    }

    public int GetMaxTrainedUnitsOfCategory(UnitCategory category)
    {
        return _maxTrainedUnits[(int) category];
    }

    public int GetNumTrainedUnitsOfCategory(UnitCategory category)
    {
        // Removes destroyed or dead units first, so a lost unit frees its slot in the cap.
        _unitsTrainedAtThisBase.RemoveAll(u => u == null || u.IsAlive == false);

        return _unitsTrainedAtThisBase.FindCount(u => u.UnitCategory == category);
    }

    public int GetNumUnitsInTrainingOfCategory(UnitCategory category)
    {
        _unitsBeingTrainedAtThisBase.RemoveAll(u => u == null || u.IsAlive == false);

        return _unitsBeingTrainedAtThisBase.FindCount(u => u.UnitCategory == category);
    }

    //Saving and Loading
    public string Save()
    {
        BaseSave baseSave = new BaseSave();

        // Only null entries are dropped here. Units without a SaveTarget, or whose index is
        // negative, are skipped in the loop below.
        _unitsTrainedAtThisBase.RemoveAll(u => u == null);

        foreach (Unit unit in _unitsTrainedAtThisBase)
        {
            if (unit.TryGetComponent(out SaveTarget unitTarget))
            {
                int targetIndex = SingletonBehaviour<SaveController>.Instance.FindIndexByTarget(unitTarget);

                if (targetIndex >= 0)
                {
                    baseSave.unitsTrainedAtBase.Add(SingletonBehaviour<SaveController>.Instance.FindIndexByTarget(unitTarget));
                }
            }
        }

        return JsonUtility.ToJson(baseSave);
    }

    public void Load(SaveData saveData)
    {
        BaseSave baseSave = JsonUtility.FromJson<BaseSave>(saveData.customData);

        // Indices that no longer resolve produce null targets, which are removed next.
        List<SaveTarget> tempList = baseSave.unitsTrainedAtBase.ConvertAll(u => SingletonBehaviour<SaveController>.Instance.FindTargetByIndex(u));

        tempList.RemoveAll(t => t == null);

        // Replaces the whole list. A target without a Unit component gives a null entry, which the
        // count methods later prune.
        _unitsTrainedAtThisBase = tempList.ConvertAll(t => t.GetComponent<Unit>());
    }

    /// <summary>
    /// The field is public so JsonUtility serializes it. The constructor starts it as an empty
    /// list, so Save can add to it directly.
    /// </summary>
    public class BaseSave
    {
        public List<int> unitsTrainedAtBase;

        public BaseSave()
        {
            unitsTrainedAtBase = new List<int>();
        }
    }
}
