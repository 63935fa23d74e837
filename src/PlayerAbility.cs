/*
 * Base for player abilities that cost political points, have cooldowns and timed free or
 * unavailable periods, and run their effect as a coroutine. Awake sets the cost from its starting
 * value, and each paid use raises it. Availability combines the unavailable counter, the cooldown
 * end turn and the global sandstorm state. Turn end counts down the free and unavailable periods,
 * and every change through the setters fires onUpdate so listeners can refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class PlayerAbility : MonoBehaviour, ITurnListener, ITooltip, ISavable
{
    [SerializeField, Tooltip("The display name for this ability in the UI.")]
    private string _displayName;
    [SerializeField, Tooltip("The UI icon for this ability.")]
    private Sprite _icon;
    [SerializeField, Tooltip("The starting political point cost to use this ability.")]
    [NotNegative, FormerlySerializedAs("_baseCost")]
    private int _startingPoliticalPointCost;
    [SerializeField, Tooltip("Specifies if this ability can be used if the player has insufficient political points.")]
    private bool _politicalPointsAllowDeficitSpend;
    [SerializeField, Tooltip("The cost of usage goes up by this amount of political points each time the ability is used.")]
    [NotNegative]
    private int _additionalCostPerUse;
    [SerializeField, Tooltip("The ability will be free for this number of turns."), NotNegative]
    private int _freeForTurns;
    [SerializeField, Tooltip("The ability will be unavailable for this number of turns."), NotNegative]
    private int _unavailableForTurns;

    /// <summary>
    /// Current cost, initialised from the starting cost in Awake and raised by the per-use
    /// increment on each paid Execute.
    /// </summary>
    private int _politicalPointsCost;
    [SerializeField, Tooltip("The number of turns that the ability will be unavailable for after it has been used."), NotNegative]
    protected int _cooldownTurns;
    [SerializeField, Tooltip("Identifier for the bark that is played when this ability is used.")]
    private string _commandIssuedSoundCue;

    /// <summary>
    /// Absolute turn number at which the cooldown ends, marked for saving, while the turn-count
    /// settings come from the inspector.
    /// </summary>
    [SaveValue] protected int _cooledDownTurn;

    private Player _player;

    public UnityEngine.Events.UnityEvent onUpdate = new UnityEngine.Events.UnityEvent();

    public string SaveClassName { get { return GetType().Name; } }
    public Sprite Icon { get { return _icon; } }
    public bool PoliticalPointsAllowDeficitSpend { get { return _politicalPointsAllowDeficitSpend; } }
    public PoliticalPointsCause PoliticalPointsCause { get { return global::PoliticalPointsCause.Logistics; } }
    public int FreeForTurns
    {
        get { return _freeForTurns; }
        set
        {
            _freeForTurns = Mathf.Max(0, value);
            OnUpdate();
        }
    }
    public int UnavailableForTurns
    {
        get { return _unavailableForTurns; }
        set
        {
            _unavailableForTurns = Mathf.Max(0, value);
            OnUpdate();
        }
    }
    public int PoliticalPointsCost
    {
        get { return _politicalPointsCost; }
        set
        {
            _politicalPointsCost = Mathf.Max(0, value);
            OnUpdate();
        }
    }
    public int CooldownTurns
    {
        get { return _cooldownTurns; }
        set
        {
            _cooldownTurns = Mathf.Max(0, value);
            OnUpdate();
        }
    }
    public string CommandIssuedSoundCue { get { return _commandIssuedSoundCue; } }

    /// <summary>
    /// For example, use on turn 5 with a 3-turn cooldown gives a cooled-down turn of 8, so on turn
    /// 6 two turns remain; the result never drops below zero.
    /// </summary>
    public int CooldownTurnsRemaining { get { return Mathf.Max(0, _cooledDownTurn - PlayerManager.Instance.HumanPlayer.CurrentTurn); } }
    public Player Player { get { return _player; } }
    public bool IsAvailable { get { return _unavailableForTurns <= 0 && CooldownTurnsRemaining <= 0 && !TerrainManager.Instance.InSandStorm; } }
    /// <summary>
    /// With the example above, two of three turns remaining gives about 0.67; a zero cooldown
    /// returns 0 instead of dividing by zero.
    /// </summary>
    public float CooldownProportionRemaining { get { return _cooldownTurns == 0 ? 0 : CooldownTurnsRemaining / (float)_cooldownTurns; } }

    protected virtual void Awake()
    {
        _politicalPointsCost = _startingPoliticalPointCost;
        _player = GetComponent<Player>();
    }

    public string GetTooltipText()
    {
        // While the ability is free, the tooltip shows a cost of 0 instead of the current price.
        var costPrefix = _freeForTurns > 0 ? 0 : _politicalPointsCost;
        var result = _displayName + " " + Symbol.GetCostString(costPrefix) + "\nCooldown: " + _cooldownTurns + " turns";
        if (_unavailableForTurns > 0)
        {
            result += " (Unavailable)";
        }
        else if (CooldownTurnsRemaining > 0)
        {
            result += " (" + CooldownTurnsRemaining + ")";
        }
        return result;
    }

    public virtual void ShowOverCell(Cell cell)
    {
    }

    public virtual void HighlightCells()
    {
        var allCells = CellManager.Instance.AllCells;
        for (int i = 0; i < allCells.Count; i++)
        {
            GameCamera.Instance.HighlightWorld.AddMarker(allCells[i], CellMarkerType.Target);
        }
    }
    public bool HasValidTarget(Cell targetCell)
    {
        return GetTargetAtCell(targetCell) != null;
    }

    public virtual ITargetable GetTargetAtCell(Cell targetCell)
    {
        return targetCell;
    }

    public bool TryApplyCost()
    {
        // A free period succeeds without spending; otherwise the human player's spend call
        // decides, passing along whether a deficit is allowed.
        return FreeForTurns > 0 || PlayerManager.Instance.HumanPlayer.TrySpendPoliticalPoints(PoliticalPointsCost, PoliticalPointsCause, PoliticalPointsAllowDeficitSpend);
    }

    public Coroutine Execute(ITargetable target)
    {
        // Execute does not spend points itself; spending is done by TryApplyCost. A paid use
        // raises the next price and starts the full cooldown, while a free use leaves the price
        // alone and only blocks until the next turn.
        if (FreeForTurns == 0)
        {
            _politicalPointsCost += _additionalCostPerUse;
            _cooledDownTurn = PlayerManager.Instance.HumanPlayer.CurrentTurn + _cooldownTurns;
        }
        else
        {
            _cooledDownTurn = PlayerManager.Instance.HumanPlayer.CurrentTurn + 1;
        }
        // Listeners are notified before the coroutine starts, so they see the new cost and
        // cooldown at once.
        OnUpdate();
        return StartCoroutine(ExecutionRoutine(target));
    }

    protected abstract IEnumerator ExecutionRoutine(ITargetable target);

    public virtual void OnTurnStart()
    {
        OnUpdate();
    }

    public virtual void OnTurnEnd()
    {
        // The counters are decremented directly rather than through the setters, with a single
        // notification after both.
        if (_freeForTurns > 0)
        {
            _freeForTurns--;
        }
        if (_unavailableForTurns > 0)
        {
            _unavailableForTurns--;
        }
        OnUpdate();
    }

    public void AddCooledDownTime(int value)
    {
        // Shifts the end turn without clamping, so a negative value shortens the cooldown;
        // CooldownTurnsRemaining still floors the result at zero.
        _cooledDownTurn += value;
    }

    private void OnUpdate()
    {
        onUpdate.Invoke();
    }
}
