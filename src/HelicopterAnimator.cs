/*
 * Animates a helicopter unit. It flies the unit along a spline fitted through path cells, turns
 * its parent origin toward a target rotation, feeds pitch and roll to a Mecanim animator, and runs
 * landing, takeoff, attack and storage sequences as coroutines. PlayMoveAnimation is called once
 * per path segment and keeps the spline and _time between calls: the first segment builds the
 * spline and later segments continue from _time. Update turns the origin toward _targetRotation,
 * which the movement and attack code set. Load, unload, breakdown and storage reuse LandAnimation
 * and TakeoffAnimation, which wait for animator state events and then switch the unit's occupancy
 * type.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HelicopterAnimator : MecanimAnimator, IMoveAnimator, IDirectCombatAnimator, IIndirectCombatAnimator, IUnitTransportAnimator, IBreakdownAnimator, IHelicopterAnimator, IUnitStorageAnimator
{
	[SerializeField]
	private float _moveSpeed;
	[SerializeField]
	private float _turnSpeed;
	[SerializeField]
	private float _pitchSpeed;
	[SerializeField]
	private float _rollSpeed;
	[SerializeField]
	private float _rollFactor = 10f;
	[SerializeField]
	private float _predictionDistance = 0.5f;
	/// <summary>
	/// The prediction window splits around the current spline time by this bias: the front sample
	/// is bias * distance ahead and the back sample is (1 - bias) * distance behind. With the
	/// defaults that is 0.1 ahead and 0.4 behind.
	/// </summary>
	[SerializeField]
	[Range(0f, 1f)]
	private float _predictionBias = 0.2f;
	[SerializeField]
	private float _humanitySpeed = 5f;
	[SerializeField]
	private float _humanityAmount = 0.5f;
	[SerializeField]
	private TransformSocket _visualSocket;
	[SerializeField]
	private TransformSocket _weaponSocket;
	[SerializeField]
	private TransformSocket _directAttackWeaponSocket;
	[SerializeField]
	private List<Vector3> _weaponOrigins;
	[SerializeField]
	private List<TransformSocket> _highspeedRotors;
	/// <summary>
	/// Cached in Awake from the sockets that resolve to a transform.
	/// </summary>
	private List<GameObject> _highspeedRotorGameObjects;
	[SerializeField]
	private List<TransformSocket> _lowspeedRotors;
	private List<GameObject> _lowspeedRotorGameObjects;
	[SerializeField]
	[ObjectFactoryPrototype]
	private string _indirectAttackEffect = string.Empty;
	[SerializeField]
	[ObjectFactoryPrototype]
	private string _directAttackEffect = string.Empty;
	private Unit _unit;
	private Quaternion _targetRotation;
	private bool _isMoving;
	private float _roll;
	private float _pitch;
	private bool _isStopping;
	private Transform _visualTransform;
	private Vector3 _lastOriginPosition;
	private Transform _origin;
	/// <summary>
	/// Shared across PlayMoveAnimation calls for one path. A _time of -1 tells the next segment to
	/// start at its control point's time.
	/// </summary>
	private KBSpline spline;
	private float _time;
	private AirUnitSoundBoard _soundboard;

	public Vector3 VisualOrigin
	{
		get
		{
			return _lastOriginPosition;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		_unit = GetComponentInParent<Unit>();
		// The parent is the transform that Update rotates and that movement measures angles from.
		_origin = base.transform.parent;
		_visualTransform = _visualSocket.GetTransform(base.transform);
		_lastOriginPosition = _visualTransform.position;
		_soundboard = GetComponentInParent<AirUnitSoundBoard>();
		// Sockets with no transform are dropped first so that ConvertAll can read gameObject
		// without a null transform.
		_highspeedRotors.RemoveAll((TransformSocket r) => r.GetTransform(null) == null);
		_highspeedRotorGameObjects = _highspeedRotors.ConvertAll((TransformSocket r) => r.GetTransform(null).gameObject);
		_lowspeedRotors.RemoveAll((TransformSocket r) => r.GetTransform(null) == null);
		_lowspeedRotorGameObjects = _lowspeedRotors.ConvertAll((TransformSocket r) => r.GetTransform(null).gameObject);
	}

	private void Start()
	{
		// Faces world forward at start, and only the high-speed rotors stay visible.
		SetDirection(Vector3.forward);
		_lowspeedRotorGameObjects.ForEach(delegate(GameObject r)
		{
			r.SetActive(false);
		});
	}

	public void SnapToTerrainHeight()
	{
	}

	public IEnumerator PlayMoveAnimation(List<Cell> path, Cell sourceCell, Cell destinationCell)
	{
		// The first segment builds the spline and the last one ends movement. A first move reads
		// path[1], so the path needs at least two cells.
		bool firstMove = sourceCell == path[0];
		Cell lastCell = path[path.Count - 1];
		bool lastMove = destinationCell == lastCell;
		if (firstMove)
		{
			if (_soundboard != null)
			{
				_soundboard.OnStartMovement();
			}
			Vector3 target = path[1].Position;
			Vector3 startPosition = _origin.position;
			float maxDistance = 5f;
			// Before flying, the helicopter turns in place until it points within 30° of the
			// second cell. The loop only sets the target rotation; Update does the turning, so the
			// loop ends once Update has turned the origin far enough.
			if (Vector3.Angle(_origin.forward, target - _origin.position) > 30f)
			{
				while (Vector3.Angle(_origin.forward, target - _origin.position) > 30f)
				{
					Vector3 diff = _origin.position - startPosition;
					diff.Normalize();
					diff *= maxDistance;
					_targetRotation = Quaternion.RotateTowards(_origin.rotation, Quaternion.LookRotation(target - _origin.position, Vector3.up), _turnSpeed * Time.deltaTime);
					yield return new WaitForFixedUpdate();
				}
			}
			spline = new KBSpline();
			for (int a = 0; a < path.Count; a++)
			{
				Vector3 control;
				// Interior points are pulled toward the inside of the turn. With unit horizontal
				// directions in (np) and out (nn), the dot product equals (1 + cos θ)/2. For a 90°
				// turn that is 0.5, so w ≈ -0.707 and the point moves about 1.41 along nn - np. On
				// a straight line np - nn is zero, so there is no offset.
				if (a > 0 && a < path.Count - 1)
				{
					control = path[a].Position;
					Vector3 vp = path[a - 1].Position;
					Vector3 vn = path[a + 1].Position;
					Vector3 np = Vector3.ProjectOnPlane(control - vp, Vector3.up);
					Vector3 nn = Vector3.ProjectOnPlane(vn - control, Vector3.up);
					np.Normalize();
					nn.Normalize();
					float w = -Mathf.Sqrt(Vector3.Dot((nn + np) / 2f, np));
					control += ((np - nn) * 0.5f).normalized * w * 2f;
				}
				else
				{
					control = path[a].Position;
				}
				// Each control point is snapped to terrain height before it is added.
				spline.AddKBPoint(TerrainManager.SnapToTerrain(control), 0f, 0f, 0f);
			}
			// The first point is replaced by the unit's actual position so the curve starts where
			// the helicopter is. Tension, bias and continuity on the last point shape how it
			// arrives.
			_time = -1f;
			spline.ControlPoints[0].tension = 1f;
			spline.ControlPoints[0].position = _unit.transform.position;
			spline.ControlPoints[spline.ControlPoints.Count - 1].tension = 0.8f;
			spline.ControlPoints[spline.ControlPoints.Count - 1].bias = -0.2f;
			spline.ControlPoints[spline.ControlPoints.Count - 1].continuity = -1f;
			spline.SetAverageVelocity(_moveSpeed);
			spline.Initialize();
			_isMoving = true;
		}
		// _isMoving is cleared before the last segment plays, so pitch starts easing back to level
		// during the final approach.
		if (lastMove)
		{
			if (_soundboard != null)
			{
				_soundboard.OnEndMovement();
			}
			_isMoving = false;
		}
		// The segment runs from the source cell's control-point time to the next cell's
		// control-point time.
		int currentCellIndex = path.FindIndex((Cell p) => p == sourceCell);
		int nextCellIndex = currentCellIndex + 1;
		// _time is taken from the spline only when it is marked -1. Otherwise it carries on from
		// where the previous segment stopped, including any overshoot past that segment's end
		// time.
		if (_time < 0f)
		{
			_time = spline.ControlPoints[currentCellIndex].time;
		}
		float endTime = spline.ControlPoints[nextCellIndex].time;
		int cellIndex = 0;
		Vector3 humanity = Vector3.zero;
		float turnHumanity = _turnSpeed / 180f;
		// Each physics step advances spline time by fixedDeltaTime. Heading comes from the
		// flattened chord between the back and front samples, so the nose leads into curves.
		// Position is written only when SampleSpline returns a non-negative index.
		while (_time < endTime)
		{
			Vector3 front;
			spline.SampleSpline(_time + _predictionBias * _predictionDistance, out front);
			Vector3 back;
			spline.SampleSpline(_time - (1f - _predictionBias) * _predictionDistance, out back);
			Vector3 position;
			cellIndex = spline.SampleSpline(_time, out position);
			if (cellIndex >= 0)
			{
				_unit.transform.position = position;
				humanity.y = (Mathf.PerlinNoise(Time.time * (1f + _humanitySpeed * turnHumanity), 500f) * 2f - 1f) * _humanityAmount * turnHumanity;
				Vector3 vec = front - back;
				vec.y = 0f;
				_targetRotation = Quaternion.LookRotation(vec, Vector3.up);
				// Editor-only debug rays that show the prediction window above the unit.
				Debug.DrawRay(position + Vector3.up * 5f, vec.WithMagnitude(_predictionBias * 5f), Color.red);
				Debug.DrawRay(position + Vector3.up * 5f, -vec.WithMagnitude((1f - _predictionBias) * 5f), Color.blue);
				Debug.DrawLine(position + Vector3.up * 5f, front, Color.green);
				Debug.DrawLine(position + Vector3.up * 5f, back, Color.yellow);
			}
			_time += Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}
		if (lastMove)
		{
			_time = 0f;
		}
	}

	/// <summary>
	/// _isStopping makes Update ease pitch to zero regardless of _isMoving.
	/// </summary>
	public void InteruptMoveAnimation()
	{
		_isMoving = false;
		_isStopping = true;
	}

	private void SetDirection(Vector3 direction)
	{
		_targetRotation = Quaternion.LookRotation(direction);
	}

	private void FixedUpdate()
	{
		if (_unit != null)
		{
			// Records the visual position each physics step; attackers read it through
			// VisualOrigin to aim.
			_lastOriginPosition = _visualTransform.position;
		}
	}

	private void Update()
	{
		// Signed yaw gap between the current and target heading. Roll eases toward that gap scaled
		// by _rollFactor.
		float a = MathUtils.AngleDistanceSigned(_origin.rotation.eulerAngles.y, _targetRotation.eulerAngles.y);
		float b = Mathf.Clamp(a / _rollFactor, -1f, 1f);
		_roll = Mathf.Lerp(_roll, b, Time.deltaTime * _rollSpeed);
		if (_isStopping)
		{
			_pitch = Mathf.Lerp(_pitch, 0f, Time.deltaTime * _pitchSpeed);
		}
		else
		{
			_pitch = Mathf.Lerp(_pitch, (float)(_isMoving ? 1 : 0), Time.deltaTime * _pitchSpeed);
		}
		_animator.SetFloat("Pitch", _pitch);
		_animator.SetFloat("Roll", _roll);
		// Turns at most _turnSpeed degrees per second toward the target heading.
		_origin.rotation = Quaternion.RotateTowards(_origin.rotation, _targetRotation, _turnSpeed * Time.deltaTime);
	}

	public IEnumerator LandAnimation(bool changeOccupancy)
	{
		_animator.SetTrigger("Land");
		if (_soundboard != null)
		{
			_soundboard.OnLand();
		}
		yield return WaitForStateEvent("LandExit", 2f);
		// Occupancy switches to ground only when the caller asks and the unit is not already on
		// the ground.
		if (_unit.CurrentOccupancyType != OccupancyType.Ground && changeOccupancy)
		{
			_unit.ChangePrimaryOccupancyType(OccupancyType.Ground);
		}
	}

	public IEnumerator TakeoffAnimation()
	{
		// A half-second pause comes before the takeoff trigger fires.
		yield return new WaitForSeconds(0.5f);
		_animator.SetTrigger("Takeoff");
		if (_soundboard != null)
		{
			_soundboard.OnTakeOff();
		}
		yield return WaitForStateEvent("TakeoffExit", 2f);
		if (_unit.CurrentOccupancyType != OccupancyType.Air)
		{
			_unit.ChangePrimaryOccupancyType(OccupancyType.Air);
		}
	}

	public IEnumerator PlayBreakdownAnimation()
	{
		yield return StartCoroutine(LandAnimation(true));
	}

	public IEnumerator PlayRepairAnimation()
	{
		yield return StartCoroutine(TakeoffAnimation());
	}

	public IEnumerator PlayPreLoadAnimation(Unit unit, ITargetable target)
	{
		// Occupancy changes only when the target cell differs from the helicopter's own cell.
		yield return StartCoroutine(LandAnimation(target.GetCell() != _unit.Cell));
	}

	public IEnumerator PlayPostLoadAnimation(Unit unit)
	{
		yield return StartCoroutine(TakeoffAnimation());
	}

	public IEnumerator PlayPreUnloadAnimation(Unit unit, ITargetable target)
	{
		// Units that can rappel into the target cell unload without a landing; only the rappel
		// sound plays.
		if (!CanRappel(unit, target.GetCell()))
		{
			yield return StartCoroutine(LandAnimation(target.GetCell() != _unit.Cell));
		}
		else if (_soundboard != null)
		{
			_soundboard.OnRappel();
		}
	}

	public IEnumerator PlayPostUnloadAnimation(Unit unit)
	{
		yield return StartCoroutine(TakeoffAnimation());
	}

	public bool CanRappel(Unit unit, Cell targetCell)
	{
		RappelFromHelicopters component = unit.GetComponent<RappelFromHelicopters>();
		if (component != null)
		{
			return component.CanRappelIntoCell(targetCell);
		}
		return false;
	}

	public IEnumerator PlayDirectAttackAnimation(ITargetable target, bool victory)
	{
		Vector3 targetPosition = target.GetCell().Position;
		Unit targetUnit = target as Unit;
		if (targetUnit != null)
		{
			// Aims at the target's animated visual position when it has a move animator, instead
			// of at its cell center.
			IMoveAnimator component = targetUnit.GetComponentInChildren<IMoveAnimator>();
			if (targetUnit != null && component != null)
			{
				targetPosition = component.VisualOrigin;
			}
		}
		// The heading is kept horizontal, so Update holds the same yaw after FaceDirectionRoutine
		// finishes.
		_targetRotation = Quaternion.LookRotation((targetPosition - base.transform.position).normalized.WithY(0f));
		yield return StartCoroutine(FaceDirectionRoutine(_origin, targetPosition - base.transform.position, 1f));
		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(DirectAttackRoutine(targetPosition));
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.15f));
	}

	public IEnumerator PlayIndirectAttackAnimation(IndirectCombatAction action, ITargetable target, bool success)
	{
		Vector3 targetPosition = target.GetCell().Position;
		Unit targetUnit = target as Unit;
		if (targetUnit != null)
		{
			IMoveAnimator component = targetUnit.GetComponentInChildren<IMoveAnimator>();
			if (targetUnit != null && component != null)
			{
				targetPosition = component.VisualOrigin;
			}
		}
		_targetRotation = Quaternion.LookRotation((targetPosition - base.transform.position).normalized.WithY(0f));
		yield return StartCoroutine(FaceDirectionRoutine(_origin, targetPosition - base.transform.position, 1f));
		yield return new WaitForSeconds(0.5f);
		// Each weapon origin fires with a 0.1–0.15 s stagger. Only the last shot is awaited;
		// earlier shots run at the same time.
		for (int a = 0; a < _weaponOrigins.Count; a++)
		{
			if (a == _weaponOrigins.Count - 1)
			{
				yield return StartCoroutine(IndirectAttackRoutine(_weaponOrigins[a], targetPosition));
			}
			else
			{
				StartCoroutine(IndirectAttackRoutine(_weaponOrigins[a], targetPosition));
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.15f));
		}
	}

	private IEnumerator IndirectAttackRoutine(Vector3 localOrigin, Vector3 targetPosition)
	{
		// The effect is spawned at the target and fired from the weapon socket at the given local
		// offset.
		BaseWeaponEffect effect = ObjectFactory.Prefetch(_indirectAttackEffect).Position(targetPosition).Spawn().GetComponent<BaseWeaponEffect>();
		yield return effect.Fire(_weaponSocket.GetTransform(base.transform), localOrigin, targetPosition);
	}

	private IEnumerator DirectAttackRoutine(Vector3 targetPosition)
	{
		BaseWeaponEffect effect = ObjectFactory.Prefetch(_directAttackEffect).Position(targetPosition).Spawn().GetComponent<BaseWeaponEffect>();
		yield return effect.Fire(_directAttackWeaponSocket.GetTransform(base.transform), Vector3.zero, targetPosition);
	}

	private void OnDrawGizmos()
	{
		for (int a = 0; a < _weaponOrigins.Count; a++)
		{
			// Draws each weapon origin in the editor, pointing along the socket's up axis.
			Gizmos.DrawRay(_weaponSocket.GetTransform(base.transform).TransformPoint(_weaponOrigins[a]), _weaponSocket.GetTransform(base.transform).up);
		}
	}

	public IEnumerator PlayStoreAnimation(UnitStorage storage)
	{
		yield return StartCoroutine(LandAnimation(true));
		yield return new WaitForSeconds(0.5f);
	}

	public IEnumerator PlayUnstoreAnimation(UnitStorage storage, Cell targetCell)
	{
		yield return StartCoroutine(TakeoffAnimation());
	}

	public IEnumerator PlayTransferAnimation(UnitStorage currentStorage, UnitStorage targetStorage)
	{
		yield break;
	}

	public IEnumerator PlayPreLoadAnimation()
	{
		yield break;
	}

	public void InstantlyStore(UnitStorage storage)
	{
		// Storing without animation simply deactivates the unit's game object.
		_unit.gameObject.SetActive(false);
	}
}
