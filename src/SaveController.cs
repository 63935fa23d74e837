/*
 * Saves and restores a scene's state as JSON files in the application's persistent data folder,
 * optionally compressed. SaveTarget components register themselves, wait in a static queue if no
 * controller exists yet, and receive increasing indices. Saving sorts the targets, has each fill a
 * SaveObject and writes the collected SaveGame. Loading has two phases: static LoadGame records
 * the file path and starts the matching skirmish or campaign level, then Load rereads that path,
 * discards replaceable targets, spawns missing prefabs and hands each target its SaveObject.
 * Component fields marked with SaveValueAttribute travel through reflection as string key/value
 * pairs.
 */
using System;
using UnityEngine;
using System.IO;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine.SceneManagement;
using System.Collections;

public class SaveController : SingletonBehaviour<SaveController> {
    /// <summary>
    /// Set true by LoadData before targets are reset and cleared only through StopLoading, so it
    /// stays true after a load until some caller clears it.
    /// </summary>
    public static bool IsLoading { get; private set; }
    public static void StopLoading() {
        IsLoading = false;
    }

    /// <summary>
    /// HasSave depends on loadingGame, which LoadGame sets and OnDestroy clears, so Load does
    /// nothing unless LoadGame ran first.
    /// </summary>
    public static bool HasSave { get { return !string.IsNullOrEmpty(loadingGame) && File.Exists(loadingGame); } }

    /// <summary>
    /// Static, so the path outlives any single controller instance; OnDestroy resets it to empty.
    /// </summary>
    public static string loadingGame = string.Empty;

    public static string SavePath { get { return Application.persistentDataPath; } }

    /// <summary>
    /// An absolute name makes Path.Combine return it unchanged, so passing a result of this method
    /// back in gives the same path. Example: "AUTOSAVE; Desert" becomes
    /// "&lt;persistent&gt;/AUTOSAVE; Desert.sav", while "slot.SAV" keeps its suffix because the
    /// check ignores case.
    /// </summary>
    public static string GetFilePath(string name) {
        string filePath = Path.Combine(Application.persistentDataPath, name).Replace("\\", "/");
        if (!filePath.ToLower().EndsWith(".sav")) {
            filePath += ".sav";
        }
        return filePath;
    }

    /// <summary>
    /// Colons become semicolons and slashes become plus signs; DesanitizePathName reverses this, so
    /// a name that already held ';' or '+' comes back with ':' or '/' in their place.
    /// </summary>
    public static string SanitizePathName(string name) {
        return name.Replace(":", ";").Replace("/", "+");
    }

    public static string DesanitizePathName(string name) {
        return name.Replace(";", ":").Replace("+", "/");
    }

    /// <summary>
    /// Reads GameManager state, so skirmish and campaign play resolve to different files for the
    /// same campaign title.
    /// </summary>
    public static string AutoSaveName { get { return GetAutoSaveName(GameManager.Instance.HasSkirmishData); } }
    public static bool HasAutoSave { get { return File.Exists(AutoSaveName); } }

    public const string AUTOSAVE = "AUTOSAVE; ";

    /// <summary>
    /// Example: title "Desert" with isSkirmish true gives "AUTOSAVE; Desert SKIRMISH", then
    /// ".../AUTOSAVE; Desert SKIRMISH.sav", which is one autosave slot per title and mode.
    /// </summary>
    public static string GetAutoSaveName(bool isSkirmish) {
        StringBuilder data = new StringBuilder();
        data.Append(AUTOSAVE);
        data.Append(GameManager.Instance.CampaignData.Title);
        if (isSkirmish) {
            data.Append(" SKIRMISH");
        }
        return GetFilePath(data.ToString());
    }

    public static bool CheckAutoSave(bool isSkirmish) {
        return File.Exists(GetAutoSaveName(isSkirmish));
    }

    public bool WasLoaded { get; private set; }

    /// <summary>
    /// When set, an auto save deletes the existing autosave file before writing the new one.
    /// </summary>
    [SerializeField]
    bool _overWriteAutoSaves;
    [SerializeField]
    bool _singleAutoSave;
    /// <summary>
    /// When set, the JSON is compressed before writing; loaders detect this because uncompressed
    /// saves start with '{'.
    /// </summary>
    [SerializeField]
    bool _compressSaves;

    [Serializable]
    public class GenericSaveData {
        [Serializable]
        public class GenericSavePair {
            [SerializeField]
            string _key;
            [SerializeField]
            string _value;

