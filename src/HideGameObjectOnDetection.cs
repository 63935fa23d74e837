/*
 * Shows a target object while its detectable is detected and hides it when undetected, ignoring
 * the skip-animation flag. If no target is assigned, Awake falls back to this component's own
 * GameObject.
 */
using UnityEngine;

public class HideGameObjectOnDetection : MonoBehaviour, IDetectableListener
{
    [SerializeField]
    GameObject _targetGameObject;

    void Awake()
    {
        if (_targetGameObject == null)
        {
            _targetGameObject = gameObject;
        }
    }

    public void OnMyDetectableBecameDetected(IDetectionSource detectionSource, bool skipAnimation)
    {
        _targetGameObject.SetActive(true);
    }

    public void OnMyDetectableBecameUndetected(bool skipAnimation)
    {
        _targetGameObject.SetActive(false);
    }
}
