/*
 * Each frame, sets local scale between the min and max using Perlin noise over time.
 */
using UnityEngine;

public class WobbleScale : MonoBehaviour
{
	[SerializeField]
	private Vector3 _minScale = Vector3.one;

	[SerializeField]
	private Vector3 _maxScale = Vector3.one;

	[SerializeField]
	private float _speed = 2;

	private void Update()
	{
		// The noise's second coordinate is x plus z of the position, so objects at different spots
		// wobble out of step.
		transform.localScale = Vector3.Lerp(_minScale, _maxScale, Mathf.PerlinNoise(Time.time * _speed, transform.position.x + transform.position.z));
	}
}
