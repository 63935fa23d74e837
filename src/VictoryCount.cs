/*
 * An award condition that counts victories in a profile metric keyed by the asset's name and is
 * met once the count reaches _victoryCount; when _successive is set, a failed game resets the
 * count.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Successive Victory Count")]
public class VictoryCount : AwardCondition
{
    [SerializeField] bool _successive;
    [SerializeField] private int _victoryCount;

    public override string GetFullAwardDescription()
    {
        bool drawProgress = PlayerProfile.HasInstance && !IsAwarded;
        // Progress is shown only while the award is not yet held, and a negative metric is shown
        // as zero.
        return drawProgress ?
            $"{AwardDescription} [{Mathf.Max(PlayerProfile.Instance.GetMetric(name), 0)} of {_victoryCount}]"
            : AwardDescription;
    }

    protected override bool OnEvaluate()
    {
        return PlayerProfile.Instance.IncreaseMetric(name, 1) >= _victoryCount;
    }

    public override void OnClearMetrics()
    {
        PlayerProfile.Instance.ClearMetric(name);
    }

    public override void OnGameOver(ScenarioStatus outcome)
    {
        if(_successive && outcome == ScenarioStatus.Failed)
        {
            OnClearMetrics();
        }

        base.OnGameOver(outcome);
    }
}
