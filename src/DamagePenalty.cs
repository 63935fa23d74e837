/*
 * When this object takes a hit while a game exists, this charges the human player political points
 * and lowers hearts and minds in one neutral village. That village is the one nearest the object's
 * cell, or nearest its storage's cell when it is a stored unit. A tie goes to the village with
 * lower hearts and minds.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public class DamagePenalty : CellObjectBehaviour, IHealthListener
{
	[Tooltip("The number of political points removed from the human player when this unit is killed.")]
	[MinValue(0)]
	[SerializeField]
	private int _politicalPointCost;
	[Tooltip("The hearts and minds penalty that is applied to the nearest village when this unit is killed.")]
	[MinValue(0)]
	[SerializeField]
	private int _heartsAndMindsCost;

	public void OnHeal()
	{
	}

	public void OnTakeHit(Health health, CellObject source)
	{
		if (Game.Exists)
		{
			// A cost of zero skips that penalty, and MinValue keeps both costs non-negative.
			if (_politicalPointCost > 0)
			{
				PlayerManager.Instance.HumanPlayer.LosePoliticalPoints(_politicalPointCost, PoliticalPointsCause.Conflict, _unit);
			}

			if (_heartsAndMindsCost > 0)
			{
				var villages = PlayerManager.Instance.NeutralPlayer.GetStructureBehaviours<Village>();
				Village nearestVillage = null;
				var nearestDistance = int.MaxValue;

				// Source cell -> detach source cell from storage if necessary.
				var sourceCell = _cellObject;
				// A stored unit has no cell of its own, so distance is measured from the cell
				// object of its storage.
				if (sourceCell.Cell == null)
				{
					if (sourceCell is Unit)
					{
						var u = sourceCell as Unit;
						if (u.IsStored)
						{
							sourceCell = u.CurrentStorage.CellObject;
						}
					}
					else
					{
						// Something that doesn't have a cell or unit and we can't figure out the cell -> random!
						nearestVillage = villages[Random.Range(0, villages.Length)];
					}
				}

				// None found? Find any village -> near cell.
				if (nearestVillage == null)
				{
					for (int i = 0; i < villages.Length; i++)
					{
						var selfVillage = villages[i];
						var distance = selfVillage.Structure.Cell.Coordinate.DistanceTo(sourceCell.Cell.Coordinate);
						// For example, with two villages both at distance 2 and hearts and minds
						// of 5 and 3, the one with 3 is chosen.
						if (distance < nearestDistance || distance == nearestDistance && selfVillage.HeartsAndMinds < nearestVillage.HeartsAndMinds)
						{
							nearestDistance = distance;
							nearestVillage = selfVillage;
						}
					}
				}

				nearestVillage.DecreaseHeartsAndMinds(_heartsAndMindsCost, HeartsAndMindsCause.Conflict);
			}
		}
	}
}
