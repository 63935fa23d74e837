/*
 * Keeps the list of unit prefabs a garrisoned structure can build and persists it as prototype
 * names. ReplaceBuildablePrefabs swaps the list and notifies listeners, and OnValidate checks the
 * prefabs in the editor through ValidatePrefab. Save and Load round-trip the list through a nested
 * JSON-serializable class that stores each prefab's SaveTarget prefab string and resolves those
 * strings back through ObjectFactory.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Component which may create new <see cref="Unit"/>s on its owner's turn.
/// </summary>
[RequireComponent(typeof(Garrison))]
[DisallowMultipleComponent]
public class UnitBuilder : StructureBehaviour, ICustomSavable
{
    public ReadOnlyCollection<GameObject> BuildablePrefabs { get { return _unitPrefabs.AsReadOnly(); } }
    public string SaveClassName { get { return GetType().Name; } }

    /// <summary>
    /// A list of unit prefabs that can be constructed at this garrison.
    /// </summary>
    [Tooltip("A list of unit prefabs that can be constructed at this garrison.")]
    [SerializeField]
    private List<GameObject> _unitPrefabs;

    public UnityEvent onBuildablePrefabsChanged = new UnityEvent();

    public void ReplaceBuildablePrefabs(GameObject[] unitPrefabs)
    {
        // The list is cleared and refilled in place, so the same list stays behind
        // BuildablePrefabs; the event fires even when the new array is empty.
        _unitPrefabs.Clear();
        if (unitPrefabs.Length > 0)
        {
            _unitPrefabs.AddRange(unitPrefabs);
        }

        onBuildablePrefabsChanged.Invoke();
    }

    public void OnValidate()
    {
        foreach (GameObject gameObject in _unitPrefabs)
        {
            // Stops at the first invalid prefab, so at most one error is logged per validation
            // pass.
            if (!ValidatePrefab(gameObject, name))
            {
                break;
            }
        }
    }

    /// <summary>
    /// Checks in order that the prefab is not null, has a Unit and has a UnitBuildCost; the first
    /// failing check logs an error naming the source and returns false.
    /// </summary>
    public static bool ValidatePrefab(GameObject gameObject, string source)
    {
        if (gameObject == null)
        {
            Debug.LogErrorFormat("Empty prefab found in {0}", source);
            return false;
        }

        if (gameObject.GetComponent<Unit>() == null)
        {
            Debug.LogErrorFormat("Invalid prefabs found in {0}. Buildable units require a Unit component.", source);
            return false;
        }

        if (gameObject.GetComponent<UnitBuildCost>() == null)
        {
            Debug.LogErrorFormat("Invalid prefabs found in {0}. Buildable units require a UnitBuildCost component.", source);
            return false;
        }

        return true;
    }

    #region SERIALIZATION
    [System.Serializable]
    private class UnitBuilderSave
    {
        [SerializeField]
        private List<string> _prototypes;

        public UnitBuilderSave()
        {
            _prototypes = new List<string>();
        }

        public UnitBuilderSave(List<GameObject> prefabs)
        {
            _prototypes = prefabs.ConvertAll(GetPrototype);
        }

        private string GetPrototype(GameObject gameObject)
        {
            SaveTarget saveTarget = null;
            return gameObject.TryGetComponent(out saveTarget) ? saveTarget.prefab : string.Empty;
        }

        public void GetGameObjects(List<GameObject> gameObjectList)
        {
            gameObjectList.Clear();
            GameObject gameObject;
            foreach (string prototype in _prototypes)
            {
                gameObject = ObjectFactory.GetPrototype(prototype);
                // Names that resolve to no prototype are dropped and repeats are kept once, so two
                // saved entries naming the same prototype give one list entry.
                if (gameObject != null && !gameObjectList.Contains(gameObject))
                {
                    gameObjectList.Add(gameObject);
                }
            }
        }
    }

    public string Save()
    {
        UnitBuilderSave save = new UnitBuilderSave(_unitPrefabs);
        return JsonUtility.ToJson(save);
    }

    public void Load(SaveData saveData)
    {
        UnitBuilderSave save = JsonUtility.FromJson<UnitBuilderSave>(saveData.customData);
        // Overwrites the serialized prefab list in place; onBuildablePrefabsChanged is not invoked
        // here.
        save.GetGameObjects(_unitPrefabs);
    }
    #endregion
}