            /// <summary>
            /// Enums are stored as their integer text and everything else through ToString;
            /// value.GetType() needs a non-null value.
            /// </summary>
            public GenericSavePair(string key, object value) {
                _key = key;
                if (value.GetType().IsEnum) {
                    _value = ((int)value).ToString();
                }
                else {
                    _value = value.ToString();
                }
            }

            public string Key { get { return _key; } }
            public string Value { get { return _value; } }

            /// <summary>
            /// Convert.ChangeType parses the stored text back into the field's type, for example
            /// "3" into an int field or "True" into a bool; enum fields receive the parsed int.
            /// </summary>
            public void GetValue<T>(FieldInfo field, T refObject) {
                if (field.FieldType.IsEnum) {
                    field.SetValue(refObject, Convert.ChangeType(_value, typeof(int)));
                }
                else {
                    field.SetValue(refObject, Convert.ChangeType(_value, field.FieldType));
                }
            }
        }

        [SerializeField]
        List<GenericSavePair> _data = new List<GenericSavePair>();

        public GenericSaveData() {

        }

        /// <summary>
        /// The first value for a key is kept; a later Add with the same key is logged and ignored.
        /// </summary>
        public void Add(string key, object value) {
            if (ContainsKey(key)) {
                Debug.LogException(new Exception(string.Format("{0} already exists in GenericSaveData", key)));
                return;
            }
            _data.Add(new GenericSavePair(key, value));
        }

        public bool ContainsKey(string key) {
            for (int i = 0; i < _data.Count; i++) {
                if (_data[i].Key == key) {
                    return true;
                }
            }
            return false;
        }

        public bool TryGetValue(string key, out object value) {
            for (int i = 0; i < _data.Count; i++) {
                if (_data[i].Key == key) {
                    value = _data[i].Value;
                    return true;
                }
            }
            value = null;
            return false;
        }

        public bool TryGetPair(string key, out GenericSavePair value) {
            for (int i = 0; i < _data.Count; i++) {
                if (_data[i].Key == key) {
                    value = _data[i];
                    return true;
                }
            }
            value = null;
            return false;
        }
    }

    [NonSerialized]
    public SaveGame lastSaveGame;

    /// <summary>
    /// Actors are told OnGameLoaded after prefabs are spawned but before any target receives its
    /// SaveObject.
    /// </summary>
    List<ISaveActor> _saveActors = new List<ISaveActor>();

    /// <summary>
    /// Next index handed out; AssignIndex raises it so later GetIndex calls stay above any index
    /// already in use.
    /// </summary>
    int _mainIndex;
    List<SaveTarget> _allTargets = new List<SaveTarget>();
    /// <summary>
    /// Static because targets may Awake before the controller exists; the controller's Awake
    /// registers and clears them.
    /// </summary>
    static List<SaveTarget> _deferredTargets = new List<SaveTarget>();

    public override void Awake() {
        base.Awake();

        WasLoaded = false;

        if (_deferredTargets.Count > 0) {
            foreach (SaveTarget target in _deferredTargets) {
                Register(target);
            }
            _deferredTargets.Clear();
        }
    }

    /// <summary>
    /// Waits a frame at a time until GameManager exists before subscribing to its game-over event.
    /// </summary>
    IEnumerator Start() {
        while (!GameManager.HasInstance) {
            yield return null;
        }
        GameManager.Instance.onGameOver.AddListener(GameOver);
    }

    /// <summary>
    /// Clearing loadingGame here makes HasSave false once this controller is gone.
    /// </summary>
    public override void OnDestroy() {
        base.OnDestroy();
        loadingGame = string.Empty;
        if (GameManager.HasInstance) {
            GameManager.Instance.onGameOver.RemoveListener(GameOver);
        }
    }

    /// <summary>
    /// A target already in the list is ignored, so it gets an index only on its first registration.
    /// </summary>
    public static void Register(SaveTarget target) {
        if (target != null) {
            if (!HasInstance) {
                _deferredTargets.Add(target);
                return;
            }
            else {
                if (!Instance._allTargets.Contains(target)) {
                    Instance._allTargets.Add(target);
                    target.SetIndex(Instance.GetIndex());
                }
            }
        }
    }

    public static void Deregister(SaveTarget target) {
        if (HasInstance && Instance._allTargets.Contains(target)) {
            Instance._allTargets.Remove(target);
        }
    }
            
    public SaveTarget FindTargetByIndex(int index) {
        return _allTargets.Find(t => t.SaveIndex == index);
    }

