/*
 * On spawn, prefetches the configured factory prototype. It either parents the instance here with
 * an identity local pose or places it at this position, then gives it a random rotation drawn from
 * three per-axis ranges and spawns it. A disabled component spawns nothing.
 */
using UnityEngine;

public class ObjectFactorySpawner : MonoBehaviour, ISpawnable
{
	[SerializeField, ObjectFactoryPrototype]
	private string _spawnObject;
	[SerializeField]
	private bool _doParent;

	[SerializeField]
	private FloatRange _xRotation, _yRotation, _zRotation;

	/// <summary>
	/// Overwritten on every spawn, so only the latest instance is held.
	/// </summary>
	private ObjectFactorySpawnHandler _instance;

	void OnEnable()
	{
	}

	public void OnRecycle()
	{
	}

	public void OnSpawn()
	{
		if (!enabled)
			return;

		_instance = ObjectFactory.Prefetch(_spawnObject);

		if (_doParent) {
			_instance.Parent(transform).LocalIdentity();
		} else
			_instance.Position(transform.position);

		_instance.LocalRotation(Quaternion.Euler(_xRotation.ChooseRandom(), _yRotation.ChooseRandom(), _zRotation.ChooseRandom()));
		_instance.Spawn();
	}
}
