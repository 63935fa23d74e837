/*
 * An award element that is active only while the player profile holds its award, and that supplies
 * SortAwards with its priority and award order.
 */
using UnityEngine;

public class ToggleObjectByAward : MonoBehaviour, IUniformListener, ISortedAward
{
	[SerializeField]
	private AwardType _award;
	[SerializeField]
	private int _priority;


	public int Priority
	{
	    get
		{
		    return _priority;
		}
	}


	public void RefreshUniform()
	{
		gameObject.SetActive(PlayerProfile.Instance.HasAward(_award));
	}

	public int GetAwardOrder()
	{
		return PlayerProfile.Instance.GetAwardOrder(_award);
	}

	Transform ISortedAward.transform { get { return transform; } }
}
