/*
 * Tracks which campaign, level or skirmish is selected, loads the shared base scene for it, and
 * signals game start and game over. StartLevel, StartSkirmish and ReloadScene set the current data
 * and call LoadScene. Its coroutine clears the started flag and shows the loading UI while the
 * scene loads, then calls TryStartGame. TryStartGame raises onGameStart only when the scene
 * exists, a BaseSceneManager instance is present and the application is not quitting. Turn
 * callbacks are forwarded to Scenario, and EvaluateScenarioStatus turns any non-pending result
 * into a game over that updates campaign progress and raises onGameOver.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// Hub for managing high level game states and progression
/// </summary>
public class GameManager : SingletonBehaviour<GameManager>, ITurnListener
{
    /// <summary>
    /// A concrete subclass is needed because Unity does not serialize a generic UnityEvent&lt;T&gt;
    /// directly. Listeners receive the final scenario outcome.
    /// </summary>
    public class GameOverEvent : UnityEvent<ScenarioStatus> { }

    [SerializeField] private SceneReference _baseScene;
    [SerializeField] private SceneReference _menuScene;

    [SerializeField] private LevelData _skirmishLevelData;
    /// <summary>
    /// Lets data saved under the name _loadingUi still load into this field.
    /// </summary>
    [FormerlySerializedAs("_loadingUi")]
    [SerializeField] private LoadingUi _loadingUiPrefab;

    /// <summary>
    /// Indexed by the ArmyType value cast to int, and GetFlagSprite reads it without a bounds
    /// check.
    /// </summary>
    [SerializeField, EnumIndexed(typeof(ArmyType))] Sprite[] _flagSprites;

    /// <summary>
    /// Entry 0 is the fallback campaign that Start and TryStartGame use when none is selected, so
    /// this list must not be empty.
    /// </summary>
    [SerializeField, EnumIndexed(typeof(Campaign))] private List<CampaignData> _campaigns;

    private CampaignData _currentCampaignData;
    private LevelData _currentLevelData;
    private SkirmishData _currentSkirmishData;
    private bool _hasGameBeenStarted;
    private bool _hasGameBeenQuit;
    private bool _gameOver;
    /// <summary>
    /// Starts true so TryStartGame can succeed before any LoadScene call. LoadSceneRoutine clears
    /// it for the length of a load.
    /// </summary>
    private bool _sceneExists = true;
    private LoadingUi _loadingUi;

    private KeywordRegistry _keywordRegistry = new KeywordRegistry();
		
    public UnityEvent onGameStart = new UnityEvent();
    public GameOverEvent onGameOver = new GameOverEvent();

    #region Properties

    public LevelData SkirmishLevelData { get { return _skirmishLevelData; } }
    public List<CampaignData> Campaigns { get { return _campaigns; } }
    public CampaignData CampaignData { get { return _currentCampaignData; } }
    public bool HasCampaignData { get { return _currentCampaignData != null; } }
    public LevelData LevelData { get { return _currentLevelData; } }
    public bool HasLevelData { get { return _currentLevelData != null; } }
    /// <summary>
    /// Reading this property creates random classic skirmish data when none is set. To test whether
    /// a skirmish is selected, use HasSkirmishData, which never creates data.
    /// </summary>
    public SkirmishData SkirmishData
    {
        get
        {
            if (_currentSkirmishData == null)
                GenerateRandomSkirmishData();
            return _currentSkirmishData;
        }
    }
    public bool HasSkirmishData { get { return _currentSkirmishData != null; } }
    public bool HasGameBeenStarted { get { return _hasGameBeenStarted; } }
    public bool HasGameBeenQuit { get { return _hasGameBeenQuit; } }
    public bool GameOver { get { return _gameOver; } }
    public bool SceneExists { get { return _sceneExists; } }

    public KeywordRegistry KeywordRegistry { get { return _keywordRegistry; } }
    public LoadingUi LoadingUi { get { return _loadingUi; } }
    public bool HasLoadingUi { get { return _loadingUi != null; } }

    #endregion

    #region Unity Events
    private void OnEnable()
    {
        GameSettings.onDifficultyChanged.AddListener(HandleDifficultyChanged);
    }

    private void OnDisable()
    {
        GameSettings.onDifficultyChanged.RemoveListener(HandleDifficultyChanged);
    }
    #endregion

    /// <summary>
    /// Invoked at the start of every turn.
    /// </summary>
    public void OnTurnStart()
    {
        Scenario.Instance.OnTurnStart();
    }

    /// <summary>
    /// Invoked at the end of every turn.
    /// </summary>
    public void OnTurnEnd()
    {
        Scenario.Instance.OnTurnEnd();
    }

    public void EvaluateScenarioStatus()
    {
        var scenarioStatus = Scenario.Instance.EvaluateScenarioStatus();
        if (scenarioStatus != ScenarioStatus.Pending)
        {
            OnGameOver(scenarioStatus);
        }
    }

    public void GenerateRandomSkirmishData()
    {
        _currentSkirmishData = new SkirmishData();
        _currentSkirmishData.ResetToClassic();
    }

    /// <summary>
    /// Same as GenerateRandomSkirmishData, except mapSeed is overwritten after ResetToClassic, so
    /// the given seed survives the reset.
    /// </summary>
    public void GenerateSeededSkirmishData(int missionSeed)
    {
        _currentSkirmishData = new SkirmishData();
        _currentSkirmishData.ResetToClassic();
        _currentSkirmishData.mapSeed = missionSeed;
    }

    public Sprite GetFlagSprite(ArmyType armyType)
    {
        return _flagSprites[(int)armyType];
    }

    /// <summary>
    /// With no level chosen, this falls back to the skirmish level and clears the campaign. That
    /// keeps OnGameOver from recording campaign progress.
    /// </summary>
    public SceneReference GetNextLevelSceneReference()
    {
        if (_currentLevelData == null)
        {
            _currentCampaignData = null;
            _currentLevelData = _skirmishLevelData;
        }

        return _currentLevelData.SceneReference;
    }

    /// <summary>
    /// Takes current state to reload existing mission
    /// </summary>
    public void ReloadScene()
    {
        // A campaign level is reloaded only when no skirmish data is set. The skirmish branch is
        // tested through HasSkirmishData, so the lazy getter cannot invent a skirmish. If neither
        // is set, nothing loads.
        if (HasLevelData && !HasSkirmishData)
            StartLevel(CampaignData, LevelData);
        else if (HasSkirmishData)
            StartSkirmish(SkirmishData);
    }

    /// <summary>
    /// Begins loading the given scene
    /// </summary>
    /// <param name="newScene">The scene to load.</param>
    public void LoadScene(SceneReference newScene)
    {
        StartCoroutine(LoadSceneRoutine(newScene));
    }

    /// <summary>
    /// Begins loading next mission for campaigns
    /// </summary>
    /// <param name="campaignData">The campaign to load</param>
    /// <param name="levelData">The level to load</param>
    public void StartLevel(CampaignData campaignData, LevelData levelData)
    {
        _currentCampaignData = campaignData;
        _currentLevelData = levelData;
        // Clearing skirmish data makes ReloadScene treat this as a campaign mission.
        _currentSkirmishData = null;
        LoadScene(_baseScene);
    }

    /// <summary>
    /// Begins loading the next mission for skirmishes
    /// </summary>
    public void StartSkirmish(SkirmishData skirmishData)
    {
        _currentLevelData = _skirmishLevelData;
        _currentSkirmishData = skirmishData;
        LoadScene(_baseScene);
    }

    public bool TryStartGame()
    {
        // _hasGameBeenStarted blocks a second start within one load, and _hasGameBeenQuit blocks
        // starts once the application is quitting.
        if (_sceneExists && !_hasGameBeenStarted && !_hasGameBeenQuit && BaseSceneManager.HasInstance)
        {
            // Default campaignData to the first campaign
            if (_currentCampaignData == null)
                _currentCampaignData = _campaigns[0];
            
            OnGameStart();
            return true;
        }
        return false;
    }

    public void ContinueCampaign(CampaignData campaignData)
    {
    }

    public void ResetCampaign()
    {
        PlayerProfile.Instance.ResetCampaign(_currentCampaignData);
    }

    private void HandleDifficultyChanged(Difficulty difficulty)
    {
        if (CellManager.HasInstance)
        {
            // Objects in the "Difficulty" category are recycled before the prefab named by the
            // difficulty's ToString is spawned, so objects from the earlier difficulty are cleared
            // first.
            ObjectFactory.RecycleAllInCategory("Difficulty");
            ObjectFactory.Prefetch(difficulty.ToString()).Spawn();
        }
    }

    void Start()
    {
        if (_currentCampaignData == null)
            _currentCampaignData = _campaigns[0];
    }

    IEnumerator LoadSceneRoutine(SceneReference newScene)
    {
        // Prepare for next mission
        Initializer.Reset();
        // With both flags cleared, TryStartGame returns false for every caller until this load
        // finishes.
        _sceneExists = false;
        _hasGameBeenStarted = false;

        // Start showing the loading UI
        _loadingUi = PersistentSceneManager.LazyPrefabInstance(_loadingUiPrefab);
        // Waits for the loading UI's own coroutine, so the cleanup below runs only after that
        // coroutine ends.
        yield return StartCoroutine(_loadingUi.LoadSceneRoutine(newScene));

        // Ensure save controller is not paused
        if (SaveController.IsLoading)
        {
            SaveController.StopLoading();
        }

        // Clean up objects
        PersistentSceneManager.DestroyPrefabInstance(_loadingUi);

        // Set awaiting state and try to start game
        _sceneExists = true;
        // The result is ignored. If no BaseSceneManager instance exists yet, the game is not
        // started here.
        TryStartGame();
    }

    private void OnApplicationQuit()
    {
        _hasGameBeenQuit = true;
    }

    private void OnGameStart()
    {
        _hasGameBeenStarted = true;
        _gameOver = false;
        onGameStart.Invoke();
    }

    private void OnGameOver(ScenarioStatus outcome)
    {
        _gameOver = true;
        UIManager.Instance.IntelMap.AddToQueue();
        UIManager.Instance.DebriefDialog.Populate(outcome);

        // Progress is stored as the finished level's index plus one, for any non-pending outcome.
        // For example, ending the level at index 2 stores 3.
        if (_currentCampaignData != null && HasLevelData)
            PlayerProfile.Instance.SetCampaignProgress(CampaignData.Campaign, _currentCampaignData.GetLevelIndex(LevelData) + 1);

        onGameOver.Invoke(outcome);
    }
}
