using System.Collections;
using UnityEngine;

/// <summary>
/// A cellObject which explodes and damage the unit that detonates it.
/// </summary>
public class Mine : CellObject, IDetectableListener
{
    [Tooltip("The type of mine.")]
    [SerializeField]
    private MineType _mineType = default;

    [Tooltip("The terrain types that this mine can be spawned on.")]
    [EnumMask]
    [SerializeField]
    private TerrainType _terrainSpawnMask = EnumMask.GetMask(TerrainType.Plains, TerrainType.Road, TerrainType.Highway);

    [Tooltip("The occupancy types that will trigger this mine to explode when they traverse the cell.")]
    [SerializeField]
    [EnumMask]
    private OccupancyType _occupancyDamageMask = EnumMask.GetMask(default(OccupancyType));

    [Tooltip("If a village's H&M score is below this value then one of these mines will be spawned nearby at the start of the player turn.")]
    [SerializeField]
    [Clamp(0, 100)]
    private int _heartsAndMindsSpawnThreshold = 45;

    [Tooltip("The number of cells in a radius around villages that one of these mines can spawn.")]
    [SerializeField]
    [NotNegative]
    private int _villageSpawnRadius = 5;

    [Tooltip("The maximum number of mines (of this type) that can be spawned within the village radius at once.")]
    [SerializeField]
    [MinValue(0)]
    private int _maxCountPerVillage = 5;

    [Tooltip("The H&M score bonus awarded to the nearest village when this mine is disarmed.")]
    [SerializeField]
    [MinValue(0)]
    private int _disarmHeartsAndMindsReward = 3;

    [Tooltip("The political points bonus awarded to the player when this mine is disarmed.")]
    [SerializeField]
    [MinValue(0)]
    private int _disarmPoliticalPointsReward = 100;

    [Tooltip("The displayed to the player when this mine is disarmed.")]
    [SerializeField]
    private string _disarmedMessage = "Mine disarmed!";

    [Tooltip("The displayed to the player when this mine is disarmed.")]
    [SerializeField]
    private string _detectedMessage = "Mine detected!";

    /// <summary>
    /// Gets FullIcon property.
    /// </summary>
    public override Sprite FullIcon => _portraitIcon;

    /// <summary>
    /// Gets MineType property.
    /// </summary>
    public MineType MineType => _mineType;

    /// <summary>
    /// Gets HeartsAndMindsSpawnThreshold property.
    /// </summary>
    public int HeartsAndMindsSpawnThreshold => _heartsAndMindsSpawnThreshold;

    /// <summary>
    /// Gets VillageSpawnRadius property.
    /// </summary>
    public int VillageSpawnRadius => _villageSpawnRadius;

    /// <summary>
    /// Gets MaxCountPerVillage property.
    /// </summary>
    public int MaxCountPerVillage => _maxCountPerVillage;


    [Tooltip("Whether or not mines will be spawned on roads adjacent to the village, or just randomly inside the radius.")]
    [SerializeField]
    private bool _favourSpawningOnNearbyRoads;

    /// <summary>
    /// Gets a flag indicating whether or not mines will be spawned on roads adjacent to the village, or just randomly inside the radius.
    /// </summary>
    public bool FavourSpawningOnNearbyRoads => _favourSpawningOnNearbyRoads;

