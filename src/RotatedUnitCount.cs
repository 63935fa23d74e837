/*
 * Counts unit rotations reported by the human player in a profile metric named after the asset,
 * re-evaluating after each one, and passes once the tally reaches _count. The handler is attached
 * in OnRegister and detached in OnDeregister when the player manager still exists.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Rotated Unit Count")]
public class RotatedUnitCount : AwardCondition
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
		SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitRotated.AddListener(HandleUnitRotated);
	}

	public override void OnDeregister()
	{
		base.OnDeregister();
		if (SingletonBehaviour<PlayerManager>.HasInstance)
		{
			SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitRotated.RemoveListener(HandleUnitRotated);
		}
	}

	public override void OnClearMetrics()
	{
		SingletonBehaviour<PlayerProfile>.Instance.ClearMetric(name);
	}

	private void HandleUnitRotated(Unit unit)
	{
		// Every rotation adds one; the unit is not checked.
		SingletonBehaviour<PlayerProfile>.Instance.IncreaseMetric(name, 1);
		Evaluate(ScenarioStatus.Pending);
	}
}
