using System.Collections.Generic;
using Retro;
using Retro.Collections;
using UnityEngine;

/// <summary>
/// Allows a unit or structure to detect detectables.
/// </summary>
[DisallowMultipleComponent]
public class Detector : CellObjectBehaviour, ICellObjectOccupationListener, IDetectionSource, ICellObjectLifetime
{
    [Tooltip("Only detectables with a matching detection type will be revealed by the detector.")]
    [SerializeField]
    private DetectionType _detectionType = DetectionType.Opponent;

    [Tooltip("The number of cells in a radius around the structure or unit that dectectables will we detected in.")]
    [SerializeField]
    [MinValue(0)]
    private int _detectionRange = default;

    /// <summary>
    /// Gets the number of cells around this detector that can detected detectables.
    /// </summary>
    public int DetectingRange => _detectionRange;

    /// <summary>
    /// Gets the type of detection this detector provides.
    /// </summary>
    public DetectionType DetectionType => _detectionType;

    /// <summary>
    /// Gets DetectingPlayerType property.
    /// </summary>
    public PlayerType DetectingPlayerType => _detectingPlayerType;

    /// <summary>
    /// Gets a value indicating whether this detector is currently detecting detectables.
    /// </summary>
    public bool IsDetecting { get; protected set; }

    private PlayerType _detectingPlayerType;
    private IDetectorListener[] _detectorListeners;
    private IDetectionRangeModifier[] _detectionRangeModifiers;
    private List<Cell> _observedCells = new List<Cell>();

    private int _lastDetectedRange = -1;
    private HexCoordinate _lastDetectedHexCoordinate;

    /// <inheritdoc />
    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _detectingPlayerType = _cellObject.PlayerType;
        _detectorListeners = GetComponentsInChildren<IDetectorListener>();
        _detectionRangeModifiers = GetComponentsInChildren<IDetectionRangeModifier>();
    }

    private void Update()
    {
        if (!IsDetecting) return;

        RefreshDetection();
    }

    private void StopDetecting()
    {
        if (IsDetecting)
        {
            IsDetecting = false;
            InvalidateDetection();

            for (int i = 0; i < _observedCells.Count; i++)
            {
                _observedCells[i].RemoveDetector(this);
            }

            _observedCells.Clear();
        }
    }

    /// <summary>
    /// Signals that cell detection info for this detector needs to be recalculated.
    /// </summary>
    public void InvalidateDetection()
    {
        _lastDetectedRange = -1;
    }

    /// <summary>
    /// Returns the detection range after being modified by all of this detector's <see cref="IDetectionRangeModifier"/> components.
    /// </summary>
    /// <returns> The detecting range after being modified.</returns>
    public int GetCurrentDetectionRange()
    {
        int detectionRange = _detectionRange;
        if (_detectionRangeModifiers != null)
        {
            for (int i = 0; i < _detectionRangeModifiers.Length; i++)
            {
                detectionRange = _detectionRangeModifiers[i].ModifiyDetectionRange(detectionRange);
            }
        }

        return detectionRange;
    }

    /// <inheritdoc />
    public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
    {
        if (newCell != null && isOccupyingNewCell)
        {
            IsDetecting = true;
            InvalidateDetection();
        }
        else
        {
            StopDetecting();
        }
    }

    /// <inheritdoc />
    public void OnRemove()
    {
        StopDetecting();
    }

    /// <summary>
    /// Refreshes the detection for a detectable.
    /// </summary>
    /// <param name="detectable"> The detectable to refresh the detection of. </param>
    public void RefreshDetection(Detectable detectable)
    {
        if (detectable.CellObject.Player == CellObject.Player)
        {
            return;
        }

        bool wasPreviouslyDetectedByPlayer = detectable.IsDetectedBy(_cellObject.Player);
        bool wasPreviouslyDetectedByThisDetector = detectable.AddDetectionSource(this, false);

        if (detectable.IsDetectedBy(_cellObject.Player))
        {
            NotifyIsDetectingCellObject(detectable, wasPreviouslyDetectedByPlayer, wasPreviouslyDetectedByThisDetector);
        }
    }

    private void RefreshDetection()
    {
        int detectionRange = GetCurrentDetectionRange();
        HexCoordinate currentCoordinate = HexCoordinate.FromCartesian(position: transform.position);
        if (detectionRange == _lastDetectedRange && currentCoordinate == _lastDetectedHexCoordinate)
        {
            return;
        }

        _lastDetectedHexCoordinate = currentCoordinate;
        _lastDetectedRange = detectionRange;

        var previousCells = _observedCells;
        _observedCells = Retro.Collections.ListPool<Cell>.Get();

        if (detectionRange == 0 || _unit != null && _unit.IsStored)
        {
            _observedCells.Clear();
        }
        else if (detectionRange == 1)
        {
            _observedCells.Clear();
            _observedCells.Add(CellManager.Instance.GetCellAtPosition(currentCoordinate));
        }
        else
        {
            _observedCells.Clear();

            if (CellManager.HasInstance)
            {
                CellManager.Instance.GetCellsInRadius(results: _observedCells,
                                center: currentCoordinate,
                                radius: detectionRange - 1,
                                includeCenter: true);
            }
        }

        for (int i = 0; i < previousCells.Count; i++)
        {
            if (!_observedCells.Contains(previousCells[i]))
                previousCells[i].RemoveDetector(this);
        }

        for (int i = 0; i < _observedCells.Count; i++)
        {
            _observedCells[i].RefreshDetector(this);
        }

        Retro.Collections.ListPool<Cell>.Release(previousCells);
    }

    /// <summary>
    /// Removes the detector from a detectable if it is applicable.
    /// </summary>
    /// <param name="detectable"> The detectable to remove the detector from. </param>
    public void Undetect(Detectable detectable)
    {
        detectable.RemoveDetectionSource(this, false);
    }

    private void NotifyIsDetectingCellObject(Detectable detectable, bool wasPreviouslyDetectedByPlayer, bool wasPreviouslyDetectedByMyDetector)
    {
        for (int i = 0; i < _detectorListeners.Length; i++)
        {
            _detectorListeners[i].OnMyDetectorIsDetectingCellObject(detectable.CellObject, wasPreviouslyDetectedByPlayer, wasPreviouslyDetectedByMyDetector);
        }
    }

    /// <summary>
    /// Reverse sorts to put furthest in back.
    /// </summary>
    /// <param name="a">First.</param>
    /// <param name="b">Second.</param>
    /// <returns>Ints.</returns>
    private static int CompareCells(Cell a, Cell b)
    {
        return HexCoordinate.Compare(a.Coordinate, b.Coordinate);
    }

    string IDetectionSource.name => name;
}
