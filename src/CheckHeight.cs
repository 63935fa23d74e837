/*
 * Each frame, raises _moveTransform so it sits at least _clearance above the terrain sampled at
 * _predictionOffset in the socket's space. For example, terrain 50, clearance 20 and world y 40
 * give 30, so a local y of 10 is lifted to 30. It never lowers the transform.
 */
using UnityEngine;

public class CheckHeight : MonoBehaviour {
	#pragma warning disable 649
	[SerializeField]
	private TransformSocket _checkSocket;
	[SerializeField]
	private Transform _moveTransform;
	#pragma warning restore 649
	private Transform _checkTransform;
	[SerializeField]
	private float _clearance = 20;
	[SerializeField]
	private Vector3 _predictionOffset = Vector3.up;

	private void Awake() {
		_checkTransform = _checkSocket.GetTransform(transform);
	}

	private void Update()
	{
		if(!TerrainManager.HasInstance)
			return;

		Vector3 movePosition = _moveTransform.localPosition;
		Vector3 currentPosition = transform.position;
		float heightFactor = TerrainManager.Instance.GetHeightAtPoint(_checkTransform.TransformPoint(_predictionOffset)) + _clearance - currentPosition.y;
		if(movePosition.y < heightFactor)
		{
			movePosition.y = heightFactor;
			_moveTransform.localPosition = movePosition;
		}
	}

	private void OnDrawGizmos()
	{
		// Draws the sample point as a radius-1 sphere in the socket's local space.
		Gizmos.matrix = _checkSocket.GetTransform(transform).localToWorldMatrix;
		Gizmos.DrawWireSphere(_predictionOffset,1f);
	}
}
