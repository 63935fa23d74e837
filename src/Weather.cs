/*
 * Schedules one storm a fixed number of turns ahead, announces it on the timeline and steps it at
 * each human turn setup. The turn before arrival it switches the time-of-day storm on, on arrival
 * it switches that off and raises the terrain storm alpha, and the turn after it clears the alpha
 * and unsubscribes. While a storm is pending, _busy blocks new ones. The storm turn and cooldown
 * are saved, and OnWasLoaded uses them to resume stepping.
 */
using UnityEngine;
using UnityEngine.Events;

public class Weather : SingletonBehaviour<Weather>, ISavablePost {
    [MinValue(1)]
    [SerializeField]
    int _arrivalDelay = 3;
    [MinValue(1)]
    [SerializeField]
    int _cooldown = 3;
    [SerializeField]
    int _noticePriority = 0;
    [SerializeField]
    Sprite _noticeSprite = default;
    [SerializeField]
    string _noticeText = "Incoming Storm";

    /// <summary>
    /// Not saved; OnWasLoaded sets it again.
    /// </summary>
    bool _busy;

    [SaveValue]
    int _stormTurn = 0;

    [SaveValue]
    int _cooldownRemaining = 0;

    public int CoolDownRemaining { get { return _cooldownRemaining; } }

    public UnityAction onStormChanged;

    public string SaveClassName {
        get {
            return GetType().Name;
        }
    }

    public void SpawnNewStorm() {
        if (_busy) return;

        SetupStorm();
    }

    void SetupStorm() {
        _busy = true;

        var humanPlayer = PlayerManager.Instance.HumanPlayer;
        humanPlayer.onTurnSetup.AddListener(StepStorm);

        // Both values are absolute turns: at turn 5 with the defaults, the storm comes on turn 8
        // and the cooldown value is 11.
        _stormTurn = humanPlayer.CurrentTurn + _arrivalDelay;
        _cooldownRemaining = _stormTurn + _cooldown;

        UIManager.Instance.IntelMap.Timeline.AddNotice(_stormTurn, _noticeText, _noticeSprite, _noticePriority);
        Debug.LogFormat("========= Storm: {0} Cooldown: {1}", _stormTurn, _cooldownRemaining);
    }

    /// <summary>
    /// With a storm on turn 8: turn 7 switches the time-of-day storm on, turn 8 switches it off and
    /// sets alpha to 1, and turn 9 sets alpha to 0 and cleans up.
    /// </summary>
    void StepStorm() {
        var humanPlayer = PlayerManager.Instance.HumanPlayer;
        var currentTurn = humanPlayer.CurrentTurn;

        if (currentTurn == _stormTurn - 1 && Scenario.Instance.TimeOfDay != null) {
            Scenario.Instance.TimeOfDay.SetStorm(true);
        }

        if (currentTurn == _stormTurn) {
            if (Scenario.Instance.TimeOfDay != null) {
                Scenario.Instance.TimeOfDay.SetStorm(false);
            }

            TerrainManager.Instance.StormAlpha = 1;
            if (onStormChanged != null)
                onStormChanged.Invoke();
        }

        if (currentTurn == _stormTurn + 1) {
            TerrainManager.Instance.StormAlpha = 0;
            if (onStormChanged != null)
                onStormChanged.Invoke();
        }

        if (currentTurn > _stormTurn) {
            CleanupStorm();
        }
    }

    void CleanupStorm() {
        _busy = false;
        var humanPlayer = PlayerManager.Instance.HumanPlayer;
        humanPlayer.onTurnSetup.RemoveListener(StepStorm);
    }

    /// <summary>
    /// Resubscribes regardless of the saved state. If the saved storm turn is already past, the
    /// immediate StepStorm call cleans up and unsubscribes at once.
    /// </summary>
    public void OnWasLoaded() {
        var humanPlayer = PlayerManager.Instance.HumanPlayer;
        humanPlayer.onTurnSetup.AddListener(StepStorm);
        _busy = true;
        StepStorm();
    }
}
