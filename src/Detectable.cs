using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// Indicates that a cell object can be detected by enemy detectors.
/// </summary>
[RequireComponent(typeof(CellObject))]
[DisallowMultipleComponent]
public class Detectable : CellObjectBehaviour, IInitializable, ICellObjectOccupationListener, ICellObjectLifetime, ICustomSavable
{
    /// <summary>
    /// Raised when this detectable has at least one detection source.
    /// </summary>
    public UnityAction<IDetectionSource> onBecameDetected;

    /// <summary>
    /// Raised when this detectable has zero detection sources.
    /// </summary>
    public UnityAction onBecameUndetected;

    [Tooltip("Specifies the types of detectors that can reveal this unit.")]
    [SerializeField]
    [EnumMask]
    [FormerlySerializedAs("_detectableBy")]
    private DetectionType _detectionMask = (DetectionType)EnumMask.Everything;

    [Tooltip("The weight used when deciding if this detectable will be revealed by intel.")]
    [SerializeField]
    [NotNegative]
    private float _intelWeight = 1f;

    /// <summary>
    /// Gets the army type of the cell object containing this detectable.
    /// </summary>
    public ArmyType Army => _cellObject.Army;

    /// <summary>
    /// Gets the cell containing this detectable.
    /// </summary>
    public Cell Cell => _cellObject.Cell;

    /// <summary>
    /// Gets a value indicating whether or not this detectable is revealed on the map.
    /// </summary>
    public bool IsDetected => _detectionSources.Count > 0;

    /// <summary>
    /// Gets the weight of this detectable's probability of being revealed by intelligence.
    /// </summary>
    public float IntelWeight => _intelWeight;

    private List<IDetectionSource> _detectionSources = new List<IDetectionSource>();
    private IDetectableListener[] _detectableListeners = new IDetectableListener[0];

