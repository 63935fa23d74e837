/*
 * Counts heals of human-player units whose army and unit type fall within the masks, keeping the
 * tally in a profile metric named after the asset. The award passes once the tally reaches _count.
 * The listener added in OnRegister is removed in OnDeregister when the player manager still
 * exists.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Healed Unit Count")]
public class HealedUnitCount : AwardCondition
{
	[SerializeField] private int _count;
	[SerializeField, BitField(typeof(ArmyType))] private int _armyMask;
	[SerializeField, BitField(typeof(UnitType))] private int _unitMask;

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
		SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitHealed.AddListener(HandleUnitHealed);
	}

	public override void OnDeregister()
	{
		base.OnDeregister();
		if (SingletonBehaviour<PlayerManager>.HasInstance)
		{
			SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitHealed.RemoveListener(HandleUnitHealed);
		}
	}

	public override void OnClearMetrics()
	{
		SingletonBehaviour<PlayerProfile>.Instance.ClearMetric(name);
	}

	private void HandleUnitHealed(Unit unit)
	{
		// A unit outside either mask adds nothing.
		if (BitField.Contains(_armyMask, unit.Army) && BitField.Contains(_unitMask, unit.UnitType))
		{
			SingletonBehaviour<PlayerProfile>.Instance.IncreaseMetric(name, 1);
		}

		// Evaluation runs after every heal, matching or not.
		Evaluate(ScenarioStatus.Pending);
	}
}
