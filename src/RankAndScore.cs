/*
 * Passes only when the profile rank is at least _minRank and the human player's political points
 * are at least _minPoliticalPoints.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Rank And Score")]
public class RankAndScore : AwardCondition
{
	[SerializeField] Rank _minRank;
	[SerializeField] int _minPoliticalPoints;

	protected override bool OnEvaluate()
	{
		return SingletonBehaviour<PlayerProfile>.Instance.Rank >= _minRank
			&& SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.PoliticalPoints >= _minPoliticalPoints;
	}
}
