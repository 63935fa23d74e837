/*
 * Passes when enough of the neutral player's villages have reached the hearts-and-minds peak
 * threshold.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Award Conditions/Max Village HM")]
public class MaxVillageHM : AwardCondition
{
	[SerializeField] private int _heartsAndMindsThreshold;
	[SerializeField] private int _villageCount;

	protected override bool OnEvaluate()
	{
		Village[] villages = SingletonBehaviour<PlayerManager>.Instance.NeutralPlayer.GetStructureBehaviours<Village>();
		int villageCount = 0;
		// For example, threshold 80 and peaks of 90, 70 and 80 give a count of 2, which passes
		// when _villageCount is 2 or less.
		for (int i = 0; i < villages.Length; ++i)
		{
			if (villages[i].MaxHeartsAndMinds >= _heartsAndMindsThreshold)
				villageCount += 1;
		}

		return villageCount >= _villageCount;
	}
}