    /// <summary>
    /// Gets CellObjectType property.
    /// </summary>
    public override CellObjectType CellObjectType => CellObjectType.Mine;

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        if (!IsOccupyingCell)
        {
            Remove();
            return;
        }
    }

    /// <inheritdoc />
    protected override void OnRemove()
    {
    }

    /// <summary>
    /// The mine explodes, damaging the unit that triggered it unless the unit avoids the damage.
    /// </summary>
    /// <param name="unit"> The unit moving onto the mine. </param>
    private void Explode(Unit unit)
    {
        MineResistance mineResistance = unit.GetComponent<MineResistance>();
        bool unitAvoidedDamage = mineResistance != null && Detectable.IsDetectedBy(unit.PlayerType) && mineResistance.DisarmDetected;

        // Road under structures can't survive mine explosions.
        if (Cell.HasStructure && !unitAvoidedDamage)
        {
            Road road = Cell.Structure.GetComponent<Road>();
            if (road != null && !road.IsHighway)
            {
                road.Structure.Kill();
            }
        }

        if (unit.HasHealth && !DebugOptions.GodMode)
        {
            bool avoidedDamage = mineResistance != null
                && (RandomUtils.Chance(mineResistance.AvoidDamageProbabilityNormalized) || unitAvoidedDamage)
                && !DebugOptions.WimpMode;

            unit.InterruptAction();

            if (avoidedDamage)
            {
                if (mineResistance.RewardPoliticalPoints)
                {
                    AwardPoliticalPoints();
                    AwardHeartsAndMinds();
                }
            }
            else
            {
                CommandManager.Instance.AddCommand(new DamageCommand(unit.Health, 1, this), _player);
            }
        }

        _player.onMineExploded.Invoke(this);
        Remove();
    }

    /// <summary>
    /// Awards H&M to the nearest neutral player's village.
    /// </summary>
    private void AwardHeartsAndMinds()
    {
        if (_disarmHeartsAndMindsReward > 0)
        {
            var village = PlayerManager.Instance.NeutralPlayer.GetNearestStructureBehaviour<Village>(Cell);
            if (village != null)
            {
                village.IncreaseHeartsAndMinds(_disarmHeartsAndMindsReward, HeartsAndMindsCause.Mines);
            }
        }
    }

    /// <summary>
    /// Awards PP to the human player.
    /// </summary>
    private void AwardPoliticalPoints()
    {
        if (_disarmPoliticalPointsReward > 0)
        {
            PlayerManager.Instance.HumanPlayer.GainPoliticalPoints(_disarmPoliticalPointsReward, PoliticalPointsCause.Conflict, this);
        }
    }

    /// <summary>
    /// Wrapper function to disarm a mine to execute via the command queue.
    /// </summary>
    /// <returns>The running disarm coroutine.</returns>
    public Coroutine Disarm()
    {
        return CommandManager.Instance.StartCoroutine(DisarmRoutine());
    }

    /// <summary>
    /// Disarms the mine, awarding its rewards and notifying its listeners.
    /// </summary>
    /// <returns> Wait time. </returns>
    private IEnumerator DisarmRoutine()
    {
        if (!CommandManager.Instance.InstantExecution)
        {
            yield return null;
        }

        AwardHeartsAndMinds();
        AwardPoliticalPoints();

        UIManager.Instance.EventLog.AddMessage(_disarmedMessage, transform.position);

        _player.onMineDisarmed.Invoke(this);

        IMineListener[] listeners = GetComponentsInChildren<IMineListener>(false);
        foreach (IMineListener listener in listeners)
        {
            listener.OnDefuse();
        }

        Remove();
    }

    /// <inheritdoc />
    public override void OnUnitEnteredMyCell(Unit unit)
    {
        base.OnUnitEnteredMyCell(unit);
        if (EnumMask.Contains(_occupancyDamageMask, unit.CurrentOccupancyType) && unit.Player != _player)
        {
            IMineListener[] listeners = GetComponentsInChildren<IMineListener>(false);
            foreach (IMineListener listener in listeners)
            {
                listener.OnExplode();
            }

            Explode(unit);
        }
    }

    /// <inheritdoc />
    public void OnMyDetectableBecameDetected(IDetectionSource detectionSource, bool skipAnimation)
    {
        if (detectionSource.DetectingPlayerType == PlayerType.Human)
        {
            RevealWhileAtLocation.TryAdd(_detectable, detectionSource.DetectionType, PlayerManager.Instance.HumanPlayer);

            MonoBehaviour mb = detectionSource as MonoBehaviour;
            if (mb != null)
            {
                var detector = mb.GetComponent<Unit>();
                if (detector != null)
                {
                    if (!detector.TryGetComponent(out MineDetector mineDetector) || !mineDetector.AutoDisarmMines)
                    {
                        detector.InterruptAction();
                    }
                }
            }

            UIManager.Instance.EventLog.AddMessage(_detectedMessage, this.transform.position);

            History.Instance.RegisterMine(this.Cell);

            VoiceOverManager.PushVO($"Bark_{_mineType}_Detected");
        }
    }

    /// <inheritdoc />
    public void OnMyDetectableBecameUndetected(bool skipAnimation)
    {
    }

    /// <summary>
    /// Returns boolean value indicating if the mine can be placed on the given cell.
    /// </summary>
    /// <param name="cell">Cell to check mine placement on.</param>
    /// <returns>Whether or not the mine can be placed on a cell.</returns>
    public bool CanPlaceMineOnCell(Cell cell)
    {
        if (!EnumMask.Contains(_terrainSpawnMask, cell.TerrainType))
        {
            return false;
        }

        if (cell.HasStructure == true && cell.Structure.StructureType != StructureType.Road)
        {
            return false;
        }
        if (cell.HasUnit(OccupancyType.Ground) == true)
        {
            return false;
        }
        if (cell.HasMine == true)
        {
            return false;
        }

        return true;
    }
}
