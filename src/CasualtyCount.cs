/*
 * Counts hits between opposing sides that match the target and source masks, keeping the tally in
 * a profile metric named after the asset. OnRegister attaches one handler to the hit events of
 * both the human and enemy player, and OnDeregister detaches it while the player manager still
 * exists. Each qualifying hit adds one and re-evaluates, and the award passes once the tally
 * reaches _count.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Casualty Count")]
public class CasualtyCount : AwardCondition
{
	/// <summary>
	/// When true, a non-counting hit by a unit that itself fits the target masks wipes the tally
	/// before the goal is met, so only an unbroken run counts.
	/// </summary>
	[SerializeField] private bool _successive;
	[SerializeField] private int _count;
	[SerializeField, BitField(typeof(ArmyType))] private int _armyMask = BitField.Nothing;
	[SerializeField, BitField(typeof(UnitType))] private int _unitMask = BitField.Nothing;
	[SerializeField, BitField(typeof(ArmyType))] private int _sourceArmyMask = BitField.Nothing;
	[SerializeField, BitField(typeof(UnitType))] private int _sourceUnitMask = BitField.Nothing;
	[SerializeField, BitField(typeof(MineType))] private int _sourceMineMask = BitField.Nothing;

	public override string GetFullAwardDescription()
	{
		// Progress shows only while the profile exists and the award is pending; a negative stored
		// metric displays as 0, e.g. "[0 of 5]".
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
		SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitTakeHit.AddListener(HandleUnitTakeHit);
		SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.onUnitTakeHit.AddListener(HandleUnitTakeHit);
	}

	public override void OnDeregister()
	{
		base.OnDeregister();
		if (SingletonBehaviour<PlayerManager>.HasInstance)
		{
			SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitTakeHit.RemoveListener(HandleUnitTakeHit);
			SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.onUnitTakeHit.RemoveListener(HandleUnitTakeHit);
		}
	}

	public override void OnClearMetrics()
	{
		SingletonBehaviour<PlayerProfile>.Instance.ClearMetric(name);
	}

	private void HandleUnitTakeHit(Unit unit, CellObject source)
	{
		// Hits with no source, or between armies of the same player type, neither count nor reset.
		if (source == null || source.Army.GetPlayerType() == unit.Army.GetPlayerType())
		{
			return;
		}

		if (QualifiesAsTarget(unit) && QualifiesAsSource(source))
		{
			SingletonBehaviour<PlayerProfile>.Instance.IncreaseMetric(name, 1);
			Evaluate(ScenarioStatus.Pending);
		}
		else if (_successive && !OnEvaluate() && QualifiesAsTarget(source as Unit))
		{
			// Reached only when successive, the goal is still unmet and the attacker is a Unit
			// within the target masks; a Mine source becomes null here and so never resets.
			OnClearMetrics();
		}
	}

	private bool QualifiesAsTarget(Unit target)
	{
		return target != null && BitField.Contains(_armyMask, target.Army) && BitField.Contains(_unitMask, target.UnitType);
	}

	private bool QualifiesAsSource(CellObject source)
	{
		// A source must match the army mask and then be either a Unit in the unit mask or a Mine
		// in the mine mask; any other CellObject fails.
		return source != null &&
			BitField.Contains(_sourceArmyMask, source.Army) &&
			(source is Unit && BitField.Contains(_sourceUnitMask, ((Unit)source).UnitType) ||
			source is Mine && BitField.Contains(_sourceMineMask, ((Mine)source).MineType));
	}
}
