/*
 * Widens a carrier's detection and fog-reveal ranges while it holds units. Whenever storage
 * changes or cell registration ends, it re-picks the stored unit's Detector with the largest
 * current range and invalidates the carrier's own Detector, so the ranges are recomputed through
 * the modifier methods. A storm change from Weather also forces this recalculation, and fog reveal
 * follows the same rule as detection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
[RequireComponent(typeof(UnitStorage), typeof(Detector))]
public class IncreaseSightWhenStoringUnits : CellObjectBehaviour, IDetectionRangeModifier, IFogRevealRangeModifier, IUnitStorageListener
{
    [Tooltip("The additional number of cells that is added to the unit's fog reaveal and detection radiuses.")]
    [SerializeField]
    private int _additionalRange;

    /// <summary>
    /// The carrier's own Detector, whose ranges are modified here and invalidated after each
    /// change.
    /// </summary>
    private Detector ownDetector;

    /// <summary>
    /// Cached between storage changes so that each range query does not search the stored units
    /// again.
    /// </summary>
    private Detector _bestDetector;

    private UnitStorage _storage;

    [Tooltip("Use the best detector in unit storage")]
    [SerializeField]
    private bool _useBestDetector = true;

    private void OnEnable()
    {
        if (Weather.HasInstance)
        {
            Weather instance = Weather.Instance;
            // Removing before adding keeps the handler from being registered twice if OnEnable
            // runs again.
            instance.onStormChanged = (UnityEngine.Events.UnityAction)Delegate.Remove(instance.onStormChanged, new UnityEngine.Events.UnityAction(HandleStormChanged));
            Weather instance2 = Weather.Instance;
            instance2.onStormChanged = (UnityEngine.Events.UnityAction)Delegate.Combine(instance2.onStormChanged, new UnityEngine.Events.UnityAction(HandleStormChanged));
        }
    }

    private void OnDisable()
    {
        if (Weather.HasInstance)
        {
            Weather instance = Weather.Instance;
            instance.onStormChanged = (UnityEngine.Events.UnityAction)Delegate.Remove(instance.onStormChanged, new UnityEngine.Events.UnityAction(HandleStormChanged));
        }
    }

    private void HandleStormChanged()
    {
        Detector component = GetComponent<Detector>();
        if (component != null)
        {
            component.InvalidateDetection();
        }
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _storage = GetComponent<UnitStorage>();
        ownDetector = _cellObject.GetComponent<Detector>();
    }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();
        _bestDetector = FindBestDetector();
        if (ownDetector != null)
        {
            ownDetector.InvalidateDetection();
        }
    }

    private Detector FindBestDetector()
    {
        ReadOnlyCollection<Unit> storedUnits = _storage.StoredUnits;
        Detector detector = null;
        Detector result = null;
        for (int i = 0; i < storedUnits.Count; i++)
        {
            detector = storedUnits[i].GetComponent<Detector>();
            // Strictly greater keeps the first of several equal-range detectors. Units without a
            // Detector are skipped, and empty storage gives null.
            if (detector != null && (result == null || detector.GetCurrentDetectionRange() > result.GetCurrentDetectionRange()))
            {
                result = detector;
            }
        }
        return result;
    }

    public int ModifiyDetectionRange(int input)
    {
        // Missing or empty storage returns the range unchanged, without the bonus.
        if (_storage == null || _storage.IsEmpty)
        {
            return input;
        }
        if (this._useBestDetector && this._bestDetector != null)
        {
            // Example: own range 3, best stored range 5, _additionalRange 2 gives max(3,5)+2 = 7;
            // with _useBestDetector off it gives 3+2 = 5.
            input = Mathf.Max(input, this._bestDetector.GetCurrentDetectionRange());
        }
        return input + _additionalRange;
    }

    public int ModifiyFogRevealRange(int input)
    {
        return ModifiyDetectionRange(input);
    }

    public void OnUnitStored(Unit unit)
    {
        // The set of stored units changed, so the best detector may differ, and invalidating makes
        // the carrier's Detector ask the modifiers again.
        _bestDetector = FindBestDetector();
        if (ownDetector != null)
        {
            ownDetector.InvalidateDetection();
        }
    }

    public void OnUnitUnstored(Unit unit, Cell newCell)
    {
        _bestDetector = FindBestDetector();
        if (ownDetector != null)
        {
            ownDetector.InvalidateDetection();
        }
    }
}
