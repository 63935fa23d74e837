/*
 * Keeps the strategy camera panned onto a tracked transform, and drops the target whenever the
 * strategy camera reports a pan. Assigning Target caches any IMoveAnimator among its children, and
 * that animator's VisualOrigin is followed instead of the raw position. View clears the target,
 * pans to a point and returns a coroutine that ends once the camera's target focal point is in
 * view, plus a delay. _useFixedUpdate picks FixedUpdate or LateUpdate for the follow step.
 */
using System.Collections;
using Retro;
using UnityEngine.Serialization;
using UnityEngine;

public class FollowCamera : SingletonBehaviour<FollowCamera>
{
	[SerializeField]
	private StrategyCamera _strategyCamera;

	[SerializeField]
	private bool _useFixedUpdate;

	// Internal Variables
	private Transform _target;
	private IMoveAnimator _animatorTarget;

	public Transform Target
	{
		get { return _target; }
		set
		{
			_target = value;
			if (_target != null)
			{
				// The animator is looked up once on assignment rather than every frame.
				_animatorTarget = _target.GetComponentInChildren<IMoveAnimator>();
			}
			else
			{
				_animatorTarget = null;
			}
		}
	}

	public Vector3 TargetPosition
	{
		get
		{
			if (_animatorTarget != null)
				return _animatorTarget.VisualOrigin;
			// The callers shown check that Target is not null before reading this.
			return _target.position;
		}
	}

	public override void Awake()
	{
		base.Awake();
		_strategyCamera.onPanned.AddListener(StrategyCameraPanned);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		_strategyCamera.onPanned.RemoveListener(StrategyCameraPanned);
	}

	private void UpdateCameraPosition()
	{
		if (Target != null)
		{
			_strategyCamera.PanTo(TargetPosition);
		}
	}

	private void LateUpdate()
	{
		if (!_useFixedUpdate)
			UpdateCameraPosition();
	}

	private void FixedUpdate()
	{
		if (_useFixedUpdate)
			UpdateCameraPosition();
	}

	/// <summary>
	/// This builds a box centred on the focal point, with the zone's x and y as its X/Z size and a
	/// height of 200.
	/// </summary>
	private Bounds CalculateZone(Vector2 zone)
	{
		return new Bounds()
		{
			center = _strategyCamera.FocalTargetPoint,
			size = zone.ToVector3XZ().WithY(200)
		};
	}

	private void StrategyCameraPanned(Vector3 translation)
	{
		// Any reported pan ends following, whatever the translation.
		ClearTarget();
	}

	public void ClearTarget()
	{
		Target = null;
	}

	public Coroutine View(Vector3 worldPosition, float arrivalDelay = .5f)
	{
		ClearTarget();
		return StartCoroutine(ViewRoutine(worldPosition, arrivalDelay));
	}

	private IEnumerator ViewRoutine(Vector3 worldPosition, float arrivalDelay)
	{
		_strategyCamera.PanTo(worldPosition);

		// If the point is already visible, only the arrival delay is waited. Otherwise the routine
		// polls every 0.1 s until the camera's target focal point is inside the frustum.
		if (!IsPointVisible(worldPosition))
		{
			do
			{
				yield return new WaitForSeconds(.1f);
			}
			while (!IsPointVisible(_strategyCamera.TargetFocalPoint));
		}

		yield return new WaitForSeconds(arrivalDelay);
	}

	private bool IsPointVisible(Vector3 worldPosition)
	{
		var planes = GeometryUtility.CalculateFrustumPlanes(_strategyCamera.Camera);
		for (int i = 0; i < planes.Length; i++)
		{
			// A point counts as visible only if it lies on the inner side of all the frustum
			// planes.
			if (!planes[i].GetSide(worldPosition))
				return false;
		}
		return true;
	}

	private void OnDrawGizmos()
	{
		if (Target != null)
			Gizmos.DrawLine(transform.position, TargetPosition);
	}
}
