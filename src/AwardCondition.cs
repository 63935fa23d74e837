/*
 * Defines configurable award rules as ScriptableObject assets: each asset picks the moment it is
 * checked, and a subclass supplies the actual test in OnEvaluate. Evaluate filters by the game
 * outcome, then records the award in the player profile and clears the subclass's tracked metrics.
 * Awarded and seen state are read from the player profile rather than stored on the asset.
 */
using System;
using UnityEngine;

public abstract class AwardCondition : ScriptableObject
{
    public enum EvaluateType
    {
        Event,
        GameOver,
        Victory,
        DecisiveVictory
    }

    [SerializeField] private AwardType _awardType;
    [SerializeField] private Sprite _awardIcon;
    [SerializeField] private string _awardTitle;
    [SerializeField, TextArea] private string _awardDescription;
    [SerializeField] private EvaluateType _evaluateOn;
    [SerializeField] private bool _resetOnGameOver;

    public AwardType AwardType { get { return _awardType; } }
    public Sprite AwardIcon { get { return _awardIcon; } }
    public string AwardTitle { get { return _awardTitle; } }
    public string AwardDescription { get { return _awardDescription; } }
    public bool IsAwarded { get { return PlayerProfile.Instance.HasAward(AwardType); } }
    public bool IsNewlyAwarded { get { return !PlayerProfile.Instance.HasSeenAward(AwardType); } }

    /// <summary>
    /// Pending is the default, so a call without an outcome only gets past the switch for Event
    /// conditions. GameOver passes for any non-pending outcome. Victory and DecisiveVictory pass
    /// only for Completed, and DecisiveVictory also needs an existing player manager whose human
    /// player qualifies.
    /// </summary>
    protected void Evaluate(ScenarioStatus scenarioStatus = ScenarioStatus.Pending)
    {
        switch (_evaluateOn)
        {
            case EvaluateType.Event:
                break;
            case EvaluateType.GameOver:
            {
                if (scenarioStatus == ScenarioStatus.Pending)
                    return;
                break;
            }
            case EvaluateType.Victory:
            {
                if (scenarioStatus != ScenarioStatus.Completed)
                    return;
                break;
            }
            case EvaluateType.DecisiveVictory:
            {
                if (scenarioStatus != ScenarioStatus.Completed || !PlayerManager.HasInstance || !PlayerManager.Instance.HumanPlayer.QualifiesForDecisiveVictory)
                    return;
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        // A granted award resets the metrics so counting starts over.
        if (OnEvaluate())
        {
            PlayerProfile.Instance.ApplyPendingAward(this);
            OnClearMetrics();
        }
    }

    protected abstract bool OnEvaluate();

    public virtual string GetFullAwardDescription()
    {
        return AwardDescription;
    }

    public virtual void OnRegister()
    {

    }

    public virtual void OnDeregister()
    {

    }

    public virtual void OnClearMetrics()
    {

    }

    public virtual void OnGameOver(ScenarioStatus outcome)
    {
        // When the flag is set, metrics are cleared whether or not the award was granted.
        Evaluate(outcome);
        if (_resetOnGameOver)
            OnClearMetrics();
    }
}
