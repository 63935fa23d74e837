/*
 * Calls Activate on every SoundFactorySpawner on this game object when the game starts. Start
 * waits until the GameManager singleton exists, subscribes to onGameStart, and also activates at
 * once if the game had already started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnableSoundSpawners : MonoBehaviour
{
	private IEnumerator Start()
	{
		while (!SingletonBehaviour<GameManager>.HasInstance)
			yield return null;

		yield return null;

		SingletonBehaviour<GameManager>.Instance.onGameStart.AddListener(HandleGameStart);
		// This covers an onGameStart that fired before the subscription above.
		if (SingletonBehaviour<GameManager>.Instance.HasGameBeenStarted)
			HandleGameStart();
	}

	public void OnDestroy()
	{
		if (SingletonBehaviour<GameManager>.HasInstance)
			SingletonBehaviour<GameManager>.Instance.onGameStart.RemoveListener(HandleGameStart);
	}

	private void HandleGameStart()
	{
		var spawners = new List<SoundFactorySpawner>();
		GetComponents(spawners);
		spawners.ForEach(s => s.Activate());
	}
}
