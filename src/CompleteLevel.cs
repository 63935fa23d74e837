/*
 * Tracks completions of a list of levels, each with its own required count, in one profile metric
 * per entry. In All mode every entry must reach its count; in Any mode finishing a listed level
 * passes. OnEvaluate itself records a completion of the level currently loaded, so each call
 * counts one play.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Complete Level")]
public class CompleteLevel : AwardCondition
{
	[Serializable]
	public struct LevelAndCount
	{
		[SerializeField] private LevelData _level;
		[SerializeField] private int _count;

		public LevelData Level { get { return _level; } }
		public int Count { get { return _count; } }
	}

	public enum CompleteType
	{
		All,
		Any,
	}

	[SerializeField] private CompleteType _complete;
	[SerializeField] private LevelAndCount[] _levels;

	public override string GetFullAwardDescription()
	{
		if (SingletonBehaviour<PlayerProfile>.HasInstance && !IsAwarded && _complete == CompleteType.All)
		{
			int missionsCompleted = 0;
			int missionsRequired = 0;
			// Totals are summed across entries, e.g. counts 2 and 1 with metrics 1 and 1 give "[2
			// of 3]".
			for (int i = 0; i < _levels.Length; ++i)
			{
				string metricName = MetricName(i);
				missionsCompleted += Mathf.Max(SingletonBehaviour<PlayerProfile>.Instance.GetMetric(metricName), 0);
				missionsRequired += _levels[i].Count;
			}

			return $"{AwardDescription} [{missionsCompleted} of {missionsRequired}]";
		}

		return AwardDescription;
	}

	protected override bool OnEvaluate()
	{
		bool complete = true;
		for (int i = 0; i < _levels.Length; ++i)
		{
			string metricName = MetricName(i);
			if (SingletonBehaviour<GameManager>.Instance.LevelData == _levels[i].Level)
			{
				// Any mode returns before incrementing, so its metrics are not raised here.
				if (_complete == CompleteType.Any)
				{
					return true;
				}

				// The current level's metric rises by one and its new value is checked; if the
				// current level is not listed, only stored values are compared, and an empty list
				// yields true.
				complete &= SingletonBehaviour<PlayerProfile>.Instance.IncreaseMetric(metricName, 1) >= _levels[i].Count;
			}
			else
			{
				complete &= SingletonBehaviour<PlayerProfile>.Instance.GetMetric(metricName) >= _levels[i].Count;
			}
		}

		return complete;
	}

	public override void OnClearMetrics()
	{
		for (int i = 0; i < _levels.Length; ++i)
		{
			SingletonBehaviour<PlayerProfile>.Instance.ClearMetric(MetricName(i));
		}
	}

	private string MetricName(int index)
	{
		// The index is padded to two digits: entry 3 of an asset named Veteran uses "Veteran_03".
		return $"{name}_{index:00}";
	}
}
