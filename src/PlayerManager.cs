/*
 * Owns the three players found among its children and drives the turn cycle as an endless
 * coroutine started once the game begins. Each round runs the human, enemy and neutral turns in
 * that order and recycles objects queued for destruction after each turn. At the end of a round it
 * autosaves while the game is not over.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class PlayerManager : SingletonBehaviour<PlayerManager>, IInitializable
{
    private Player[] _allPlayers;
    private HumanPlayer _humanPlayer;
    private EnemyPlayer _enemyPlayer;
    private NeutralPlayer _neutralPlayer;
    private Player _currentPlayer;

    private List<CellObject> _destroyCellObject = new List<CellObject>();

    public ReadOnlyCollection<Player> AllPlayers { get { return _allPlayers.AsReadOnly(); } }
    public HumanPlayer HumanPlayer { get { return _humanPlayer; } }
    public EnemyPlayer EnemyPlayer { get { return _enemyPlayer; } }
    public NeutralPlayer NeutralPlayer { get { return _neutralPlayer; } }
    public Player CurrentPlayer { get { return _currentPlayer; } }
    public bool HasCurrentPlayer { get { return _currentPlayer != null; } }

    public override void Awake()
    {
        base.Awake();

        _humanPlayer = GetComponentInChildren<HumanPlayer>();
        _enemyPlayer = GetComponentInChildren<EnemyPlayer>();
        _neutralPlayer = GetComponentInChildren<NeutralPlayer>();
        _currentPlayer = _humanPlayer;

        // Array order is human, neutral, enemy, and GetPlayer relies on this when it indexes by
        // the PlayerType value.
        _allPlayers = new Player[] { _humanPlayer, _neutralPlayer, _enemyPlayer };

        Initializer.Register(this, InitializerOrder.PlayerManager);
    }

    public void Initialize()
    {
        GameManager.Instance.onGameStart.AddListener(HandleGameStart);
        // Covers the case where the game started before this manager initialised, so the turn loop
        // still starts.
        if(GameManager.Instance.HasGameBeenStarted)
        {
            HandleGameStart();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if(GameManager.HasInstance)
            GameManager.Instance.onGameStart.RemoveListener(HandleGameStart);
    }

    private void HandleGameStart()
    {
        StartCoroutine(TurnRoutine());
    }

    public void MarkForDestruction(CellObject cellObject)
    {
        // Duplicates are ignored so an object queued twice is recycled only once.
        if (!_destroyCellObject.Contains(cellObject))
            _destroyCellObject.Add(cellObject);
    }

    public void DestroyMarkedObjects()
    {
        for (int i = 0; i < _destroyCellObject.Count; i++)
        {
            ObjectFactory.Recycle(_destroyCellObject[i].gameObject);
        }
        _destroyCellObject.Clear();
    }

    private IEnumerator TurnRoutine()
    {
        _currentPlayer = _humanPlayer;

        // Player setup runs one frame after the game start rather than in the same frame.
        yield return null;

        _humanPlayer.OnGameSetup();
        _neutralPlayer.OnGameSetup();
        _enemyPlayer.OnGameSetup();

        while (true)
        {
            _currentPlayer = _humanPlayer;
            yield return StartCoroutine(_currentPlayer.TurnRoutine());
            DestroyMarkedObjects();

            _currentPlayer = _enemyPlayer;
            yield return StartCoroutine(_currentPlayer.TurnRoutine());
            DestroyMarkedObjects();

            _currentPlayer = _neutralPlayer;
            yield return StartCoroutine(_currentPlayer.TurnRoutine());
            DestroyMarkedObjects();

            yield return null;
            yield return null;

            if(SaveController.HasInstance && GameManager.HasInstance && !GameManager.Instance.GameOver)
                SaveController.Instance.AutoSave();
        }
    }

    public Player GetPlayer(PlayerType playerType)
    {
        // There is no range check, so the cast value must be 0, 1 or 2 to fall inside the array.
        return _allPlayers[(int)playerType];
    }
}
