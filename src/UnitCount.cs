/*
 * At game over, each target must find at least its count of units matching its army and unit
 * masks. The units searched are gathered from every player tied to those army flags. If all
 * targets are met, a profile metric rises by one and the base game-over handling runs. OnEvaluate
 * passes when the metric is above zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Unit Count")]
public class UnitCount : AwardCondition
{
	[Serializable]
	public class CountTarget
	{

		[SerializeField] private int _count;
		[SerializeField, BitField(typeof(ArmyType))] private int _armyMask;
		[SerializeField, BitField(typeof(UnitType))] private int _unitMask;

		public int Count { get { return _count; } }
		public int ArmyMask { get { return _armyMask; } }
		public int UnitMask { get { return _unitMask; } }
	}

	[SerializeField] private CountTarget[] _targets;

	protected override bool OnEvaluate()
	{
		return SingletonBehaviour<PlayerProfile>.Instance.GetMetric(name) > 0;
	}

	public override void OnGameOver(ScenarioStatus outcome)
	{
		List<Unit> units = new List<Unit>();
		PlayerType scanned = (PlayerType)EnumMask.Nothing;
		List<ArmyType> trueFlags = new List<ArmyType>();
		for (int i = 0; i < _targets.Length; ++i)
		{
			BitField.GetTrueFlags(trueFlags, _targets[i].ArmyMask);
			for (int j = 0; j < trueFlags.Count; ++j)
			{
				Player player = trueFlags[j].GetPlayer();
				// Players already scanned are skipped, so units are never added twice when several
				// army flags lead to one player.
				if (EnumMask.Contains(scanned, player.PlayerType))
					continue;

				units.AddRange(player.AllUnits);
				EnumMask.SetFlagTrue(ref scanned, player.PlayerType);
			}
		}

		for (int i = 0; i < _targets.Length; ++i)
		{
			int unitCount = 0;
			for (int j = 0; j < units.Count; ++j)
			{
				if (BitField.Contains(_targets[i].ArmyMask, units[j].Army) && BitField.Contains(_targets[i].UnitMask, units[j].UnitType))
				{
					unitCount += 1;
				}
			}

			// A single shortfall returns early, leaving the metric and the base handler untouched;
			// a target of 3 with 2 matches fails.
			if (unitCount < _targets[i].Count)
			{
				return;
			}
		}

		SingletonBehaviour<PlayerProfile>.Instance.IncreaseMetric(name, 1);
		base.OnGameOver(outcome);
	}
}