    /// <summary>
    /// Skips targets with a matching index that lack component T and returns the first that has it.
    /// </summary>
    public T FindTargetByIndex<T>(int index) where T : Component {
        for(int i = 0; i < _allTargets.Count; i++) {
            if(_allTargets[i].SaveIndex == index) {
                T foundComponent = _allTargets[i].GetComponent<T>();
                if(foundComponent != null) {
                    return foundComponent;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns -1 when the target is not registered.
    /// </summary>
    public int FindIndexByTarget(SaveTarget target) {
        var foundTarget = _allTargets.Find(t=>t == target);
        if(foundTarget != null) {
            return foundTarget.SaveIndex;
        }
        return -1;
    }

    public void AutoSave() {
        SaveInternal(true);
    }

    public void Load() {
        LoadInternal();
    }

    int GetIndex() {
        return _mainIndex++;
    }

    /// <summary>
    /// Example: with _mainIndex 5, AssignIndex(9) sets it to 10 and returns 9, while AssignIndex(3)
    /// leaves it at 5.
    /// </summary>
    public int AssignIndex(int index) {
        if (_mainIndex <= index) {
            _mainIndex = index + 1;
        }
        return index;
    }

    /// <summary>
    /// At game over the autosave for the current mode is deleted.
    /// </summary>
    void GameOver(ScenarioStatus outcome) {
        if(DeleteSaveGame()) {
            Debug.Log("Deleted save game");
        } else {
            Debug.Log("Failed to delete save game");
        }
    }

    static bool DeleteSaveGame() {
        string autoSave = SaveController.AutoSaveName;
        if (SaveController.HasAutoSave && File.Exists(autoSave)) {
            File.Delete(autoSave);
            return true;
        }
        else {
            Debug.LogFormat("Has Save: {0} File Exists: {1}", SaveController.HasAutoSave, File.Exists(autoSave));
        }
        return false;
    }

    /// <summary>
    /// A skirmish scene saves an empty campaign name; otherwise the loop does not break, so the
    /// last campaign whose levels include the active scene is recorded.
    /// </summary>
    void SaveInternal(bool autoSave) {
        SaveGame saveGame = new SaveGame(SceneManager.GetActiveScene().name);

        if(GameManager.Instance.SkirmishLevelData.SceneReference.Name == saveGame.Scene) {
            saveGame.SetCampaign(string.Empty);
        } else {
            //save campaign
            List<LevelData> levels = new List<LevelData>();
            foreach (var campaign in GameManager.Instance.Campaigns) {
                campaign.GetLevels(levels);
                var level = levels.Find(l => l.SceneReference.Name == saveGame.Scene);
                if (level != null) {
                    saveGame.SetCampaign(campaign.name);
                }
            }
        }

        // A sorted copy gives a fixed save order and leaves _allTargets untouched; targets that
        // CheckAlive rejects are skipped.
        List<SaveTarget> targets = new List<SaveTarget>(_allTargets);
        targets.Sort(SortByName);

        SaveObject saveObject;
        for (int i = 0; i < targets.Count; i++) {
            if (!CellObject.CheckAlive(targets[i]))
                continue;
            saveObject = new SaveObject(targets[i]);

            targets[i].Save(saveObject);

            saveGame.AddObject(saveObject);
        }

        lastSaveGame = saveGame;
        
        // The file is always written under the autosave name; the autoSave flag only controls the
        // delete beforehand.
        string autoSaveName = AutoSaveName;
        if (autoSave && HasAutoSave && _overWriteAutoSaves && File.Exists(autoSaveName)) {
            File.Delete(autoSaveName);
        }

        string newFilePath = GetFilePath(autoSaveName);
        string text = JsonUtility.ToJson(saveGame);
        if (_compressSaves) {
            text = CompressionHelper.CompressString(text);
        }
        File.WriteAllText(newFilePath, text);
    }

    public static void ContinueGame(bool isSkirmish) {
        LoadGame(GetAutoSaveName(isSkirmish));
    }

    /// <summary>
    /// Sets loadingGame before reading, so the later Load call rereads the same file. A skirmish
    /// save restarts the skirmish from its key; otherwise the campaign is found by name, or by
    /// searching every campaign for the saved scene.
    /// </summary>
    public static void LoadGame(string filePath) {
        loadingGame = filePath;
        SaveGame saveGame = null;

        string text = File.ReadAllText(loadingGame);
        // Any text that does not start with '{' is treated as compressed.
        if(!text.StartsWith("{")) {
            text = CompressionHelper.DecompressString(text);
        }

        saveGame = JsonUtility.FromJson<SaveGame>(text);
        
        if(saveGame.Scene == GameManager.Instance.SkirmishLevelData.SceneReference.Name) {
            GameManager.Instance.StartSkirmish(new SkirmishData(saveGame.SkirmishKey));
        }
        else {
            List<LevelData> levels = new List<LevelData>();
            //Load campaign
            var campaign = GameManager.Instance.Campaigns.Find(c => c.name == saveGame.Campaign);
            if (campaign == null) {
                //try to find level without campaign
                foreach (var c in GameManager.Instance.Campaigns) {
                    c.GetLevels(levels);
                    var l = levels.Find(ld => ld.SceneReference.Name == saveGame.Scene);
                    if (l != null) {
                        campaign = c;
                        levels.Clear();
                        break;
                    }
                }
            }

            if (campaign != null) {
                campaign.GetLevels(levels);
                var level = levels.Find(l => l.SceneReference.Name == saveGame.Scene);
                // If the campaign lacks the saved scene, no level starts and nothing is logged.
                if (level != null) {
                    //Load level
                    GameManager.Instance.StartLevel(campaign, level);
                }
            } else {
                // The error log includes the campaign, the scene and the file's creation time.
                Debug.LogErrorFormat("There was an error loading game: {0}/{1} {2:MM/dd/yy HH:mm:ss}", saveGame.Campaign, saveGame.Scene, File.GetCreationTime(filePath));
            }
        }
    }

    void LoadInternal() {
        if (!HasSave) {
            return;
        }
        // Loading only runs in Play mode; in the editor it logs an error instead.
        if (Application.isPlaying) {
            LoadData();
        }
        else {
            Debug.LogError("Save Games can only be loaded in Play mode.");
        }
    }

    void OnLoaded() {
        for (int i = 0; i < _saveActors.Count; i++) {
            _saveActors[i].OnGameLoaded();
        }
    }

    /// <summary>
    /// Order matters: replaceable targets remove themselves first, marked objects are destroyed,
    /// saved objects are matched or spawned, actors are notified, and only then does each target
    /// get its data.
    /// </summary>
    void LoadData() {
        SaveGame saveGame = null;

        string text = File.ReadAllText(loadingGame);
        if (!text.StartsWith("{")) {
            text = CompressionHelper.DecompressString(text);
        }
        
        saveGame = JsonUtility.FromJson<SaveGame>(text);
        
        IsLoading = true;

        List<SaveTarget> targets = new List<SaveTarget>(_allTargets);
        targets.Sort(SortByName);

        // Clean up scene objects
        targets.RemoveAll(t => !t.OnLoad());

        Debug.Log("Scene cleaned up and loaded");

        PlayerManager.Instance.DestroyMarkedObjects();

        // Instantiate prefabs
        SaveTarget saveTarget;
        Dictionary<SaveTarget, SaveObject> appliedData = new Dictionary<SaveTarget, SaveObject>();

        var objects = saveGame.Objects;
        for (int i = 0; i < objects.Count; i++) {
            // Matching is by GameObject name. If several saved objects share a name, they map to
            // the same target; the first is applied and the rest are logged as duplicates.
            saveTarget = targets.Find(t => t.name == objects[i].name);

            if (saveTarget == null && objects[i].HasPrefab) {
                GameObject spawnedObject = (GameObject)ObjectFactory.Prefetch(objects[i].prefab)
                    .Position(objects[i].p)
                    .Rotation(objects[i].r)
                    .LocalScale(objects[i].s)
                    .Spawn();

                if (spawnedObject != null) {
                    saveTarget = spawnedObject.GetComponent<SaveTarget>();

                    // A spawned object without a SaveTarget keeps its saved transform but gets no
                    // saved data.
                    if (saveTarget == null) {
                        // Item is not a valid saveTarget
                        continue;
                    }
                }
                else {
                    Debug.LogWarningFormat("ObjectFactory prototype {0} is missing! This means {0} won't load with the rest of the game", objects[i].prefab);
                    continue;
                }
            }

            if (saveTarget == null) {
                continue;
            }

            if (!appliedData.ContainsKey(saveTarget)) {
                appliedData.Add(saveTarget, objects[i]);
            } else {
                Debug.LogFormat("Duplicate save target found: {0}", saveTarget);
            }
        }

        OnLoaded();

        // Apply data
        foreach (KeyValuePair<SaveTarget, SaveObject> pair in appliedData) {
            pair.Key.SetSaveObject(pair.Value);
        }

        Debug.Log("Loaded data");

        TerrainManager.Instance.MarkRoadsAsDirty();

        WasLoaded = true;

        lastSaveGame = saveGame;
    }

    /// <summary>
    /// Non-units sort before units and unstored units before stored ones; ties fall back to name
    /// order. Example: a is a Unit and b is not, so the result is 1 and a follows b.
    /// </summary>
    static int SortByName(SaveTarget a, SaveTarget b) {
        Unit aUnit = a.GetComponent<Unit>();
        Unit bUnit = b.GetComponent<Unit>();
        if (aUnit != null && bUnit != null) {
            if (aUnit.IsStored && !bUnit.IsStored) {
                return 1;
            } else if (!aUnit.IsStored && bUnit.IsStored) {
                return -1;
            }
        } else if (aUnit != null && bUnit == null) {
            return 1;
        } else if (aUnit == null && bUnit != null) {
            return -1;
        }
        return a.name.CompareTo(b.name);
    }

    /// <summary>
    /// Walks from the runtime type up to MonoBehaviour, collecting marked fields declared at each
    /// level, derived types first; the loop assumes the type derives from MonoBehaviour.
    /// </summary>
    static List<FieldInfo> GetSavableFields(Type type) {
        Type baseType = type;
        List<FieldInfo> fields = new List<FieldInfo>();
        FieldInfo[] infos = null;

        while (baseType != typeof(MonoBehaviour)) {
            infos = baseType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            for (int i = 0; i < infos.Length; i++) {
                if (infos[i].GetCustomAttributes(typeof(SaveValueAttribute), true).Length > 0 && !fields.Contains(infos[i])) {
                    fields.Add(infos[i]);
                }
            }
            baseType = baseType.BaseType;
        }

        return fields;
    }

    /// <summary>
    /// Returns null when no field is marked. When a base and a derived class both declare a field
    /// with the same name, the derived one was collected first and is kept, and the other is only
    /// warned about.
    /// </summary>
    public static string Save<T>(ISavable savable) where T : MonoBehaviour {

        T refObject = savable as T;
        Type refType = refObject.GetType();

        List<FieldInfo> fields = GetSavableFields(refType);

        if(fields.Count == 0) {
            return null;
        }

        GenericSaveData data = new GenericSaveData();

        for (int i = 0; i < fields.Count; i++) {
            if (data.ContainsKey(fields[i].Name)) {
                Debug.LogWarningFormat("Duplicate field '{0}' in '{1} ({2})'", fields[i].Name, refObject.name, refType.Name);
            }
            else {
                data.Add(fields[i].Name, fields[i].GetValue(refObject));
            }
        }

        return JsonUtility.ToJson(data);
    }

    /// <summary>
    /// The ISavablePost callback runs even when data is empty and no fields were restored. Saved
    /// keys without a matching field are ignored.
    /// </summary>
    public static void Load<T>(ISavable savable, string data) where T : MonoBehaviour {

        if (!string.IsNullOrEmpty(data)) {
            T refObject = savable as T;
            GenericSaveData saveData = JsonUtility.FromJson<GenericSaveData>(data);

            Type refType = refObject.GetType();
            List<FieldInfo> fields = GetSavableFields(refType);

            GenericSaveData.GenericSavePair value;
            for (int i = 0; i < fields.Count; i++) {
                if (saveData.TryGetPair(fields[i].Name, out value)) {
                    value.GetValue(fields[i], refObject);
                }
            }
        }

        if (savable is ISavablePost) {
            (savable as ISavablePost).OnWasLoaded();
        }
    }

    public static void AddActor(ISaveActor actor) {
        if (!Instance._saveActors.Contains(actor)) {
            Instance._saveActors.Add(actor);
        }
    }

    public static void RemoveActor(ISaveActor actor) {
        // Compares by reference through object, so only the same instance is removed.
        Instance._saveActors.RemoveAll(a => (object)a == actor);
    }

    /// <summary>
    /// Returns the first UnitAction on the object whose SaveClassName matches, or null.
    /// </summary>
    public static UnitAction FindAction(GameObject gameObject, string saveName) {
        List<UnitAction> actions = new List<UnitAction>();
        gameObject.GetComponents(actions);
        return actions.Find(a => a.SaveClassName == saveName);
    }
}
