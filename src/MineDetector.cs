/*
 * Disarms mines that this detector itself detects, provided auto-disarm is on and the mine's type
 * is in a bit mask, which by default covers booby traps and IEDs. Detected objects that are not
 * mines are ignored.
 */
using UnityEngine;

/// <summary>
/// A detector that can trigger movable mines.
/// </summary>
[DisallowMultipleComponent]
public class MineDetector : Detector, IDetectorListener
{
    [SerializeField]
    private bool _autoDisarmMines = true;

    [BitField(typeof(MineType))]
    [SerializeField]
    private int _detectableMineTypes = BitField.GetMask(new System.Enum[] { MineType.BoobyTrap, MineType.IED });

    public bool AutoDisarmMines => _autoDisarmMines;

    public void OnMyDetectorIsDetectingCellObject(CellObject cellObject, bool wasPreviouslyDetectedByPlayer, bool wasPreviouslyDetectedByMyDetector)
    {
        if (cellObject is Mine)
        {
            Mine detectedMine = cellObject as Mine;
            if (_autoDisarmMines && BitField.Contains(_detectableMineTypes, detectedMine.MineType))
            {
                (cellObject as Mine).Disarm();
            }
        }
    }
}
