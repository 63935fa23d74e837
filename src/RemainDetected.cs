/*
 * When its object is detected for the configured player, this pins the object as revealed to that
 * player at its current cell and interrupts the detecting unit's action. It also acts as a
 * detection source, exposing its configured type, its player and the Detectable on the same
 * object, which is cached in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemainDetected : MonoBehaviour, IDetectionSource, IDetectableListener
{
    [SerializeField]
    private DetectionType _detectionType;
    [SerializeField]
    private PlayerType _detectingPlayerType;

    private Detectable _detectable = null;

    public DetectionType DetectionType => _detectionType;
    public PlayerType DetectingPlayerType => _detectingPlayerType;
    public Detectable Detectable => _detectable;

    private void Awake()
    {
        CacheDetectable();
    }

    public void OnMyDetectableBecameDetected(IDetectionSource detectionSource, bool skipAnimation)
    {
        if (detectionSource.DetectingPlayerType == _detectingPlayerType)
        {
            // At most one RevealWhileAtLocation is added, but every matching detection still
            // interrupts the detector.
            if (GetComponent<RevealWhileAtLocation>() == null)
            {
                // The reveal uses the type of the detection that occurred, not this component's
                // own DetectionType.
                RevealWhileAtLocation.TryAdd(_detectable, detectionSource.DetectionType, SingletonBehaviour<PlayerManager>.Instance.GetPlayer(_detectingPlayerType));
            }

            // Interrupt the other object's current action if applicable
            MonoBehaviour detectingObject = detectionSource as MonoBehaviour;

            if (detectingObject != null)
            {
                Unit detectingUnit = detectingObject.GetComponent<Unit>();

                if (detectingUnit != null)
                {
                    detectingUnit.InterruptAction();
                }
            }
        }
    }

    public void OnMyDetectableBecameUndetected(bool skipAnimation)
    {
        // Do nothing.
    }

    private void CacheDetectable()
    {
        if (_detectable == null)
        {
            _detectable = GetComponent<Detectable>();
        }
    }

    string IDetectionSource.name => base.name;
}
