/*
 * When this unit is hit by a non-null source while a game exists, this grants political points to
 * the human player and hearts and minds to the nearest neutral village. Each reward is a
 * serialized base plus a scenario-wide modifier, clamped so it never goes below zero. A reward
 * that comes out at zero is skipped.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public class DamageReward : CellObjectBehaviour, IHealthListener
{
	[Tooltip("The number of political points awarded to the human player when this unit takes damage.")]
	[MinValue(0)]
	[SerializeField]
	private int _politicalPointsReward;
	[Tooltip("The hearts and minds bonus that is awarded to the nearest village when this unit takes damage.")]
	[MinValue(0)]
	[SerializeField]
	private int _heartsAndMindsReward;

	private int ModifiedPoliticalPointsReward
	{
		get
		{
			// A negative modifier can cancel the base: modifier -3 with base 2 gives Max(-1, 0) =
			// 0, so no points are granted.
			return Mathf.Max(Scenario.Instance.PoliticalPointsDamageRewardModifier + _politicalPointsReward, 0);
		}
	}

	private int ModifiedHeartsAndMindsReward
	{
		get
		{
			return Mathf.Max(Scenario.Instance.HeartsAndMindsDamageRewardModifier + _heartsAndMindsReward, 0);
		}
	}

	public void OnHeal()
	{
	}

	public void OnTakeHit(Health health, CellObject source)
	{
		if (Game.Exists && source != null)
		{
			if (ModifiedPoliticalPointsReward > 0)
			{
				PlayerManager.Instance.HumanPlayer.GainPoliticalPoints(ModifiedPoliticalPointsReward, PoliticalPointsCause.Conflict, CellObject);
			}

			if (ModifiedHeartsAndMindsReward > 0)
			{
				var villages = PlayerManager.Instance.NeutralPlayer.GetStructureBehaviours<Village>();
				Village nearestVillage = null;
				var nearestDistance = int.MaxValue;
				for (int i = 0; i < villages.Length; i++)
				{
					var selfVillage = villages[i];
					var distance = selfVillage.Structure.Cell.Coordinate.DistanceTo(_cellObject.Cell.Coordinate);
					// On equal distance the village with fewer hearts and minds wins, so ties
					// favour the less supportive village.
					if (distance < nearestDistance ||
						distance == nearestDistance && selfVillage.HeartsAndMinds < nearestVillage.HeartsAndMinds)
					{
						nearestDistance = distance;
						nearestVillage = selfVillage;
					}
				}
				nearestVillage.IncreaseHeartsAndMinds(ModifiedHeartsAndMindsReward, HeartsAndMindsCause.Conflict);
			}
		}
	}
}
