/*
 * Changes the terrain of the cell under a structure and restores the recorded original terrain
 * when the structure is removed. Human-owned structures, and structures without a detectable,
 * apply the change at initialization. Any other structure applies it at initialization only if the
 * human player already detects it, and otherwise once a human detection source detects it.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class ChangeTerrainType : StructureBehaviour, IDetectableListener, IInitializable, ICellObjectLifetime
{
    [Tooltip("Changes the terrain type of the cell that this structure is placed on.")]
    [SerializeField]
    private TerrainType _newTerrainType;

    /// <summary>
    /// Stays at its default value if the structure has no cell during PreCellRegistration.
    /// </summary>
    private TerrainType _origingalTerrainType;
    public TerrainType OriginalTerrainType => _origingalTerrainType;

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        Initializer.Register(this, InitializerOrder.AfterCellObjects);

        if (_structure.Cell != null)
        {
            // Recorded before any change is applied, so OnRemove can restore the terrain the cell
            // had.
            _origingalTerrainType = _structure.Cell.TerrainType;
        }
    }

    public void Initialize()
    {
        if (_structure.Cell != null)
        {
            if (_structure.PlayerType == PlayerType.Human ||
                !_structure.HasDetectable ||
                _structure.Detectable.IsDetectedBy(SingletonBehaviour<PlayerManager>.Instance.HumanPlayer))
            {
                ApplyChange();
            }
        }
    }

    private void ApplyChange()
    {
        // Skips the CellManager call when the cell already has the target terrain, such as after
        // repeated detections.
        if (_structure.Cell.TerrainType != _newTerrainType)
        {
            SingletonBehaviour<CellManager>.Instance.ChangeCellTerrainType(_structure.Cell, _newTerrainType);
        }
    }

    //Cell Object Lifetime
    public void OnRemove()
    {
        // Skipped when no Game exists, so the terrain is restored only while a game is running.
        if (Game.Exists)
        {
            SingletonBehaviour<CellManager>.Instance.ChangeCellTerrainType(_structure.Cell, _origingalTerrainType);
        }
    }

    //Detectable Listener
    public void OnMyDetectableBecameDetected(IDetectionSource detectionSource, bool skipAnimation)
    {
        // Detection by a non-human player leaves the terrain unchanged.
        if (detectionSource.DetectingPlayerType == PlayerType.Human)
        {
            ApplyChange();
        }
    }

    public void OnMyDetectableBecameUndetected(bool skipAnimation)
    {
    }
}
