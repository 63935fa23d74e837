/*
 * Counts mines disarmed, as reported by the enemy player's event, in a profile metric named after
 * the asset, and passes once the tally reaches _count. OnRegister subscribes the handler and
 * OnDeregister removes it if the player manager still exists.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Disarmed Mine Count")]
public class DisarmedMineCount : AwardCondition
{
	[SerializeField] private int _count;

	public override string GetFullAwardDescription()
	{
		return SingletonBehaviour<PlayerProfile>.HasInstance && !IsAwarded
			? $"{AwardDescription} [{Mathf.Max(SingletonBehaviour<PlayerProfile>.Instance.GetMetric(name), 0)} of {_count}]"
			: AwardDescription;
	}

	protected override bool OnEvaluate()
	{
		return SingletonBehaviour<PlayerProfile>.Instance.GetMetric(name) >= _count;
	}

	public override void OnRegister()
	{
		base.OnRegister();
		SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.onMineDisarmed.AddListener(HandleMineDisarmed);
	}

	public override void OnDeregister()
	{
		base.OnDeregister();
		if (SingletonBehaviour<PlayerManager>.HasInstance)
		{
			SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.onMineDisarmed.RemoveListener(HandleMineDisarmed);
		}
	}

	public override void OnClearMetrics()
	{
		SingletonBehaviour<PlayerProfile>.Instance.ClearMetric(name);
	}

	private void HandleMineDisarmed(Mine mine)
	{
		// Each disarm adds one regardless of mine type, then re-evaluates.
		SingletonBehaviour<PlayerProfile>.Instance.IncreaseMetric(name, 1);
		Evaluate(ScenarioStatus.Pending);
	}
}
