/*
 * Drops this object 1.5 units below its parent on entering the ambush stance and restores it on
 * exit, waiting one frame first unless commands execute instantly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuryUndergroundAmbushAnimator : MonoBehaviour, IAmbushAnimator
{
	public IEnumerator PlayEnterAmbushStanceAnimation(bool immediate)
	{
		if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
		{
			yield return null;
		}
		base.transform.localPosition = new Vector3(0f, -1.5f, 0f);
	}

	public IEnumerator PlayExitAmbushStanceAnimation(bool immediate)
	{
		if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution)
		{
			yield return null;
		}
		base.transform.localPosition = Vector3.zero;
	}
}