    /// <inheritdoc />
    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _detectableListeners = GetComponentsInChildren<IDetectableListener>();
        Initializer.Register(this, InitializerOrder.Detection);
    }

    /// <inheritdoc />
    public void Initialize()
    {
        _cellObject.Player.RegisterDetectable(this);
        if (IsDetected)
        {
            NotifyBecameDetected(_detectionSources[0], true);
        }
        else
        {
            NotifyBecameUndetected(true);
        }
    }

    /// <inheritdoc />
    public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
    {
        if (newCell != null && isOccupyingNewCell)
        {
            newCell.AddDetectable(this, oldCell);
        }
        else if (oldCell != null)
        {
            oldCell.RemoveDetectable(this);
        }
    }

    /// <summary>
    /// Detects this detectable with intel.
    /// </summary>
    [ContextMenu("Detect With Intel")]
    public void DetectWithIntelligence()
    {
        RevealWhileAtLocation.TryAdd(this, DetectionType.Intel, PlayerManager.Instance.HumanPlayer);
    }

    /// <summary>
    /// Prints a list of all the detectors affecting this cell.
    /// </summary>
    [ContextMenu("Print Detection Status")]
    public void PrintDetectionStatus()
    {
        if (_detectionSources.Count < 1)
        {
            Debug.LogFormat("{0} is undetected.", name);
        }
        else
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(name);
            stringBuilder.Append(" is being detected by ");
            stringBuilder.Append(_detectionSources.Count);
            stringBuilder.Append(" source(s):");
            stringBuilder.AppendLine();

            for (int i = 0; i < _detectionSources.Count; i++)
            {
                stringBuilder.Append("  ");
                stringBuilder.Append(_detectionSources[i].name);
                stringBuilder.Append(".");
                stringBuilder.Append(_detectionSources[i].GetType().Name);

                stringBuilder.Append(" (");
                stringBuilder.Append(_detectionSources[i].DetectionType);
                stringBuilder.Append(") visible to ");

                stringBuilder.Append(_detectionSources[i].DetectingPlayerType);
                stringBuilder.AppendLine();
            }

            Debug.Log(stringBuilder);
        }
    }

    /// <summary>
    /// Returns bool value indicating whether or not this unit can be detected by the specified detection type.
    /// </summary>
    /// <param name="detectionType"> The type of detection.</param>
    /// <returns> Whether or not this unit can be detected by the specified detection type.</returns>
    public bool IsDetectableBy(DetectionType detectionType)
    {
        return EnumMask.Contains(_detectionMask, detectionType);
    }

    /// <summary>
    /// Returns boolean value indicating whether or not this unit is currently detected by the specified <see cref="DetectionType"/>.
    /// </summary>
    /// <param name="detectionType">The kind of detection to test for.</param>
    /// <returns>Whether or not this unit ia visible to the player.</returns>
    public bool IsDetectedBy(DetectionType detectionType)
    {
        for (int i = 0; i < _detectionSources.Count; i++)
        {
            if (_detectionSources[i].DetectionType == detectionType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns boolean value indicating whether or not this unit is currently detected by the specified player type.
    /// </summary>
    /// <param name="playerType">Player to check if they can see this detectable.</param>
    /// <returns>Whether or not this unit ia visible to the player.</returns>
    public bool IsDetectedBy(PlayerType playerType)
    {
        for (int i = 0; i < _detectionSources.Count; i++)
        {
            if (_detectionSources[i].DetectingPlayerType == playerType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns boolean value indicating whether or not this unit is currently detected by the specified player <see cref="PlayerType"/>.
    /// </summary>
    /// <param name="player">Player to check if they can see this detectable.</param>
    /// <returns>Whether or not this unit is visible to the player.</returns>
    public bool IsDetectedBy(Player player)
    {
        return IsDetectedBy(player.PlayerType);
    }

    /// <summary>
    /// Returns the detection source that is detecting the given player, or null if
    /// the detectable is not detected by this player.
    /// </summary>
    /// <param name="player">The player trying detect this detectable.</param>
    /// <returns>The source detecting the given player.</returns>
    public IDetectionSource GetDetectionSource(Player player)
    {
        for (int i = 0; i < _detectionSources.Count; i++)
        {
            if (_detectionSources[i].DetectingPlayerType == player.PlayerType)
            {
                return _detectionSources[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Adds a detector to this unit's list of detectors.
    /// </summary>
    /// <param name="detectionSource"> Adds a detector acting upon this unit. </param>
    /// <param name="skipAnimation"> If a detectable is becoming detected, then they might perform an intro detection animation.Use this parameter to skip that animation. </param>
    /// <returns>A value indicating whether the detector was already detecting this unit.</returns>
    public bool AddDetectionSource(IDetectionSource detectionSource, bool skipAnimation)
    {
        if (!IsDetectableBy(detectionSource.DetectionType))
        {
            return false;
        }

        if (_detectionSources.Contains(detectionSource))
        {
            return true;
        }

        _detectionSources.Add(detectionSource);

        if (_detectionSources.Count == 1)
        {
            NotifyBecameDetected(detectionSource, skipAnimation);
        }

        return false;
    }

    /// <summary>
    /// Removes a detector from this unit's list of detectors.
    /// </summary>
    /// <param name="detectionSource">Removes a detector acting upon the unit.</param>
    /// <param name="skipAnimation">If a detectable is becoming undetected, then they might perform an outro detection animation. Use this parameter to skip that animation.</param>
    public void RemoveDetectionSource(IDetectionSource detectionSource, bool skipAnimation)
    {
        if (_detectionSources.Contains(detectionSource))
        {
            _detectionSources.Remove(detectionSource);

            if (_detectionSources.Count == 0)
            {
                NotifyBecameUndetected(skipAnimation);
            }
        }
    }

    private void NotifyBecameDetected(IDetectionSource detectionSource, bool skipAnimation)
    {
        for (int i = 0; i < _detectableListeners.Length; i++)
        {
            _detectableListeners[i].OnMyDetectableBecameDetected(detectionSource, skipAnimation);
        }

        onBecameDetected?.Invoke(detectionSource);
    }

    private void NotifyBecameUndetected(bool skipAnimation)
    {
        for (int i = 0; i < _detectableListeners.Length; i++)
        {
            _detectableListeners[i].OnMyDetectableBecameUndetected(skipAnimation);
        }

        onBecameUndetected?.Invoke();
    }

    /// <inheritdoc />
    public void OnRemove()
    {
        if (Game.Exists)
        {
            _cellObject.Player.DeregisterDetectable(this);
        }
    }

    /// <inheritdoc />
    public string Save()
    {
        var data = new DetectableSave(this);
        if (data.sources.Count == 0) return string.Empty;
        return JsonUtility.ToJson(data);
    }

    /// <inheritdoc />
    public void Load(SaveData saveData)
    {
        if (string.IsNullOrEmpty(saveData.customData))
        {
            return;
        }

        var data = JsonUtility.FromJson<DetectableSave>(saveData.customData);
        if (data == null || data.sources == null)
        {
            return;
        }

        var hashes = new HashSet<DetectableSave.DetectableSource>();

        foreach (DetectableSave.DetectableSource source in data.sources)
        {
            hashes.Add(source);
        }

        foreach (DetectableSave.DetectableSource source in hashes)
        {
            DetectionSourceBehaviour newLockBehaviour = null;
            switch (source.sourceType)
            {
                case DetectableSave.DetectableSourceType.RevealWhileAtLocation:
                    newLockBehaviour = gameObject.AddComponent<RevealWhileAtLocation>();
                    break;
                case DetectableSave.DetectableSourceType.RevealUntilEndOfTurn:
                    newLockBehaviour = gameObject.AddComponent<RevealUntilEndOfTurn>();
                    break;
                default:
                    break;
            }

            if (newLockBehaviour != null)
                newLockBehaviour.Setup(source.type, source.playerType);
        }
    }

    /// <summary>
    /// Represents an instance of a detectable that is serialisable.
    /// </summary>
    [System.Serializable]
    public class DetectableSave
    {
        public List<DetectableSource> sources;

        public DetectableSave(Detectable detectable)
        {
            DetectionSourceBehaviour[] behaviours = detectable.GetComponents<DetectionSourceBehaviour>();

            sources = new List<DetectableSource>();
            foreach (DetectionSourceBehaviour behaviour in behaviours)
            {
                sources.Add(new DetectableSource(behaviour));
            }
        }

        /// <summary>
        /// Represents an instance of a source that is serialisable.
        /// </summary>
        [System.Serializable]
        public class DetectableSource : System.IEquatable<DetectableSource>
        {
            /// <summary>
            /// The type of detection which the source provides.
            /// </summary>
            public DetectionType type;

            /// <summary>
            /// The detecting player's type.
            /// </summary>
            public PlayerType playerType;

            /// <summary>
            /// The type of source.
            /// </summary>
            public DetectableSourceType sourceType;

            public DetectableSource(DetectionSourceBehaviour behaviour)
            {
                if (behaviour.GetType() == typeof(RevealUntilEndOfTurn))
                {
                    this.sourceType = DetectableSourceType.RevealUntilEndOfTurn;
                }
                else if (behaviour.GetType() == typeof(RevealWhileAtLocation))
                {
                    this.sourceType = DetectableSourceType.RevealWhileAtLocation;
                }

                this.playerType = behaviour.DetectingPlayerType;
                this.type = behaviour.DetectionType;
            }

            /// <inheritdoc />
            public override int GetHashCode()
            {
                // We expect the number of flags in each enum to be fixed and not changed throughout the lifetime of the project; hence
                // we can be certain about how many bits we will be using to store the value.
                return (int)type | ((int)playerType << 3) | ((int)sourceType << 6); // after bit concatenation, all these enums are unambiguous and unique
            }

            /// <inheritdoc />
            public override bool Equals(object obj)
            {
                return obj is DetectableSource && Equals((DetectableSource)obj);
            }

            /// <inheritdoc />
            public bool Equals(DetectableSource otherSource)
            {
                if (otherSource == null) return false;

                return type == otherSource.type && playerType == otherSource.playerType && sourceType == otherSource.sourceType;
            }
        }

        /// <summary>
        /// All the detectable source types that are able to save.
        /// </summary>
        public enum DetectableSourceType
        {
            None,
            RevealUntilEndOfTurn,
            RevealWhileAtLocation,
        }
    }
}
