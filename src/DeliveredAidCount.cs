/*
 * Counts aid deliveries to villages reported by the neutral player, storing the tally in a profile
 * metric named after the asset and re-evaluating after each one. The award passes once the tally
 * reaches _count. OnRegister subscribes the handler, and OnDeregister removes it only while the
 * player manager still exists.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Delivered Aid Count")]
public class DeliveredAidCount : AwardCondition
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
		SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.onAidDeliveredToVillage.AddListener(HandleAidDelivered);
	}

	public override void OnDeregister()
	{
		base.OnDeregister();
		if (SingletonBehaviour<PlayerManager>.HasInstance)
		{
			SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.onAidDeliveredToVillage.RemoveListener(HandleAidDelivered);
		}
	}

	public override void OnClearMetrics()
	{
		SingletonBehaviour<PlayerProfile>.Instance.ClearMetric(name);
	}

	private void HandleAidDelivered(Village village)
	{
		// Every delivery counts; the village argument is not inspected.
		SingletonBehaviour<PlayerProfile>.Instance.IncreaseMetric(name, 1);
		Evaluate(ScenarioStatus.Pending);
	}
}
