/*
 * At game over, checks that every target has at least its count of structures matching its army
 * and structure masks. On success it raises a profile metric by one and then calls the base
 * game-over handling. OnEvaluate passes when that metric is above zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Structure Count")]
public class StructureCount : AwardCondition
{
	[Serializable]
	public class CountTarget
	{
		[SerializeField] private int _count;
		[SerializeField, BitField(typeof(ArmyType))] private int _armyMask;
		[SerializeField, BitField(typeof(StructureType))] private int _structureMask;

		public int Count { get { return _count; } }
		public int ArmyMask { get { return _armyMask; } }
		public int StructureMask { get { return _structureMask; } }
	}

	[SerializeField] CountTarget[] _targets;

	protected override bool OnEvaluate()
	{
		return SingletonBehaviour<PlayerProfile>.Instance.GetMetric(name) > 0;
	}

	public override void OnClearMetrics()
	{
		SingletonBehaviour<PlayerProfile>.Instance.ClearMetric(name);
	}

	public override void OnGameOver(ScenarioStatus outcome)
	{
		List<Structure> structures = new List<Structure>();
		PlayerType scanned = (PlayerType)EnumMask.Nothing;
		List<ArmyType> trueFlags = new List<ArmyType>();
		// Structures are gathered once per player: army flags from several targets may map to the
		// same player, and the scanned mask skips players already added, so nothing is counted
		// twice.
		for (int i = 0; i < _targets.Length; ++i)
		{
			BitField.GetTrueFlags(trueFlags, _targets[i].ArmyMask);
			for (int j = 0; j < trueFlags.Count; ++j)
			{
				Player player = trueFlags[j].GetPlayer();
				if (EnumMask.Contains(scanned, player.PlayerType))
				{
					continue;
				}

				structures.AddRange(player.AllStructures);
				EnumMask.SetFlagTrue(ref scanned, player.PlayerType);
			}
		}

		for (int i = 0; i < _targets.Length; ++i)
		{
			int structureCount = 0;
			for (int j = 0; j < structures.Count; ++j)
			{
				if (BitField.Contains(_targets[i].ArmyMask, structures[j].Army) && BitField.Contains(_targets[i].StructureMask, structures[j].StructureType))
				{
					structureCount += 1;
				}
			}

			// The first target short of its count ends the method without touching the metric or
			// calling the base handler.
			if (structureCount < _targets[i].Count)
			{
				return;
			}
		}

		// With all targets met, or with no targets at all, the metric rises before the base call,
		// so any evaluation made there reads a positive value.
		SingletonBehaviour<PlayerProfile>.Instance.IncreaseMetric(name, 1);
		base.OnGameOver(outcome);
	}
}
