/*
 * On Awake, hands its prefab to PersistentSceneManager for lazy instantiation.
 */
using UnityEngine;

public class InstantiatePersistentObject : MonoBehaviour
{
    [SerializeField]
    private GameObject _prefab;

    private void Awake()
    {
        PersistentSceneManager.LazyPrefabInstance(_prefab);
    }
}
