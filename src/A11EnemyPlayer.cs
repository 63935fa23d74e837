/*
 * Runs the enemy side's turn for this scenario type: it spawns militia and Taliban units with
 * missions and places mines. Each turn AIRoutine first lets existing units continue their
 * missions. It then launches queued missions and rolls new ones, with spawn chances that rise as
 * the human player's average hearts and minds falls, and can launch a Taliban vehicle assault
 * after a losing streak. Mission types map to launcher methods through delegate tables filled in
 * Awake, so Awake must run before any TryLaunchMission call. Spawn bonuses and queues build up
 * between turns and are cleared by each spawn phase.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using System;

using Random = UnityEngine.Random;

using Object = UnityEngine.Object;

/// <summary>
/// Launchers take a Unit by ref: a null unit makes the launcher spawn one from a cave or map edge,
/// and the spawned unit is written back to the caller.
/// </summary>
public class A11EnemyPlayer : EnemyPlayer
{
    /// <summary>
    /// Subtracted directly in the militia probability formulas; ModifiedMilitiaSpawnProbability
    /// reads only the scenario modifier, so this base value is not counted twice.
    /// </summary>
    [Header("Militia")]
    [Tooltip("Additional base probablity that a random militia mission will spawn at the beginning of the enemy turn.")]
    [SerializeField]
    [Clamp(-100, 100)]
    private int _militiaSpawnProbability;
    /// <summary>
    /// Base number of random rolls per militia spawn phase; the scenario modifier and opium bonuses
    /// are added in ModifiedMilitiaSpawnAttempts.
    /// </summary>
    [Tooltip("Number of attempts to spawn new Militia units at the beginning of the enemy turn.")]
    [SerializeField]
    [NotNegative]
    private int _militiaSpawnAttempts = 2;
    /// <summary>
    /// Scales how strongly the human player's hearts and minds lowers the militia spawn chance; at
    /// 0 only the base probability remains.
    /// </summary>
    [SerializeField]
    [Range(0, 1)]
    private float _militiaHMWeight = 1;
    /// <summary>
    /// Weights indexed by MilitiaMissionType, passed to RandomUtils.ChooseEnumValue to pick which
    /// mission each launch attempts.
    /// </summary>
    [SerializeField]
    [EnumIndexed(typeof(MilitiaMissionType))]
    private float[] _militiaMissionProbabilities;
    /// <summary>
    /// Passed as the distance argument to FindAmbushTarget when a militia IED mission picks its
    /// cell.
    /// </summary>
    [SerializeField]
    [Range(0, 3)]
    private int _maxIEDDistance = 1;
    /// <summary>
    /// Weights per TargetLocation for militia IED targets; a location whose weight is zero or less
    /// is never queried.
    /// </summary>
    [SerializeField]
    [EnumIndexed(typeof(TargetLocation))]
    private float[] _militiaIEDTargetProbabilities;

    [Header("Taliban")]

    [Tooltip("Additional base probablity that a random taliban mission will spawn at the beginning of the enemy turn.")]
    [SerializeField]
    [Clamp(-100, 100)]
    private int _talibanSpawnProbability;
    [Tooltip("Number of attempts to spawn new Taliban units at the beginning of the enemy turn.")]
    [SerializeField]
    [NotNegative]
    private int _talibanSpawnAttempts = 2;
    /// <summary>
    /// Read only through ModifiedTalibanCaveThreshold, which clamps the sum with the scenario
    /// modifier into 0..100.
    /// </summary>
    [Tooltip("If the H&M score of the village nearest to a cave drops below this value, it will become a taliban occupied cave.")]
    [SerializeField]
    [Clamp(0, 100)]
    private int _talibanCaveThreshold = 40;
    /// <summary>
    /// Number of vehicles LaunchTalibanVehicleAssault tries to spawn, after the scenario modifier
    /// is added and the result floored at 0.
    /// </summary>
    [Tooltip("The number of taliban trucks that are spawned when a taliban assault is launched.")]
    [SerializeField]
    [NotNegative]
    private int _talibanAssaultUnitCount = 5;
    [SerializeField]
    [EnumIndexed(typeof(TalibanMissionType))]
    private float[] _talibanMissionProbabilities;
    /// <summary>
    /// Passed as the distance argument to FindAmbushTarget for Taliban ambushes, both infantry and
    /// vehicle.
    /// </summary>
    [SerializeField]
    [Range(0, 3)]
    private int _maxAmbushDistance = 3;
    [SerializeField]
    [EnumIndexed(typeof(TargetLocation))]
    private float[] _talibanAmbushTargetProbabilities;
    /// <summary>
    /// Weights per InfrastructureTarget used by FindAttackTarget to choose a category before
    /// choosing a structure within it.
    /// </summary>
    [SerializeField]
    [EnumIndexed(typeof(InfrastructureTarget))]
    private float[] _talibanInfrastructureTargetProbabilities;

    /// <summary>
    /// Percent chance per turn end of one IED roll; with a scenario modifier of -15 the sum -5
    /// clamps to 0, and SpawnMines then skips the roll entirely.
    /// </summary>
    [SerializeField]
    [Clamp(0, 100)]
    private int _iedChance = 10;
    /// <summary>
    /// Percent chance per turn end of one extra booby trap at a random village, on top of the
    /// per-village threshold placement.
    /// </summary>
    [SerializeField]
    [Clamp(0, 100)]
    private int _boobyChance = 10;

    [Header("Prefabs")]
    [SerializeField]
    private Unit _militiaInfantryPrefab;
    [SerializeField]
    private Unit _talibanInfantryPrefab;
    [SerializeField]
    private Unit _talibanVehiclePrefab;
    /// <summary>
    /// Indexed by MineType: SpawnMine looks a prefab up by the cast type, and OnTurnEnd rolls once
    /// for each entry.
    /// </summary>
    [SerializeField]
    [EnumIndexed(typeof(MineType))]
    private Mine[] _minePrefabs;

    /// <summary>
    /// Filled in Awake; indexed by the int value of the mission enum and called by
    /// TryLaunchMission.
    /// </summary>
    private missionDelegate[] _militiaMissions;
    private missionDelegate[] _talibanMissions;
    /// <summary>
    /// Starts at 0, so the first turn end never counts as a drop.
    /// </summary>
    private int _lastHeartsAndMindsScore;
    /// <summary>
    /// Incremented on each turn end where average hearts and minds fell, reset on any turn where it
    /// did not. AIRoutine launches the assault only when it equals exactly 3, so a count that
    /// passes 3 while Taliban spawning is off does not trigger it.
    /// </summary>
    private int _consecutiveDecreasingHeartsTurns;
    /// <summary>
    /// Extra roll attempts earned through IncrementSpawnCount; cleared at the end of every spawn
    /// phase, even when that army's spawning is disabled.
    /// </summary>
    private int _additionalTalibanSpawns;
    /// <summary>
    /// Launches that skip the chance roll; cleared only when the spawn phase actually runs, so they
    /// carry over while spawning is disabled.
    /// </summary>
    private int _guaranteedTalibanSpawns;
    private int _additionalMilitiaSpawns;
    private int _guaranteedMilitiaSpawns;

    /// <summary>
    /// Missions queued by QueueMission or AssignMission; each spawn phase launches and then clears
    /// them before any random rolls.
    /// </summary>
    private List<TalibanMission> _talibanMissionQueue = new List<TalibanMission>();

    private List<MilitiaMission> _militiaMissionQueue = new List<MilitiaMission>();

    public int ModifiedMilitiaSpawnProbability => Scenario.Instance.MilitiaSpawnProbabilityModifier;
    /// <summary>
    /// Scenario modifier plus base is floored at 0 before the opium bonus is added: modifier -3 and
    /// base 2 give max(-1, 0) = 0, plus 1 additional spawn = 1 attempt.
    /// </summary>
    public int ModifiedMilitiaSpawnAttempts => Mathf.Max(Scenario.Instance.MilitiaSpawnAttemptsModifier + _militiaSpawnAttempts, 0) + _additionalMilitiaSpawns;
    /// <summary>
    /// Unlike the militia property, this one includes the base field, and the Taliban formula uses
    /// only this sum.
    /// </summary>
    public int ModifiedTalibanSpawnProbability => Scenario.Instance.TalibanSpawnProbabilityModifier + _talibanSpawnProbability;
    public int ModifiedTalibanSpawnAttempts => Mathf.Max(Scenario.Instance.TalibanSpawnAttemptsModifier + _talibanSpawnAttempts, 0) + _additionalTalibanSpawns;
    public int ModifiedTalibanCaveThreshold => Mathf.Clamp(Scenario.Instance.TalibanCaveThresholdModifier + _talibanCaveThreshold, 0, 100);
    public int ModifiedTalibanAssaultUnitCount => Mathf.Max(Scenario.Instance.TalibanAssaultUnitCountModifier + _talibanAssaultUnitCount, 0);

    public int ModifiedIEDChance => Mathf.Clamp(Scenario.Instance.IEDChanceModifier + _iedChance, 0, 100);
    /// <summary>
    /// Converts the clamped percent to a 0..1 chance, e.g. 25 becomes 0.25.
    /// </summary>
    public float NormalizedIEDChance => ModifiedIEDChance / 100f;
    public int ModifiedBoobyChance => Mathf.Clamp(Scenario.Instance.BoobyTrapChanceModifier + _boobyChance, 0, 100);
    public float NormalizedBoobyTrapChance => ModifiedBoobyChance / 100f;

    /// <summary>
    /// True only when a PlayerManager exists and its enemy player is this class; check it before
    /// using Instance.
    /// </summary>
    public static bool HasInstance => SingletonBehaviour<PlayerManager>.HasInstance && SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer is A11EnemyPlayer;

    /// <summary>
    /// Yields null through the as-cast when the enemy player is a different EnemyPlayer type.
    /// </summary>
    public static A11EnemyPlayer Instance => SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer as A11EnemyPlayer;

    /// <summary>
    /// Builds both delegate tables sized to their enum counts. Each mission type's value indexes
    /// its launcher, bound to the single-argument overloads that find their own target cell.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _militiaMissions = new missionDelegate[EnumUtils.GetCount<MilitiaMissionType>()];
        _militiaMissions[(int)MilitiaMissionType.Intimidation] = LaunchMilitiaIntimidationMission;
        _militiaMissions[(int)MilitiaMissionType.Opium] = LaunchMilitiaOpiumMission;
        _militiaMissions[(int)MilitiaMissionType.IED] = LaunchMilitiaIEDMission;

        _talibanMissions = new missionDelegate[EnumUtils.GetCount<TalibanMissionType>()];
        _talibanMissions[(int)TalibanMissionType.Ambush] = SendTalibanInfantryToAmbush;
        _talibanMissions[(int)TalibanMissionType.VehicleAttack] = SendTalibanInfantryToAttackVehicle;
        _talibanMissions[(int)TalibanMissionType.InfrastructureAttack] = SendTalibanInfantryToAttackInfrastructure;

        _additionalMilitiaSpawns = 0;
        _additionalTalibanSpawns = 0;
    }

    /// <summary>
    /// The turn does not end here; AIRoutine runs as a coroutine across frames and calls EndTurn
    /// when it finishes.
    /// </summary>
    protected override void OnTurnStart()
    {
        base.OnTurnStart();
        StartCoroutine(AIRoutine());
    }

    /// <summary>
    /// Rolls each mine prefab, then updates the losing streak by comparing the current average
    /// hearts and minds with the previous turn's. An equal score counts as no drop and resets the
    /// streak.
    /// </summary>
    protected override void OnTurnEnd()
    {
        base.OnTurnEnd();
        for (int i = 0; i < _minePrefabs.Length; i++)
        {
            SpawnMines(_minePrefabs[i]);
        }
        if (SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AverageHeartsAndMinds < _lastHeartsAndMindsScore)
        {
            _consecutiveDecreasingHeartsTurns++;
        }
        else
        {
            _consecutiveDecreasingHeartsTurns = 0;
        }
        _lastHeartsAndMindsScore = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AverageHeartsAndMinds;
    }

    /// <summary>
    /// Existing units act first, so newly spawned units do not get a second move. Militia and then
    /// Taliban phases follow, each waiting on the AI of every unit it spawns. With enemy missions
    /// disabled in debug options, only the continue pass runs before EndTurn.
    /// </summary>
    protected IEnumerator AIRoutine()
    {
        yield return ContinueMissions();
        if (!DebugOptions.DisableEnemyMissions)
        {
            yield return StartCoroutine(StartSpawnMilitiaMissions());
            yield return StartCoroutine(StartSpawnTalibanMissions());
            // A run of exactly three drops triggers the assault; the count is reset first so the
            // next assault needs three new drops.
            if (Scenario.Instance.EnableTalibanSpawn && _consecutiveDecreasingHeartsTurns == 3)
            {
                _consecutiveDecreasingHeartsTurns = 0;
                LaunchTalibanVehicleAssault();
                // A second continue pass runs after the assault units are created.
                yield return ContinueMissions();
            }
        }
        EndTurn();
    }

    /// <summary>
    /// Public wrapper so other code can start the militia phase and yield on the returned
    /// Coroutine.
    /// </summary>
    public Coroutine SpawnMilitiaMissions()
    {
        return StartCoroutine(StartSpawnMilitiaMissions());
    }


    /// <summary>
    /// Without a PlayerManager or human player it assumes 50. Example: base 10, modifier 0, average
    /// 70, weight 1 gives clamp(70 - 10) = 60, then 100 - 60 = 40, then Lerp(10, 40, 1) = 40, which
    /// returns 0.4. Weight 0 returns the base, 0.1. The spawn phase below uses its own inline
    /// formula instead.
    /// </summary>
    private float GetMilitiaProbability()
    {
        int avgHM = 50;
        if (SingletonBehaviour<PlayerManager>.HasInstance && SingletonBehaviour<PlayerManager>.Instance.HumanPlayer != null)
        {
            avgHM = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AverageHeartsAndMinds;
        }
        return Mathf.Clamp01(Mathf.Lerp(_militiaSpawnProbability, 100 - (Mathf.Clamp(avgHM - (ModifiedMilitiaSpawnProbability + _militiaSpawnProbability), 0, 100)), _militiaHMWeight) / 100f);
    }

    /// <summary>
    /// Queued missions resolve their stored coordinate to a cell only now. A null unit in the entry
    /// makes the launcher spawn one near that cell. The created mission is not waited on, and one
    /// frame passes between entries.
    /// </summary>
    private IEnumerator StartSpawnMilitiaMissions()
    {
        if (Scenario.Instance.EnableMilitiaSpawn)
        {
            Unit spawnedUnit = null;
            UnitMission mission;
            foreach (var m in _militiaMissionQueue)
            {
                spawnedUnit = m.unit;
                switch (m.missionType)
                {
                    case MilitiaMissionType.IED:
                        mission = LaunchMilitiaIEDMission(ref spawnedUnit, CellManager.Instance.GetCellAtPosition(m.coordinate));
                        break;
                    case MilitiaMissionType.Intimidation:
                        mission = LaunchMilitiaIntimidationMission(ref spawnedUnit, CellManager.Instance.GetCellAtPosition(m.coordinate));
                        break;
                    case MilitiaMissionType.Opium:
                        mission = LaunchMilitiaOpiumMission(ref spawnedUnit, CellManager.Instance.GetCellAtPosition(m.coordinate));
                        break;
                }
                yield return null;
            }
            // Cleared after the loop, whether or not each queued launch succeeded.
            _militiaMissionQueue.Clear();
            // Example: average 60, modifier 0, weight 1, base 10 gives (60 - 0) * 1 - 10 = 50 and
            // 1 - 0.5 = 0.5. An average of 5 gives a negative term, so the value exceeds 1 and
            // clamps to 1.
            float probabilityOfNewMilitiaMission = Mathf.Clamp01(1 - (((SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AverageHeartsAndMinds) - ModifiedMilitiaSpawnProbability) * _militiaHMWeight - _militiaSpawnProbability) / 100f);
            // The chance check runs first and short-circuits, so a mission type is chosen only
            // after a successful roll. Resetting spawnedUnit makes each attempt spawn a fresh
            // unit.
            for (int i = 0; i < ModifiedMilitiaSpawnAttempts; i++)
            {
                spawnedUnit = null;
                if (RandomUtils.Chance(probabilityOfNewMilitiaMission) && TryLaunchMission(RandomUtils.ChooseEnumValue<MilitiaMissionType>(_militiaMissionProbabilities), out mission, ref spawnedUnit))
                {
                    History.Instance.LogMilitiaMission();
                    // Waits two frames, then until the new unit's AI has taken its turn, before
                    // the next attempt.
                    yield return null;
                    yield return null;
                    yield return mission.Unit.AI.Continue();
                }
            }
            // Guaranteed launches skip the roll but can still fail when no target or spawn cell is
            // found; the counter is cleared either way.
            for (int i = 0; i < _guaranteedMilitiaSpawns; i++)
            {
                spawnedUnit = null;
                if (TryLaunchMission(RandomUtils.ChooseEnumValue<MilitiaMissionType>(_militiaMissionProbabilities), out mission, ref spawnedUnit))
                {
                    History.Instance.LogMilitiaMission();
                    yield return null;
                    yield return null;
                    yield return mission.Unit.AI.Continue();
                }
            }
            _guaranteedMilitiaSpawns = 0;
        }
        _additionalMilitiaSpawns = 0;
    }

    public Coroutine SpawnTalibanMissions()
    {
        return StartCoroutine(StartSpawnTalibanMissions());
    }

    /// <summary>
    /// Same structure as the militia phase, except no History entry is logged.
    /// </summary>
    private IEnumerator StartSpawnTalibanMissions()
    {
        if (Scenario.Instance.EnableTalibanSpawn)
        {
            Unit spawnedUnit = null;
            UnitMission mission;
            foreach (var m in _talibanMissionQueue)
            {
                spawnedUnit = m.unit;
                // Only Ambush and InfrastructureAttack entries are launched; queued entries of any
                // other type do nothing and are dropped by the Clear below. An infrastructure
                // entry passes the cell itself as the attack target.
                switch (m.missionType)
                {
                    case TalibanMissionType.Ambush:
                        mission = SendTalibanInfantryToAmbush(ref spawnedUnit, CellManager.Instance.GetCellAtPosition(m.coordinate));
                        break;
                    case TalibanMissionType.InfrastructureAttack:
                        mission = SendTalibanInfantryToAttackTarget(ref spawnedUnit, CellManager.Instance.GetCellAtPosition(m.coordinate));
                        break;
                }
                yield return null;
            }
            _talibanMissionQueue.Clear();
            if (Scenario.Instance.EnableTalibanSpawn)
            {
                // Example: average 60 with scenario modifier 0 and base 10 gives 1 - 50/100 = 0.5.
                // An average of 40 gives 0.7, and any average at or below the modified probability
                // gives 1.
                float probabilityOfNewTalibanMission = Mathf.Clamp01(1 - (float)(SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AverageHeartsAndMinds - ModifiedTalibanSpawnProbability) / 100f);
                for (int i = 0; i < ModifiedTalibanSpawnAttempts; i++)
                {
                    spawnedUnit = null;
                    if (RandomUtils.Chance(probabilityOfNewTalibanMission) && TryLaunchMission(RandomUtils.ChooseEnumValue<TalibanMissionType>(_talibanMissionProbabilities), out mission, ref spawnedUnit))
                    {
                        yield return null;
                        yield return null;
                        yield return mission.Unit.AI.Continue();
                    }
                }
                for (int i = 0; i < _guaranteedTalibanSpawns; i++)
                {
                    spawnedUnit = null;
                    if (TryLaunchMission(RandomUtils.ChooseEnumValue<TalibanMissionType>(_talibanMissionProbabilities), out mission, ref spawnedUnit))
                    {
                        yield return null;
                        yield return null;
                        yield return mission.Unit.AI.Continue();
                    }
                }
                _guaranteedTalibanSpawns = 0;
            }
        }
        _additionalTalibanSpawns = 0;
    }

    private Coroutine ContinueMissions()
    {
        return StartCoroutine(DoContinueMissions());
    }

    /// <summary>
    /// Iterates over a copy of the available units, so changes to _availableUnits during the yields
    /// cannot disturb the loop. Liveness is checked when each unit is reached, so a unit killed
    /// earlier in the pass is skipped.
    /// </summary>
    private IEnumerator DoContinueMissions()
    {
        var availableUnits = new List<Unit>(_availableUnits);
        for (int i = 0; i < availableUnits.Count; i++)
        {
            if (availableUnits[i].IsAlive)
            {
                yield return availableUnits[i].AI.Continue();
            }
        }
    }

    /// <summary>
    /// Calls the launcher for the type, which may spawn a unit and write it back through unit.
    /// Returns true only when a mission object came back.
    /// </summary>
    public bool TryLaunchMission(TalibanMissionType missionType, out UnitMission mission, ref Unit unit)
    {
        mission = _talibanMissions[(int)missionType](ref unit);
        if (mission != null)
        {
            if (DebugOptions.LogEnemyMissions)
            {
                mission.LogMission();
            }
            return true;
        }
        return false;
    }

    public bool TryLaunchMission(MilitiaMissionType missionType, out UnitMission mission, ref Unit unit)
    {
        mission = _militiaMissions[(int)missionType](ref unit);
        if (mission != null)
        {
            if (DebugOptions.LogEnemyMissions)
            {
                Debug.Log("Launching Militia Mission: " + missionType);
                mission.LogMission();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the number of mines actually placed, at most count. Candidate cells are shuffled and
    /// tried front to back. Each tried cell is removed whether or not placement succeeded. With
    /// mine spawning disabled or no candidates, it returns 0.
    /// </summary>
    public int SpawnMines(TargetLocation targetLocation, int maxDistance, MineType mineType, int count)
    {
        if (!Scenario.Instance.EnableMineSpawn)
        {
            return 0;
        }
        var targets = new List<Cell>();
        int result = 0;
        if (GetMineTarget(targetLocation, maxDistance, targets))
        {
            CollectionExtensions.Shuffle(targets);
            while (targets.Count > 0 && result < count)
            {
                if (SpawnMine(targets[0], mineType))
                {
                    result++;
                }
                targets.RemoveAt(0);
            }
        }
        return result;
    }

    /// <summary>
    /// The prefab's own CanPlaceMineOnCell decides placement. The instance is renamed to the
    /// prefab's name so it lacks Unity's "(Clone)" suffix.
    /// </summary>
    private bool SpawnMine(Cell targetCell, MineType mineType)
    {
        if (!Scenario.Instance.EnableMineSpawn)
        {
            return false;
        }
        var minePrefab = _minePrefabs[(int)mineType];
        if (minePrefab.CanPlaceMineOnCell(targetCell))
        {
            var mine = Instantiate(minePrefab, targetCell.Position, Quaternion.identity);
            mine.name = minePrefab.name;
            return true;
        }
        return false;
    }

    /// <summary>
    /// A successful chance roll places one booby trap at a random neutral village, or for other
    /// mine types one mine on Highway or Road cells. Booby traps also go through a second pass that
    /// runs regardless of the roll. In that pass, every village below the prefab's hearts-and-minds
    /// threshold gets a placement attempt.
    /// </summary>
    private void SpawnMines(Mine minePrefab)
    {
        if (!Scenario.Instance.EnableMineSpawn)
        {
            return;
        }
        var villages = PlayerManager.Instance.NeutralPlayer.GetStructureBehaviours<Village>();
        float probability = minePrefab.MineType == MineType.BoobyTrap ? NormalizedBoobyTrapChance : NormalizedIEDChance;

        if (probability > 0 && RandomUtils.Chance(probability))
        {
            if (minePrefab.MineType == MineType.BoobyTrap)
            {
                SpawnMineAtVillage(RandomUtils.Choose(villages), minePrefab);
            }
            else
            {
                SpawnMines(RandomUtils.ChooseSet(TargetLocation.Highway, TargetLocation.Road), 0, minePrefab.MineType, 1);
            }
        }
        if (minePrefab.MineType == MineType.BoobyTrap)
        {
            for (int i = 0; i < villages.Length; i++)
            {
                if (villages[i].HeartsAndMinds < minePrefab.HeartsAndMindsSpawnThreshold)
                {
                    SpawnMineAtVillage(villages[i], minePrefab);
                }
            }
        }
    }

    /// <summary>
    /// With MaxCountPerVillage above zero, it stops once that many mined cells lie within the spawn
    /// radius; zero or less means no cap. Example: cap 2 with 2 mines in radius places nothing.
    /// </summary>
    private void SpawnMineAtVillage(Village village, Mine minePrefab)
    {
        if (!Scenario.Instance.EnableMineSpawn)
        {
            return;
        }
        var cellsInRadius = new List<Cell>();
        CellManager.Instance.GetCellsInRadius(cellsInRadius, village.Structure.Cell, minePrefab.VillageSpawnRadius, false);
        if (minePrefab.MaxCountPerVillage > 0)
        {
            int count = 0;
            for (int i = 0; i < cellsInRadius.Count; i++)
            {
                if (cellsInRadius[i].HasMine)
                {
                    count++;
                }
            }
            if (count >= minePrefab.MaxCountPerVillage)
            {
                return;
            }
        }
        var neighbours = CellManager.Instance.GetNeighbours(village.Structure.Cell);
        neighbours.Shuffle();
        // On a coin toss, prefabs that favour roads try a random neighbour first. The first loop
        // takes any unmined road or highway neighbour, checking only HasMine and terrain. The
        // second takes any neighbour the prefab accepts. If both fail, it falls through to the
        // radius search.
        if (minePrefab.FavourSpawningOnNearbyRoads && RandomUtils.CoinToss())
        {
            for (int i = 0; i < neighbours.Length; i++)
            {
                if (!neighbours[i].HasMine)
                {
                    if (neighbours[i].TerrainType == TerrainType.Highway || neighbours[i].TerrainType == TerrainType.Road)
                    {
                        Instantiate(minePrefab, neighbours[i].Position, Quaternion.identity);
                        return;
                    }
                }
            }
            for (int i = 0; i < neighbours.Length; i++)
            {
                if (minePrefab.CanPlaceMineOnCell(neighbours[i]))
                {
                    Instantiate(minePrefab, neighbours[i].Position, Quaternion.identity);
                    return;
                }
            }
        }
        // Last resort: the first placeable cell in a shuffled radius list; if none is placeable,
        // nothing is spawned.
        cellsInRadius.Shuffle();
        for (int i = 0; i < cellsInRadius.Count; i++)
        {
            if (minePrefab.CanPlaceMineOnCell(cellsInRadius[i]))
            {
                Instantiate(minePrefab, cellsInRadius[i].Position, Quaternion.identity);
                return;
            }
        }
    }

    /// <summary>
    /// Highway and Road candidates exclude cells near villages, as returned by
    /// GetCellsNearVillagesMax for 2. Village candidates have no such exclusion. All targets drop
    /// cells that already hold a mine or are detected by Headquarters, and the result reports
    /// whether any remain.
    /// </summary>
    private bool GetMineTarget(TargetLocation targetType, int maxDistance, List<Cell> targets)
    {
        targets.Clear();
        List<Cell> exclusion = new List<Cell>();
        switch (targetType)
        {
            case TargetLocation.Highway:
                CellManager.Instance.GetCellsNearRoadsMax(targets, maxDistance, true);
                CellManager.Instance.GetCellsNearVillagesMax(exclusion, 2);
                break;
            case TargetLocation.Road:
                CellManager.Instance.GetCellsNearRoadsMax(targets, maxDistance, false);
                CellManager.Instance.GetCellsNearVillagesMax(exclusion, 2);
                break;
            case TargetLocation.Village:
                CellManager.Instance.GetCellsNearVillagesMax(targets, maxDistance);
                break;
        }

        targets.RemoveAll(t => exclusion.Contains(t) || t.HasMine || t.IsDetectedBy<Headquarters>());
        return targets.Count > 0;
    }

    /// <summary>
    /// Uses the non-Max neighbourhood queries for its distance. Village targets instead exclude the
    /// cells GetCellsNearRoads gives for distance 2. Unlike mine targets, cells holding mines are
    /// not removed.
    /// </summary>
    private bool GetAmbushTarget(TargetLocation targetType, int atDistance, List<Cell> targets)
    {
        targets.Clear();
        List<Cell> exclusion = new List<Cell>();
        switch (targetType)
        {
            case TargetLocation.Highway:
                CellManager.Instance.GetCellsNearRoads(targets, atDistance, true);
                CellManager.Instance.GetCellsNearVillagesMax(exclusion, 2);
                break;
            case TargetLocation.Road:
                CellManager.Instance.GetCellsNearRoads(targets, atDistance, false);
                CellManager.Instance.GetCellsNearVillagesMax(exclusion, 2);
                break;
            case TargetLocation.Village:
                CellManager.Instance.GetCellsNearVillages(targets, atDistance);
                CellManager.Instance.GetCellsNearRoads(exclusion, 2);
                break;
        }

        targets.RemoveAll(t => exclusion.Contains(t) || t.IsDetectedBy<Headquarters>());
        return targets.Count > 0;
    }

    /// <summary>
    /// Collects a candidate list for each TargetLocation with positive weight. Each list is copied
    /// because the targets buffer is cleared by the next query. It then picks one location by
    /// weight and returns null when no location had any cell.
    /// </summary>
    private Cell FindAmbushTarget(Unit unitPrefab, int atDistance, bool allowRoads, float[] targetProbabilities)
    {

        var targets = new List<Cell>();
        var possibleTargetLocations = new List<List<Cell>>();
        var probabilities = new List<float>();
        foreach (TargetLocation targetLocation in Enum.GetValues(typeof(TargetLocation)))
        {
            if (targetProbabilities[(int)targetLocation] > 0 && GetAmbushTarget(targetLocation, atDistance, targets))
            {
                probabilities.Add(targetProbabilities[(int)targetLocation]);
                possibleTargetLocations.Add(new List<Cell>(targets));
            }
        }
        if (possibleTargetLocations.Count == 0)
        {
            return null;
        }

        // Draws the shared buffer, which at this point holds the cells from the last location
        // queried.
        targets.ForEach(t => Debug.DrawRay(t.Position, Vector3.up * 50, Color.red, 10));

        int chosenIndex = RandomUtils.ChooseIndex(probabilities);
        targets = possibleTargetLocations[chosenIndex];
        targets.Shuffle();

        Cell targetCell = null;

        var moveAction = unitPrefab.GetComponent<MoveAction>();
        // Tries random cells from the chosen list, removing each rejected one, until one passes or
        // the list empties. A cell passes if it is traversable and free of units of the prefab's
        // occupancy. It also needs either no structure, or a Road structure when allowRoads is
        // set.
        while (targetCell == null)
        {
            var choice = RandomUtils.Choose(targets);
            if (moveAction.CanTraverseTerrain(choice.TerrainType) && (!choice.HasStructure || choice.Structure.HasComponent<Road>() && allowRoads) && !choice.HasUnit(unitPrefab.CurrentOccupancyType))
            {
                targetCell = choice;
            }
            else
            {
                targets.Remove(choice);
                if (targets.Count == 0)
                {
                    return null;
                }
            }
        }
        return targetCell;
    }

    /// <summary>
    /// Stores no unit, so the next Taliban phase spawns one near the coordinate.
    /// </summary>
    public void QueueMission(TalibanMissionType missionType, HexCoordinate coordinate)
    {
        _talibanMissionQueue.Add(new TalibanMission(missionType, coordinate));
    }

    public void QueueMission(MilitiaMissionType missionType, HexCoordinate coordinate)
    {
        _militiaMissionQueue.Add(new MilitiaMission(missionType, coordinate));
    }

    /// <summary>
    /// Picks a random mission for an existing unit by army; units of other armies get false. The
    /// unit is passed by ref to the parameter, so the caller's variable is left unchanged. Because
    /// it is non-null, launchers use it instead of spawning.
    /// </summary>
    public bool AssignMission(Unit unit)
    {
        return AssignMission(unit, out _);
    }

    public bool AssignMission(Unit unit, out UnitMission mission)
    {
        mission = null;
        if (unit.Army == ArmyType.Militia)
        {
            return TryLaunchMission(RandomUtils.ChooseEnumValue<MilitiaMissionType>(_militiaMissionProbabilities), out mission, ref unit);
        }
        else if (unit.Army == ArmyType.Taliban)
        {
            return TryLaunchMission(RandomUtils.ChooseEnumValue<TalibanMissionType>(_talibanMissionProbabilities), out mission, ref unit);
        }
        return false;
    }

    /// <summary>
    /// Queues the given unit to be sent on this mission during the next Taliban phase.
    /// </summary>
    public void AssignMission(Unit unit, TalibanMissionType missionType, HexCoordinate coordinate)
    {
        _talibanMissionQueue.Add(new TalibanMission(unit, missionType, coordinate));
    }

    public void AssignMission(Unit unit, MilitiaMissionType missionType, HexCoordinate coordinate)
    {
        _militiaMissionQueue.Add(new MilitiaMission(unit, missionType, coordinate));
    }

    /// <summary>
    /// Builds one non-empty structure list per positively weighted category. Waterworks are neutral
    /// and exclude broken ones. FOBs are the human player's FOBs and extensions. Bridges can belong
    /// to the human or neutral player. A category is chosen by weight, then a random structure in
    /// it, and null is returned when nothing qualifies.
    /// </summary>
    public ITargetable FindAttackTarget(Cell nearestToCell, float[] infrastructureWeights)
    {
        var probabilities = new List<float>();
        var possibleTargetStructures = new List<List<StructureBehaviour>>();
        var targetList = new List<StructureBehaviour>();
        foreach (InfrastructureTarget targetType in Enum.GetValues(typeof(InfrastructureTarget)))
        {
            targetList.Clear();
            if (infrastructureWeights[(int)targetType] > 0)
            {
                if (targetType == InfrastructureTarget.Waterworks)
                {
                    targetList.AddRange(SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.GetStructureBehaviours<Waterworks>());
                    targetList.RemoveAll(t => t is Waterworks && (t as Waterworks).IsBroken);
                }
                else if (targetType == InfrastructureTarget.ForwardOperatingBase)
                {
                    targetList.AddRange(SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetStructureBehaviours<FOBExtension>());
                    targetList.AddRange(SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetStructureBehaviours<ForwardOperatingBase>());
                }
                else if (targetType == InfrastructureTarget.Bridge)
                {
                    targetList.AddRange(SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetStructureBehaviours<Bridge>());
                    targetList.AddRange(SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.GetStructureBehaviours<Bridge>());
                }
                if (targetList.Count > 0)
                {
                    probabilities.Add(infrastructureWeights[(int)targetType]);
                    possibleTargetStructures.Add(new List<StructureBehaviour>(targetList));
                }
            }
        }
        if (probabilities.Count > 0)
        {
            int index = RandomUtils.ChooseIndex(probabilities);
            if (index >= 0)
            {
                targetList = possibleTargetStructures[index];
                return RandomUtils.Choose(targetList).Structure;
            }
        }
        return null;
    }

    /// <summary>
    /// First finds the free cave nearest the target; ties are settled by coin toss. Taliban units
    /// consider only Taliban caves. Taliban infantry then compete east-edge cells against that best
    /// distance, so an edge cell wins only when it is at least as close. Taliban vehicles ignore
    /// the cave result and use a random eligible map cell.
    /// </summary>
    private Unit SpawnUnit(Unit unitPrefab, HexCoordinate targetCoordinate, bool taliban)
    {
        bool isVehicleSpawn = unitPrefab.UnitCategory == UnitCategory.Vehicle;
        var caves = this.GetStructureBehaviours<Cave>();
        Cell targetCell = null;
        int distanceToTarget = int.MaxValue;
        for (int i = 0; i < caves.Length; i++)
        {
            if (CheckCellFree(caves[i].Structure.Cell, unitPrefab))
            {
                if (!taliban || caves[i].IsTalibanCave)
                {
                    int distance = caves[i].Structure.Cell.Coordinate.DistanceTo(targetCoordinate);
                    if (distance < distanceToTarget || (distance == distanceToTarget && RandomUtils.CoinToss()))
                    {
                        distanceToTarget = distance;
                        targetCell = caves[i].Structure.Cell;
                    }
                }
            }
        }

        if(taliban)
        {
            if (isVehicleSpawn)
            {
                float thresholdX = Scenario.Instance.GridWidth * 12.990379f * 0.16f;
                var cells = new List<Cell>(CellManager.Instance.AllCells);
                var move = unitPrefab.GetComponent<MoveAction>();
                // Keeps cells at or right of thresholdX that are unrevealed, not mountains, and
                // free of ground units. They must also be traversable and carry no structure other
                // than a road.
                cells.RemoveAll(c => c.Position.x < thresholdX || c.TerrainType == TerrainType.Mountains || c.IsRevealed || (c.HasStructure && c.Structure.StructureType != StructureType.Road) || c.GetUnit(OccupancyType.Ground) || !move.CanTraverseTerrain(c.TerrainType));
                if (cells.Count == 0)
                    return null;
                cells.ForEach(c => Debug.DrawRay(c.Position, Vector3.up * 10, Color.green, 10, false));
                targetCell = RandomUtils.Choose(cells);
            }
            else
            {
                var ec = CellManager.Instance.GetEdgeCells(Cardinal4.East);
                for (int i = 0; i < ec.Count; i++)
                {
                    if (!CheckCellFree(ec[i], unitPrefab))
                        continue;

                    int distance = ec[i].Coordinate.DistanceTo(targetCoordinate);
                    if (distance < distanceToTarget || (distance == distanceToTarget && RandomUtils.CoinToss()))
                    {
                        distanceToTarget = distance;
                        targetCell = ec[i];
                    }
                }
            }
        }
        if (targetCell != null)
        {
            return Instantiate(unitPrefab, targetCell.Position, Quaternion.identity);
        }
        return null;
    }

    /// <summary>
    /// Militia IED targets allow cells with road structures, unlike Taliban ambushes.
    /// </summary>
    private UnitMission LaunchMilitiaIEDMission(ref Unit unit)
    {
        var targetCell = FindAmbushTarget(_militiaInfantryPrefab, _maxIEDDistance, true, _militiaIEDTargetProbabilities);
        if (targetCell != null)
        {
            if (unit == null)
            {
                unit = SpawnUnit(_militiaInfantryPrefab, targetCell.Coordinate, false);
            }
            if (unit != null)
            {
                return new MilitiaIEDMission(unit, targetCell);
            }
        }
        Debug.Log("Null IED Mission");
        return null;
    }

    /// <summary>
    /// Used for queued entries: the cell is supplied, so no target search runs.
    /// </summary>
    private UnitMission LaunchMilitiaIEDMission(ref Unit unit, Cell targetCell)
    {
        if (targetCell != null)
        {
            if (unit == null)
            {
                unit = SpawnUnit(_militiaInfantryPrefab, targetCell.Coordinate, false);
            }
            if (unit != null)
            {
                return new MilitiaIEDMission(unit, targetCell);
            }
        }
        Debug.Log("Null IED Mission");
        return null;
    }

    /// <summary>
    /// Picks random mountain-base cells without structures, removing rejected ones. Returns null
    /// before spawning if none qualify.
    /// </summary>
    private UnitMission LaunchMilitiaOpiumMission(ref Unit unit)
    {
        var cells = new List<Cell>(CellManager.Instance.MountainBaseCells);
        Cell targetCell = null;
        while (targetCell == null)
        {
            var choice = RandomUtils.Choose(cells);
            if (!choice.HasStructure && choice.IsMountainBase)
            {
                targetCell = choice;
            }
            else
            {
                cells.Remove(choice);
                if (cells.Count == 0)
                {
                    return null;
                }
            }
        }
        if (unit == null)
        {
            unit = SpawnUnit(_militiaInfantryPrefab, targetCell.Coordinate, false);
        }
        if (unit != null)
        {
            return new MilitiaOpiumMission(unit, targetCell);
        }

        Debug.Log("Null Opium Mission");
        return null;
    }

    private UnitMission LaunchMilitiaOpiumMission(ref Unit unit, Cell targetCell)
    {
        if (targetCell != null)
        {
            if (unit == null)
            {
                unit = SpawnUnit(_militiaInfantryPrefab, targetCell.Coordinate, false);
            }
            if (unit != null)
            {
                return new MilitiaOpiumMission(unit, targetCell);
            }
        }
        Debug.Log("Null Opium Mission");
        return null;
    }

    /// <summary>
    /// Targets a random neutral village and, unlike the other militia launchers, sets the mission
    /// as the unit AI's primary mission.
    /// </summary>
    private UnitMission LaunchMilitiaIntimidationMission(ref Unit unit)
    {
        var targetVillage = RandomUtils.Choose(SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.GetStructureBehaviours<Village>());
        if (unit == null)
        {
            unit = SpawnUnit(_militiaInfantryPrefab, targetVillage.Structure.Cell.Coordinate, false);
        }
        if (unit != null)
        {
            var mission = new MilitiaIntimidationMission(unit, targetVillage);
            (unit.AI as EnemyUnitAI).SetPrimaryMission(mission);
            return mission;
        }

        Debug.Log("Null Intimidation Mission");
        return null;
    }

    /// <summary>
    /// The cell must hold a Village structure; otherwise it returns null before any unit is
    /// spawned.
    /// </summary>
    private UnitMission LaunchMilitiaIntimidationMission(ref Unit unit, Cell targetCell)
    {
        if (!targetCell.HasStructure || !targetCell.Structure.TryGetComponent(out Village targetVillage))
        {
            return null;
        }

        if (unit == null)
        {
            unit = SpawnUnit(_militiaInfantryPrefab, targetVillage.Structure.Cell.Coordinate, false);
        }
        if (unit != null)
        {
            var mission = new MilitiaIntimidationMission(unit, targetVillage);
            (unit.AI as EnemyUnitAI).SetPrimaryMission(mission);
            return mission;
        }

        Debug.Log("Null Intimidation Mission");
        return null;
    }

    public UnitMission SendTalibanInfantryToAmbush(ref Unit unit)
    {
        var targetCell = FindAmbushTarget(_talibanInfantryPrefab, _maxAmbushDistance, false, _talibanAmbushTargetProbabilities);
        return SendTalibanInfantryToAmbush(ref unit, targetCell);
    }

    /// <summary>
    /// A null target cell returns null without spawning, so a failed search never creates an idle
    /// unit.
    /// </summary>
    public UnitMission SendTalibanInfantryToAmbush(ref Unit unit, Cell targetCell)
    {
        if (targetCell != null)
        {
            if (unit == null)
            {
                unit = SpawnUnit(_talibanInfantryPrefab, targetCell.Coordinate, true);
            }
            if (unit != null)
            {
                return new EnemyAmbushMission(unit, targetCell);
            }
        }

        Debug.Log("Null Ambush Mission");
        return null;
    }

    /// <summary>
    /// Not in the delegate table; only callers of this public method launch vehicle ambushes.
    /// </summary>
    public UnitMission SendTalibanVehicleToAmbush(ref Unit unit)
    {
        var targetCell = FindAmbushTarget(_talibanVehiclePrefab, _maxAmbushDistance, false, _talibanAmbushTargetProbabilities);
        return SendTalibanVehicleToAmbush(ref unit, targetCell);
    }

    public UnitMission SendTalibanVehicleToAmbush(ref Unit unit, Cell targetCell)
    {
        if (targetCell != null)
        {
            if (unit == null)
            {
                unit = SpawnUnit(_talibanVehiclePrefab, targetCell.Coordinate, true);
            }
            if (unit != null)
            {
                return new EnemyAmbushMission(unit, targetCell);
            }
        }

        Debug.Log("Null Ambush Mission");
        return null;
    }

    /// <summary>
    /// Targets a random broken-down human vehicle that is not stored. Among unrevealed cells
    /// returned for distance 20 around it, the free cell nearest the attacking unit is chosen.
    /// Strict comparison keeps the first cell found among equals.
    /// </summary>
    private UnitMission SendTalibanInfantryToAttackVehicle(ref Unit unit)
    {
        var humanUnits = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AllUnits;
        var vehicles = new List<Unit>();
        for (int i = 0; i < humanUnits.Count; i++)
        {
            if (!humanUnits[i].IsStored && humanUnits[i].UnitCategory == UnitCategory.Vehicle && humanUnits[i].HasHealth && humanUnits[i].Health.IsBrokenDown)
            {
                vehicles.Add(humanUnits[i]);
            }
        }
        if (vehicles.Count > 0)
        {
            var target = RandomUtils.Choose(vehicles);
            if (unit == null)
            {
                unit = SpawnUnit(_talibanInfantryPrefab, target.Cell.Coordinate, true);
            }
            if (unit == null)
            {
                return null;
            }
            var nearbyCells = new List<Cell>();
            CellManager.Instance.GetCellsAtDistance(nearbyCells, target.Cell, 20);
            nearbyCells.RemoveAll(c => c.IsRevealed);
            Cell targetCell = null;
            int bestDistance = int.MaxValue;
            for (int i = 0; i < nearbyCells.Count; i++)
            {
                int distance = nearbyCells[i].Coordinate.DistanceTo(unit.Cell.Coordinate);
                if (distance < bestDistance && CheckCellFree(nearbyCells[i], _talibanInfantryPrefab))
                {
                    targetCell = nearbyCells[i];
                    bestDistance = distance;
                }
            }
            if (unit != null && targetCell != null)
            {
                return new TalibanVehicleAttackMission(unit, targetCell, target);
            }
        }
        return null;
    }

    /// <summary>
    /// Always spawns a fresh unit for the given target; the created mission is not returned.
    /// </summary>
    public void SendTalibanInfantryToAttackVehicle(Unit targetUnit)
    {
        Unit spawnedUnit = null;
        SendTalibanInfantryToAttackVehicle(ref spawnedUnit, targetUnit);
    }

    /// <summary>
    /// Unlike the random variant, it picks a random free, unrevealed cell rather than the one
    /// nearest the unit.
    /// </summary>
    private UnitMission SendTalibanInfantryToAttackVehicle(ref Unit unit, Unit targetUnit)
    {
        var nearbyCells = new List<Cell>();
        CellManager.Instance.GetCellsAtDistance(nearbyCells, targetUnit.Cell, 20);
        nearbyCells.RemoveAll(c => c.IsRevealed || !CheckCellFree(c, _talibanInfantryPrefab));
        var targetCell = RandomUtils.Choose(nearbyCells);

        if (unit == null)
        {
            unit = SpawnUnit(_talibanInfantryPrefab, targetUnit.Cell.Coordinate, true);
        }

        if (unit != null && targetCell != null)
        {
            return new TalibanVehicleAttackMission(unit, targetCell, targetUnit);
        }
        return null;
    }

    /// <summary>
    /// A Bridge target gets an ambush from a random cell returned for distance 2, with no ground
    /// unit or structure. An IED placement on the bridge cell is then attempted. Other structures
    /// get a direct attack. Whenever no mission results, it falls back to a random ambush with the
    /// same unit reference.
    /// </summary>
    public UnitMission SendTalibanInfantryToAttackInfrastructure(ref Unit unit)
    {

        var targetStructure = FindAttackTarget(null, _talibanInfrastructureTargetProbabilities);
        if (targetStructure != null)
        {
            UnitMission mission = null;
            var targetObject = targetStructure as Structure;
            if (targetObject != null && targetObject.HasComponent<Bridge>())
            {
                var possibleTargets = new List<Cell>();
                CellManager.Instance.GetCellsAtDistance(possibleTargets, targetStructure.GetCell(), 2);
                possibleTargets.RemoveAll(c => c.HasUnit(OccupancyType.Ground) || c.HasStructure);
                possibleTargets.Shuffle();
                if (possibleTargets.Count > 0)
                {
                    mission = SendTalibanInfantryToAmbush(ref unit, possibleTargets[0]);
                }
                SpawnMine(targetStructure.GetCell(), MineType.IED);
            }
            else
            {
                mission = SendTalibanInfantryToAttackTarget(ref unit, targetStructure);
            }

            return mission == null ? SendTalibanInfantryToAmbush(ref unit) : mission;
        }
        else
        {
            return SendTalibanInfantryToAmbush(ref unit);
        }
    }

    /// <summary>
    /// Spawns infantry near the target's cell only when no unit was supplied.
    /// </summary>
    public UnitMission SendTalibanInfantryToAttackTarget(ref Unit unit, ITargetable target)
    {
        if (target != null)
        {
            if (unit == null)
            {
                unit = SpawnUnit(_talibanInfantryPrefab, target.GetCell().Coordinate, true);
            }
            if (unit != null)
            {
                return new EnemyDirectAttackMission(unit, target);
            }
        }

        Debug.Log("Tried sending Taliban infantry to attack null target");
        return null;
    }

    /// <summary>
    /// Spawns a new vehicle whatever unit was passed in, and overwrites the caller's reference with
    /// it.
    /// </summary>
    public UnitMission SendTalibanVehicleToAttackTarget(ref Unit unit, ITargetable target)
    {
        if (target != null)
        {
            unit = SpawnUnit(_talibanVehiclePrefab, target.GetCell().Coordinate, true);
            if (unit != null)
            {
                return new EnemyDirectAttackMission(unit, target);
            }
        }

        Debug.Log("Tried sending Taliban vehichle to attack null target");
        return null;
    }

    /// <summary>
    /// Cave cells count as free despite holding a structure. Any other structure blocks the cell,
    /// as do terrain the prefab cannot traverse and a unit of the same occupancy type.
    /// </summary>
    private bool CheckCellFree(Cell cell, Unit unitPrefab)
    {
        if (cell.HasStructure && !cell.Structure.HasComponent<Cave>())
        {
            return false;
        }
        var moveAction = unitPrefab.GetComponent<MoveAction>();
        return moveAction.CanTraverseTerrain(cell.TerrainType) && !cell.HasUnit(unitPrefab.CurrentOccupancyType);
    }

    /// <summary>
    /// Targets are cells near villages plus every human FOB cell, shuffled. Units cycle through
    /// them by modulo: 5 units over 3 targets use cells 0, 1, 2, 0, 1. At least one target must
    /// exist when count is positive. A unit on an FOB cell attacks it directly; others ambush their
    /// cell.
    /// </summary>
    [ContextMenu("Launch TAL Vehicle Assault")]
    private void LaunchTalibanVehicleAssault()
    {
        var nearbyCells = new List<Cell>();
        CellManager.Instance.GetCellsNearVillages(nearbyCells, 1);
        var targetableBases = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetStructureBehaviours<ForwardOperatingBase>();
        for (int i = 0; i < targetableBases.Length; i++)
        {
            nearbyCells.Add(targetableBases[i].Structure.Cell);
        }
        nearbyCells.Shuffle();
        var count = ModifiedTalibanAssaultUnitCount;
        for (int i = 0; i < count; i++)
        {
            var unitCell = nearbyCells[i % nearbyCells.Count];
            var unit = SpawnUnit(_talibanVehiclePrefab, unitCell.Coordinate, true);
            if (unit != null)
            {
                if (unitCell.HasStructure && unitCell.Structure.HasComponent<ForwardOperatingBase>())
                {
                    new EnemyDirectAttackMission(unit, unitCell.Structure);
                }
                else
                {
                    new EnemyAmbushMission(unit, unitCell);
                }
            }
        }

    }


    /// <summary>
    /// Adds one roll attempt to the next spawn phase of the matching army; other spawn types change
    /// nothing.
    /// </summary>
    public void IncrementSpawnCount(OpiumSpawnType spawnType)
    {
        switch (spawnType)
        {
            case OpiumSpawnType.Militia:
                _additionalMilitiaSpawns++;
                break;
            case OpiumSpawnType.Taliban:
                _additionalTalibanSpawns++;
                break;
        }
    }

    /// <summary>
    /// Adds one launch that skips the chance roll in the next phase where that army's spawning is
    /// enabled.
    /// </summary>
    public void IncrementGuaranteedSpawnCount(OpiumSpawnType spawnType)
    {
        switch (spawnType)
        {
            case OpiumSpawnType.Militia:
                _guaranteedMilitiaSpawns++;
                break;
            case OpiumSpawnType.Taliban:
                _guaranteedTalibanSpawns++;
                break;
        }
    }

    /// <summary>
    /// A null unit means the launcher spawns a new one when the queue is processed.
    /// </summary>
    private class QueuedMission<T>
    {
        public T missionType;
        public HexCoordinate coordinate;
        public Unit unit;
    }
    private class TalibanMission : QueuedMission<TalibanMissionType>
    {

        public TalibanMission(TalibanMissionType missionType, HexCoordinate coordinate)
        {
            this.missionType = missionType;
            this.coordinate = coordinate;
            this.unit = null;
        }

        public TalibanMission(Unit unit, TalibanMissionType missionType, HexCoordinate coordinate)
        {
            this.missionType = missionType;
            this.coordinate = coordinate;
            this.unit = unit;
        }

    }

    private class MilitiaMission : QueuedMission<MilitiaMissionType>
    {

        public MilitiaMission(MilitiaMissionType missionType, HexCoordinate coordinate)
        {
            this.missionType = missionType;
            this.coordinate = coordinate;
            this.unit = null;
        }
        public MilitiaMission(Unit unit, MilitiaMissionType missionType, HexCoordinate coordinate)
        {
            this.missionType = missionType;
            this.coordinate = coordinate;
            this.unit = unit;
        }
    }

    /// <summary>
    /// The ref parameter lets a launcher hand a newly spawned unit back to its caller.
    /// </summary>
    private delegate UnitMission missionDelegate(ref Unit unit);
}
