/*
 * Counts units handed over by the human player whose type falls within _unitMask, storing the
 * tally in a profile metric named after the asset. The award passes once the tally reaches _count.
 * OnRegister subscribes the handler, and OnDeregister unsubscribes it while the player manager
 * still exists.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Unit Handover Count")]
public class UnitHandoverCount : AwardCondition
{
	[SerializeField] private int _count;
	[SerializeField, BitField(typeof(UnitType))] private int _unitMask = BitField.Nothing;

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
		SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitHandover.AddListener(HandleUnitHandover);
	}

	public override void OnDeregister()
	{
		base.OnDeregister();
		if (SingletonBehaviour<PlayerManager>.HasInstance)
		{
			SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitHandover.RemoveListener(HandleUnitHandover);
		}
	}

	public override void OnClearMetrics()
	{
		SingletonBehaviour<PlayerProfile>.Instance.ClearMetric(name);
	}

	private void HandleUnitHandover(Unit unit)
	{
		// Non-matching handovers are ignored entirely, with no metric change and no evaluation.
		if (BitField.Contains(_unitMask, unit.UnitType))
		{
			SingletonBehaviour<PlayerProfile>.Instance.IncreaseMetric(name, 1);
			Evaluate(ScenarioStatus.Pending);
		}
	}
}
