/*
 * Met when the hearts-and-minds delta reaches _amount on _turnCount consecutive turns, scanning
 * from turn 2 up to the turn before the current one.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Increasing Hearts And Minds")]
public class IncreasingHM : AwardCondition
{
	[SerializeField] private int _amount;
	[SerializeField] private int _turnCount;

	protected override bool OnEvaluate()
	{
		History history = SingletonBehaviour<History>.Instance;
		int playerTurns = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.CurrentTurn;
		int turns = 0;
		// A turn below _amount resets the streak, so with _turnCount 3 only three qualifying turns
		// in a row return true.
		for (int i = 2; i < playerTurns; ++i)
		{
			if (history.GetHeartsAndMindsDelta(i) < _amount)
			{
				turns = 0;
			}
			else if (turns + 1 >= _turnCount)
			{
				return true;
			}
			else
			{
				++turns;
			}
		}

		return false;
	}
}
