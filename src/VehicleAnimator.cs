/*
 * Drives the visuals of a ground vehicle unit: path movement, terrain alignment, dust and sound
 * cues, turret aiming and attack effects. A move call is made per cell step with the full path.
 * The first step builds a Kochanek–Bartels spline through the path cells, and later steps reuse it
 * while the path is unchanged. Spline, cell cache and spline time persist in fields between calls
 * and are cleared on the last step or after an interrupt. Attacks aim the turret through a phase
 * value that LateUpdate blends toward each frame, then spawn muzzle and hit effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class VehicleAnimator : MecanimAnimator, IMoveAnimator, IReversibleMoveAnimator, IDirectCombatAnimator, IIndirectCombatAnimator, IHealthListener
{
    /// <summary>
    /// Buckets the unsigned angle between the unit's heading and the destination; the value indexes
    /// _turnSpeeds, so the two must stay in the same order.
    /// </summary>
    public enum TurnDegree
    {
        Straight = 0,
        Turn60,
        Turn120,
        Turn180,
    }

    [SerializeField]
    private GameObject _dustParticlePrefab;

    [SerializeField]
    [ObjectFactoryPrototype]
    private string _directCombatHitEffect;

    [SerializeField]
    [ObjectFactoryPrototype]
    private string _directCombatMuzzleEffect;

    [SerializeField]
    private TransformSocket _directMuzzleSocket;

    [SerializeField]
    [ObjectFactoryPrototype]
    private string _indirectCombatHitEffect;

    [SerializeField]
    [ObjectFactoryPrototype]
    private string _indirectCombatMuzzleEffect;

    [SerializeField]
    private TransformSocket _indirectMuzzleSocket;

    [SerializeField]
    private TransformSocket _turretSocket;

    [SerializeField]
    private bool _debugPath;

    [SerializeField]
    private float _maxVelocity = 10.0f;

    /// <summary>
    /// Degrees per second used while pivoting in place before the first step; also scales the
    /// random heading wobble during the spline drive.
    /// </summary>
    [SerializeField]
    [EnumIndexed(typeof(TurnDegree))]
    private float[] _turnSpeeds = { 5.0f, 30.0f, 40.0f, 45.0f };

    [SerializeField]
    private float _wheelTurnModifier = 30.0f;

    [SerializeField]
    private float _wheelTurnDamping = 0.1f;

    /// <summary>
    /// Degrees per second the heading may rotate toward the spline direction on each step of the
    /// drive loop.
    /// </summary>
    [SerializeField]
    private float _turnSpeed = 360.0f;

    [SerializeField]
    private float _predictionDistance = 0.5f;

    /// <summary>
    /// Share of _predictionDistance sampled ahead of the current time; the rest is sampled behind
    /// it. With the defaults that is 0.1 ahead and 0.4 behind.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float _predictionBias = 0.2f;

    [SerializeField]
    private float _humanitySpeed = 5.0f;

    [SerializeField]
    private float _humanityAmount = 0.5f;

    private Vector3 _groundNormal = Vector3.up;

    private Unit _unit;

    public Vector3 VisualOrigin => _lastOriginPosition;

    private float _velocity;

    private float _wheelTurn;

    private bool _interrupted;

    private ParticleSystem[] _dustParticles;

    /// <summary>
    /// Kept across PlayMoveAnimation calls so consecutive steps along one path continue on the same
    /// curve.
    /// </summary>
    private KBSpline spline;

    /// <summary>
    /// Copy of the path the spline was built from; any change in length or cell order forces a
    /// rebuild.
    /// </summary>
    private Cell[] _currentMovementCells;

    /// <summary>
    /// Current spline time, carried across steps; -1 marks it as unset, so the next step takes its
    /// control point's time.
    /// </summary>
    private float _time;

    private Vector3 _lastOriginPosition;

    private GameObject _damagedEffectInstance;

    /// <summary>
    /// Blend weight from 0 to 1 that LateUpdate moves toward _turretAimTarget; the aim and reset
    /// routines wait until they are equal.
    /// </summary>
    private float _turretAimPhase;

    private float _turretAimTarget;

    private Quaternion _currentTurretRotation;

    private Transform _turret;

    private GroundUnitSoundBoard _soundboard;

    private bool _reverse;

    protected override void Awake()
    {
        base.Awake();

        _unit = GetComponentInParent<Unit>();

        // Gives the parent unit a fixed starting yaw of 90 degrees.
        _unit.transform.rotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);

        if (_dustParticlePrefab != null)
        {
            _dustParticles = Instantiate(_dustParticlePrefab, transform.position, transform.rotation, transform).GetComponentsInChildren<ParticleSystem>();
        }

        _lastOriginPosition = transform.position;

        _soundboard = GetComponentInParent<GroundUnitSoundBoard>();

        _turret = _turretSocket.GetTransform();
    }

    private void Start()
    {
        _animator.SetFloat("TurretRotation", 0f);

        if(_soundboard != null)
            _soundboard.OnIdle();

        StopDustParticles();
    }

    private void LateUpdate()
    {
        if (_turret != null)
        {
            // The phase moves at 1/0.35 per second, so a full aim from 0 to 1 takes about 0.35 s.
            // Slerping from the turret's current rotation each frame makes it approach the target
            // faster than linear.
            _turretAimPhase = Mathf.MoveTowards(_turretAimPhase, _turretAimTarget, Time.deltaTime / 0.35f);
            _turret.rotation = Quaternion.Slerp(_turret.rotation, _currentTurretRotation, _turretAimPhase);
        }
    }

    public void StopDustParticles()
    {
        if(_dustParticles != null)
        {
            for(int i = 0; i < _dustParticles.Length; ++i)
            {
                _dustParticles[i].Stop();
            }
        }
    }

    public void StartDustParticles()
    {
        if (_dustParticles != null)
        {
            for (int i = 0; i < _dustParticles.Length; ++i)
            {
                _dustParticles[i].Play();
            }
        }
    }

    private void FixedUpdate()
    {
        if(_unit != null)
        { 
            _lastOriginPosition = _unit.transform.position;
        }
    }

    private void Update()
    {
        float proportionSpeed = (_velocity / _maxVelocity);

        _animator.SetFloat("DrivingSpeed", proportionSpeed);

        // Centred at 0.5 and scaled by speed, so a stopped vehicle stays centred. Example:
        // _wheelTurn 30, modifier 30, full speed gives 0.5 + 15/30 = 1.0. Damping smooths the
        // parameter change in the animator.
        _animator.SetFloat("TurnBlend", 0.5f + ((_wheelTurn * 0.5f) * proportionSpeed) / _wheelTurnModifier, _wheelTurnDamping, Time.deltaTime);
    }

    private void OnDrawGizmos()
    {
        if(_debugPath)
        {
            if(spline != null)
            {
                spline.DrawGizmos(100);
            }
        }
    }

    public void SetReverse(bool reverse)
    {
        _reverse = reverse;
    }

    public IEnumerator PlayMoveAnimation(List<Cell> path, Cell sourceCell, Cell destinationCell)
    {
        // Read once per call, so a change in instant mode takes effect only on the next step.
        bool instantExecution = CommandManager.Instance.InstantExecution;

        Vector3 toDestination = destinationCell.FlatPosition - _unit.transform.position.WithY(0.0f);

        TurnDegree turn = GetTurnDirection(_unit.transform.forward.WithY(0).normalized, toDestination);

        _interrupted = false;

        // The path needs at least two cells, because path[1] is read when the spline is built.
        Cell lastCell = path[path.Count - 1];

        bool firstMove = sourceCell == path[0];

        bool lastMove = destinationCell == lastCell;

        // Reuses the cached spline only if the new path matches the cached one cell for cell;
        // otherwise drops it, so it is rebuilt below.
        if (_currentMovementCells == null || _currentMovementCells.Length != path.Count)
        {
            _currentMovementCells = path.ToArray();
            spline = null;
        }
        else
        {
            for (int i = 0; i < _currentMovementCells.Length; ++i)
            {
                if (_currentMovementCells[i] != path[i])
                {
                    _currentMovementCells = path.ToArray();
                    spline = null;
                    break;
                }
            }
        }

        // Builds a new spline on the first step or whenever the cached one is missing or has a
        // different point count. Dust and start sound only fire here, not on later steps of the
        // same path.
        if (firstMove || spline == null || spline.ControlPoints == null || spline.ControlPoints.Count != path.Count)
        {
            StartDustParticles();

            if (_soundboard != null)
                _soundboard.OnStartMovement();

            Vector3 target = path[1].Position;

            Vector3 startPosition = _unit.transform.position;

            float direction = -1;

            float maxDistance = 5.0f;

            // Before the first forward move, a heading more than 15 degrees off the first segment
            // makes the unit pivot until it is within 5 degrees. Instant mode snaps the rotation
            // instead.
            if (firstMove && _reverse == false && Vector3.Angle(_unit.transform.forward, target - transform.position) > 15.0f)
            {
                if(instantExecution)
                {
                    _unit.transform.rotation = Quaternion.LookRotation(target - _unit.transform.position, Vector3.up);
                }
                else
                { 
                    // While turning, the unit shuffles backward along its forward axis. Once it is
                    // more than 5 units from its start, it is clamped back onto that 5-unit radius
                    // and the shuffle direction flips, so it rocks back and forth in place.
                    while (Vector3.Angle(_unit.transform.forward, target - transform.position) > 5.0f)
                    {
                        Vector3 diff = _unit.transform.position - startPosition;

                        float testDistance = diff.magnitude;

                        diff.Normalize();

                        diff *= maxDistance;

                        if (testDistance > maxDistance)
                        {
                            direction = -direction;

                            _unit.transform.position = startPosition + diff;
                        }

                        _unit.transform.rotation = Quaternion.RotateTowards(_unit.transform.rotation, Quaternion.LookRotation(target - _unit.transform.position, Vector3.up), _turnSpeeds[(int) turn] * Time.deltaTime);

                        _unit.transform.position += direction * _unit.transform.forward * Time.fixedDeltaTime * 10.0f;

                        yield return new WaitForFixedUpdate();
                    }
                }
            }

            spline = new KBSpline();

            // Interior control points are shifted off their cell centres so the curve rounds
            // corners. The end points stay on their cells.
            for (int i = 0; i < path.Count; ++i)
            {
                Vector3 control;

                if (i > 0 && i < path.Count - 1)
                {
                    control = path[i].Position;

                    Vector3 vectorPositive = path[i - 1].Position;
                    Vector3 vectorNegative = path[i + 1].Position;

                    Vector3 normalPositive = Vector3.ProjectOnPlane(control - vectorPositive, Vector3.up);
                    Vector3 normalNegative = Vector3.ProjectOnPlane(vectorNegative - control, Vector3.up);

                    normalPositive.Normalize();
                    normalNegative.Normalize();

                    // The dot product equals (1 + cos a)/2 for a heading change a. Example: a 90
                    // degree corner gives 0.5, so w is about -0.707 and the point moves about 1.41
                    // units. A straight run has equal normals, so the normalized difference is
                    // zero and nothing moves.
                    float w = -Mathf.Sqrt(Vector3.Dot((normalNegative + normalPositive) * 0.5f, normalPositive));

                    // The incoming normal minus the outgoing normal points to the outside of the
                    // bend; the negative w flips the shift toward the inside.
                    control += ((normalPositive - normalNegative) * 0.5f).normalized * w * 2.0f;
                }
                else
                {
                    control = path[i].Position;
                }

                spline.AddKBPoint(TerrainManager.SnapToTerrain(control), 0.0f, 0.0f, 0.0f);
            }

            _time = -1;

            spline.ControlPoints[0].tension = 1.0f;

            // The first point is moved to the unit's actual position, which may differ from its
            // cell after the pivot loop, so the curve starts without a jump.
            spline.ControlPoints[0].position = _unit.transform.position;

            spline.ControlPoints[spline.ControlPoints.Count - 1].tension = 0.8f;
            spline.ControlPoints[spline.ControlPoints.Count - 1].bias = -0.2f;
            spline.ControlPoints[spline.ControlPoints.Count - 1].continuity = -1.0f;

            // Sets average speed before Initialize, which computes the per-point times read below.
            spline.SetAverageVelocity(_maxVelocity);

            spline.Initialize();
        }

        
        if (_soundboard != null)
            _soundboard.OnCellChanged(destinationCell);

        if (lastMove && _soundboard != null)
            _soundboard.OnEndMovement();


        // The step runs from sourceCell's control point time to the next point's time. If
        // sourceCell is not in the path, the index is -1.
        int currentCellIndex = path.FindIndex(p => p == sourceCell);
        int nextCellIndex = currentCellIndex + 1;

        if(nextCellIndex >= spline.ControlPoints.Count)
        {
            Debug.LogFormat("Spline Point Count: {0} path: {1} NextCellInex: {2}", spline.ControlPoints.Count, path.Count, nextCellIndex);
        }

        float expectedTime = spline.ControlPoints[currentCellIndex].time;

        // Resyncs the carried time only when it is unset or has drifted by more than half a point
        // spacing. Example: with 5 points the tolerance is 0.1, so small overshoots from the
        // previous step carry over smoothly.
        if(_time < 0 || Mathf.Abs(expectedTime - _time) > 0.5f / spline.ControlPoints.Count )
        {
            _time = spline.ControlPoints[currentCellIndex].time;
        }

        float endTime = spline.ControlPoints[nextCellIndex].time;

        int cellIndex = 0;

        Vector3 humanity = Vector3.zero;

        float turnHumanity = _turnSpeeds[(int) turn] / 180.0f;

        Vector3 position;

        if (instantExecution)
        {
            // Instant mode jumps straight to the segment end, with the heading taken at the
            // carried start time.
            cellIndex = spline.SampleSpline(endTime, out position);

            _unit.transform.position = position;
            _unit.transform.rotation = AlignToSpline(_time);
        }
        else
        {
            // Advances spline time by the fixed timestep after each physics tick. Samples that
            // return a negative index leave the transform untouched.
            while (_time < endTime)
            {
                cellIndex = spline.SampleSpline(_time, out position);

                if (cellIndex >= 0)
                {
                    _unit.transform.position = position;

                    Quaternion targetRotation = AlignToSpline(_time);

                    // Perlin noise mapped to -1..1 adds a small heading wobble that grows with the
                    // turn bucket. Example: Turn180 gives 45/180 = 0.25, so the wobble is at most
                    // 0.125 degrees and the noise runs 2.25 times faster.
                    humanity.y = ((Mathf.PerlinNoise(Time.time * (1.0f + (_humanitySpeed * turnHumanity)), 500.0f) * 2.0f) - 1.0f) * _humanityAmount * turnHumanity;

                    _unit.transform.rotation = Quaternion.RotateTowards(_unit.transform.rotation, targetRotation, _turnSpeed * Time.deltaTime);

                    _unit.transform.Rotate(Vector3.up, humanity.y);
                }

                yield return new WaitForFixedUpdate();
                _time += Time.fixedDeltaTime;
            }
        }

        //If we're at the last segment of the spline or we had our animation interrupted set ourself up to recalculate spline next movement
        if(lastMove || _interrupted)
        {
            spline = null;
            _currentMovementCells = null;
            _time = -1;
        }
    }

    private Quaternion AlignToSpline(float time)
    {
        Quaternion targetRotation;

        Vector3 vectorPositive;
        Vector3 vectorNegative;

        // Heading comes from the chord between a point slightly ahead and one further behind,
        // which smooths it over nearby control points. Reverse mode flips it so the vehicle faces
        // backward along the path.
        spline.SampleSpline(time + (_predictionBias * _predictionDistance), out vectorPositive);
        spline.SampleSpline(time - ((1.0f - _predictionBias) * _predictionDistance), out vectorNegative);

        Vector3 splineDirection = vectorPositive - vectorNegative;

        if (_reverse)
        {
            splineDirection = -splineDirection;
        }

        targetRotation = Quaternion.LookRotation(splineDirection, Vector3.up);

        return targetRotation;
    }


    private TurnDegree GetTurnDirection(Vector3 forwardDirection, Vector3 targetDirection)
    {
        // Vector3.Angle is unsigned, between 0 and 180. The rounded result maps to a named turn
        // only when it is exactly 60, 120 or 180; any other value is treated as Straight.
        int degree = Mathf.RoundToInt(MathUtils.RoundToNearest(Vector3.Angle(forwardDirection, targetDirection), 60));

        if(degree > 180)
        {
            degree -= 180;
        }

        if(degree < -180)
        {
            degree += 180;
        }

        if (degree == 60)
        {
            return TurnDegree.Turn60;
        }

        if (degree == 120)
        {
            return TurnDegree.Turn120;
        }
        if (degree == 180)
        {
            return TurnDegree.Turn180;
        }

        return TurnDegree.Straight;
    }

    public void SnapToTerrainHeight()
    {
        PositionOnTerrain();
    }

    private void PositionOnTerrain()
    {
        // Probes the ground 4 units ahead of and behind the unit, casting down from height 100
        // over 110 units. This reaches terrain down to y = -10.
        Vector3 positivePoint = _unit.transform.position.WithY(100) + _unit.transform.forward.WithY(0.0f) * 4;
        Vector3 negativePoint = _unit.transform.position.WithY(100) - _unit.transform.forward.WithY(0.0f) * 4;

        Vector3 positiveNormal = Vector3.up;
        Vector3 negativeNormal = Vector3.up;

        RaycastHit hitResult;

        // A miss leaves the normal as up and drops the probe point to height 0.
        if (Physics.Raycast(new Ray(positivePoint, Vector3.down), out hitResult, 110.0f, LayerMasks.Mountains))
        {
            positivePoint = hitResult.point;
            positiveNormal = hitResult.normal;
        }
        else
        {
            positivePoint = positivePoint.WithY(0.0f);
        }

        if (Physics.Raycast(new Ray(negativePoint, Vector3.down), out hitResult, 110.0f, LayerMasks.Mountains))
        {
            negativePoint = hitResult.point;
            negativeNormal = hitResult.normal;
        }
        else
        {
            negativePoint = negativePoint.WithY(0.0f);
        }

        // Smooths the ground normal at a rate of 2 per second so the vehicle tilts gradually
        // instead of snapping to each new surface.
        _groundNormal = Vector3.Lerp(_groundNormal, (positiveNormal + negativeNormal) * 0.5f, Time.deltaTime * 2.0f);

        // Pitch follows the line between the two ground points, and the vehicle sits midway
        // between them.
        _unit.transform.rotation = Quaternion.LookRotation(positivePoint - negativePoint, _groundNormal);

        _unit.transform.position = (positivePoint + negativePoint) * 0.5f;
    }

    /// <summary>
    /// Sets the flag that makes the running move step drop the spline and cell cache when it
    /// finishes, so the next move rebuilds from scratch.
    /// </summary>
    public void InteruptMoveAnimation()
    {
        _interrupted = true;
        StopDustParticles();
        _velocity = 0.0f;
        _wheelTurn = 0.0f;
    }

    private IEnumerator AimTurretRoutine(Vector3 targetdirection)
    {
	    if(_turret != null)
	    {
            // The turret's model axis is offset by -90 degrees about X from the look direction,
            // and only the horizontal part of the aim is kept.
            _currentTurretRotation = Quaternion.LookRotation(targetdirection.WithY(0.0f), Vector3.up) * Quaternion.Euler(-90.0f, 0.0f, 0.0f);
            _turretAimTarget = 1.0f;

            while (_turretAimPhase != _turretAimTarget)
            {
                yield return null;
            }
        }
    }

    private IEnumerator ResetTurretRoutine()
    {
        if (_turret != null)
        {
            _turretAimTarget = 0.0f;

            while (_turretAimPhase != _turretAimTarget)
            {
                yield return null;
            }

            _currentTurretRotation = Quaternion.identity;
        }
    }

    public IEnumerator PlayDirectAttackAnimation(ITargetable target, bool victory)
    {
        // Direct attacks wait for the muzzle particles to finish; indirect attacks do not.
        yield return StartCoroutine(AttackAnimation(target, _directCombatHitEffect, _directCombatMuzzleEffect, _directMuzzleSocket.GetTransform(), true));
    }

    public IEnumerator PlayIndirectAttackAnimation(IndirectCombatAction action, ITargetable target, bool success)
    {        
        yield return StartCoroutine(AttackAnimation(target, _indirectCombatHitEffect, _indirectCombatMuzzleEffect, _indirectMuzzleSocket.GetTransform(), false));
    }

    public IEnumerator AttackAnimation(ITargetable target, string hitEffect, string muzzleEffect, Transform muzzleTransform, bool waitForMuzzleEffect)
    {
	    if(_turret != null)
	    {
            yield return StartCoroutine(AimTurretRoutine(_turret.position - target.GetCell().Position));
        }

        yield return new WaitForSeconds(0.15f);

        _animator.SetTrigger("Shoot");

        ParticleHandler particles = null;

        if(muzzleTransform != null && !string.IsNullOrEmpty(muzzleEffect))
        {
            ObjectFactory.Prefetch(muzzleEffect)
                .Position(muzzleTransform.position)
			    .Rotation(muzzleTransform.rotation)
				.Spawn()
                .GetComponent(out particles);
        }


        if (!string.IsNullOrEmpty(hitEffect))
        {
            Vector3 targetPosition = target.GetCell().Position;

            if (target is Unit unit)
            {
                IMoveAnimator unitMoveAnimator = unit.GetComponentInChildren<IMoveAnimator>();

                if(unit != null  && unitMoveAnimator != null)
                {
                    targetPosition = unitMoveAnimator.VisualOrigin;
                }
            }

            ObjectFactory.Prefetch(hitEffect).Position(targetPosition).Spawn();

            yield return new WaitForSeconds(0.35f);
        }

        if (waitForMuzzleEffect && particles != null)
        {
            bool hold = true;

            // Listens for the named "muzzle" completion first and falls back to the handler's
            // general completion event when that registration returns false.
            if(!particles.AddCompletionListener("muzzle", () => hold = false))
            {
                particles.onParticlesComplete.AddListener(() => hold = false);
            }

            WaitForSeconds wait = new WaitForSeconds(0.1f);

            while (hold)
            {
                yield return wait;
            }
        }

        // Started without waiting, so the attack coroutine returns while the turret is still
        // swinging back.
        StartCoroutine(ResetTurretRoutine());
    }

    public void OnHeal()
    {
        if(_damagedEffectInstance != null)
        {
            _damagedEffectInstance.GetComponent<ParticleSystem>().Stop();
        }
    }

    public void OnTakeHit(Health health, CellObject source)
    {
    }
}
