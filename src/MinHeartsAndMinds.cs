/*
 * Passes when the history's lowest hearts-and-minds average is strictly below _minHeartsAndMinds;
 * an equal value fails.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Min Hearts And Minds")]
public class MinHeartsAndMinds : AwardCondition
{
	[SerializeField] private int _minHeartsAndMinds;

	protected override bool OnEvaluate()
	{
		return SingletonBehaviour<History>.Instance.MinHeartsAndMindsAverage < _minHeartsAndMinds;
	}
}
