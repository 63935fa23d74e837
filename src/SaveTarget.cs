/*
 * Marks a GameObject as one unit of save state. Awake gives it an index from SaveController and
 * registers it with Initializer. Save collects every ISavable in its hierarchy into SaveData
 * entries, except those on a nested SaveTarget, which saves itself. On load, SaveController calls
 * OnLoad and then SetSaveObject, which restores the transform and registers again with
 * Initializer. Initializer's later Initialize call applies the stored component data through Load.
 */
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class SaveTarget : MonoBehaviour, IInitializable, ICellObjectLifetime {

    #region Variables
    [SerializeField, PrefabOnly]
    string _prefab;

    [SerializeField]
    bool _replaceOnLoad;

    [SerializeField]
    InitializerOrder _initializationOrder = InitializerOrder.CellObjectBehaviours;

    SaveObject _saveObject;

    /// <summary>
    /// Stays -1 until SaveController assigns an index, and is overwritten from the save on load.
    /// </summary>
    int _saveIndex;

    public string prefab { get { return _prefab; } }
    public bool ReplaceOnLoad { get { return _replaceOnLoad; } }
    public int SaveIndex { get { return _saveIndex; } }
    #endregion

    void Awake() {
        _saveObject = null;
        _saveIndex = -1;
        Initializer.Register(this, _initializationOrder);
        SaveController.Register(this);
    }

    void OnDestroy() {
        SaveController.Deregister(this);
    }

    public void Initialize() {
        if (_saveObject != null) {
            Load(_saveObject);
        }
    }

    public void OnRemove() {
        SaveController.Deregister(this);
    }

    public void SetIndex(int index) {
        // Goes through AssignIndex so the controller's counter stays above this index.
        _saveIndex = SaveController.Instance.AssignIndex(index);
    }

    public bool OnLoad() {
        // A replaceable object removes its CellObject and returns false, so the loader spawns it
        // again from its prefab.
        if (_replaceOnLoad) {
            CellObject cellObject = GetComponent<CellObject>();
            if(cellObject != null) {
                cellObject.Remove();
            }
            return false;
        }
        return true;
    }

    public void Save(SaveObject saveObject) {
        ISavable[] saves = GetComponentsInChildren<ISavable>(true);

        List<SaveData> saveData = new List<SaveData>(saves.Length);

        saveObject.index = _saveIndex;
        MonoBehaviour monoBehaviour;
        for (int i = 0; i < saves.Length; i++) {
            monoBehaviour = saves[i] as MonoBehaviour;
            // Components on a nested SaveTarget are skipped, so each object is saved only by its
            // nearest target.
            if (monoBehaviour.GetComponent<SaveTarget>()!=null && monoBehaviour.GetComponent<SaveTarget>() != this) {
                //Save targets handle saving themselves
                continue; 
            }
            SaveData newData = new SaveData(saves[i]);

            if(newData == null) {
                continue;
            }

            // Custom Save Data
            if (saves[i] is ICustomSavable) {
                // Handle custom save data
                newData.customData = (saves[i] as ICustomSavable).Save();
            }

            // Remove duplicates
            if(saveData.Find(d=>d.name == newData.name) != null) {
                continue;
            }

            // Reflected SaveValue fields are stored as JSON next to any custom data.
            newData.saveData = SaveController.Save<MonoBehaviour>(saves[i]);

            saveData.Add(newData);
        }

        saveObject.AddData(saveData);
    }

    /// <summary>
    /// Registering again makes Initializer call Initialize later, which applies the stored data
    /// after the transform and active state are restored.
    /// </summary>
    public void SetSaveObject(SaveObject saveObject) {
        _saveObject = saveObject;
        Initializer.Register(this, _initializationOrder);
        _saveIndex = saveObject.index;
        gameObject.SetActive(saveObject.active);
        transform.position = saveObject.p;
        transform.eulerAngles = saveObject.r;
        transform.localScale = saveObject.s;
    }

    public void Load(SaveObject saveObject) {
        ISavable[] saves = GetComponentsInChildren<ISavable>(true);

        SaveData data;
        for (int i = 0; i < saves.Length; i++) {
            MonoBehaviour monoBehaviour = saves[i] as MonoBehaviour;
            
            if (monoBehaviour.GetComponent<SaveTarget>() != null && monoBehaviour.GetComponent<SaveTarget>() != this) {
                //Save targets handle saving themselves
                continue;
            }

            var name = saves[i].SaveClassName;

            if (saveObject.GetData(name, out data)) {
                // The enabled state is restored before custom and reflected data are applied.
                monoBehaviour.enabled = data.enabled;

                if (saves[i] is ICustomSavable) {
                    (saves[i] as ICustomSavable).Load(data);
                }

                if (!string.IsNullOrEmpty(data.saveData)) {
                    SaveController.Load<MonoBehaviour>(saves[i], data.saveData);
                }
            }
            else {
                var saveTarget = monoBehaviour.GetComponent<SaveTarget>();
                // A component with no matching entry keeps its current values, and only a warning
                // is logged.
                Debug.LogWarningFormat("Can't load data for {0} on {1}", name, saveTarget);
            }
        }
    }
}
