/*
 * Tracks how many matching units the human player fields at once early in a game. On each spawn of
 * a unit within the army and unit masks, up to the turn limit, it counts every matching unit the
 * human player has. That number goes to StoreMaxMetric rather than adding one per spawn. The award
 * passes once the stored metric reaches _count.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Operational Unit Count")]
public class OperationalUnitCount : AwardCondition
{
	[SerializeField] private int _count;
	[SerializeField, BitField(typeof(ArmyType))] private int _armyMask;
	[SerializeField, BitField(typeof(UnitType))] private int _unitMask;
	/// <summary>
	/// Spawns after this turn are ignored; with a limit of 5, a spawn on turn 6 changes nothing.
	/// </summary>
	[SerializeField, MinValue(1f)] private int _turnLimit;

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
		SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitSpawned.AddListener(HandleUnitSpawned);
	}

	public override void OnDeregister()
	{
		base.OnDeregister();
		if (SingletonBehaviour<PlayerManager>.HasInstance)
		{
			SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitSpawned.RemoveListener(HandleUnitSpawned);
		}
	}

	public override void OnClearMetrics()
	{
		SingletonBehaviour<PlayerProfile>.Instance.ClearMetric(name);
	}

	private void HandleUnitSpawned(Unit unit)
	{
		// The spawned unit itself must match; spawns of other types never trigger a recount.
		if (BitField.Contains(_armyMask, unit.Army) &&
			BitField.Contains(_unitMask, unit.UnitType) &&
			SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.CurrentTurn <= _turnLimit)
		{
			int unitCount = 0;
			var allUnits = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AllUnits;
			// The recount covers current units only, so three matching units alive give 3 even
			// after five spawns.
			for (int i = 0; i < allUnits.Count; ++i)
			{
				if (BitField.Contains(_armyMask, allUnits[i].Army) && BitField.Contains(_unitMask, allUnits[i].UnitType))
				{
					unitCount += 1;
				}
			}

			SingletonBehaviour<PlayerProfile>.Instance.StoreMaxMetric(name, unitCount);
			Evaluate(ScenarioStatus.Pending);
		}
	}
}
