/*
 * Drives one infantry soldier's Mecanim animator, transform, weapon models and sounds in response
 * to squad-level commands. Each public routine sets an InfantryAnimationState on entry and returns
 * it to None when done, and SetAnimationState raises onChangeAnimationState only on a real change.
 * A soldier made injured with SetInjured is pinned to a carrier: it copies the carrier's pose in
 * LateUpdate and shows or hides its renderers from the carrier's state events. Injure and Die run
 * ragdoll-then-sink tweens, and weapon switches fade materials. Initialize must run before Injure,
 * SetInjured release or the sound-playing attacks, since they read _squadAnimator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class InfantryAnimator : MecanimAnimator
{
    /// <summary>
    /// Raised by SetAnimationState only on a real change; an injured soldier subscribes to its
    /// carrier's event in SetInjured.
    /// </summary>
    public AnimatingEvent onChangeAnimationState = new AnimatingEvent();

    public class AnimatingEvent : UnityEvent<InfantryAnimationState>
    {
    }

    /// <summary>
    /// MoveRoutine draws one random speed from this range per move, not per frame.
    /// </summary>
    [SerializeField]
    FloatRange _runSpeed;

    /// <summary>
    /// Passed as the turn speed to every FaceDirectionRoutine call in this class.
    /// </summary>
    [SerializeField]
    float _fullTurnSpeed = 1.5f;

    /// <summary>
    /// MoveRoutine multiplies this by 10 to get degrees per second for RotateTowards; for example,
    /// 18 gives 180 degrees per second.
    /// </summary>
    [SerializeField]
    float _turnSpeed;

    [SerializeField]
    float _avoidanceForce;

    /// <summary>
    /// Seconds GrenadeAttackRoutine keeps the GrenadeAttack state after the throw animation exits.
    /// </summary>
    [SerializeField]
    float _grenadePause = 1.0f;

    /// <summary>
    /// Length of each fade in HideWeaponRoutine and ShowWeaponRoutine.
    /// </summary>
    [SerializeField]
    float _weaponSwithTime = 0.25f;

    /// <summary>
    /// Seconds the ragdoll stays active in Injure and Die before StopRagdoll and the sink.
    /// </summary>
    [SerializeField]
    float _ragdollTime = 2.0f;

    /// <summary>
    /// Duration of the 2-unit downward sink tween in Injure and Die.
    /// </summary>
    [SerializeField]
    float _sinkTime = 1.0f;

    /// <summary>
    /// Range for the seconds GunAttackRoutine waits before clearing AttackNumber.
    /// </summary>
    [SerializeField]
    FloatRange _attackTime;

    [SerializeField]
    bool _debugCollisionAvoidance;

    /// <summary>
    /// Its transform is the RPG launch origin and the gizmo origin.
    /// </summary>
    [SerializeField]
    TransformSocket _weaponSocket;

    /// <summary>
    /// Point in the socket's local space where the RPG effect is fired from.
    /// </summary>
    [SerializeField]
    Vector3 _rpgMuzzleOffset;

    Ragdoll _ragdoll;

    /// <summary>
    /// None means idle, which IsAnimating reports as false; change it only through
    /// SetAnimationState so listeners stay in step.
    /// </summary>
    InfantryAnimationState _animationState;

    /// <summary>
    /// Filled on the first ShowRenderers call, including inactive children, and reused afterwards.
    /// </summary>
    List<Renderer> _renderers = new List<Renderer>();

    public bool IsAnimating
    {
        get
        {
            // A carried soldier runs no routines of its own, so it reports whether its carrier is
            // busy.
            if (IsInjured)
            {
                return _carryingSoldier.IsAnimating;
            }

            return _animationState != InfantryAnimationState.None;
        }
    }

    public bool IsMoving
    {
        get
        {
            return _animationState == InfantryAnimationState.MoveRoutine;
        }
    }

    public float RagdollTime
    {
        get
        {
            return _ragdollTime;
        }
    }

    public float SinkTime
    {
        get
        {
            return _sinkTime;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // A random phase keeps squad members' idle loops out of sync; SetInjured later copies the
        // carrier's value so a carried pair matches.
        _animator.SetFloat("IdleOffset", Random.value);

        _ragdoll = GetComponent<Ragdoll>();
    }

    void Start()
    {
        // Shows only slot 0 (Rifle), so every slot must hold a renderer by now, because each one
        // is dereferenced.
        for (int i = 0; i < _weapons.Length; i++)
        {
            _weapons[i].gameObject.SetActive(i == 0);
        }

        _unit = GetComponentInParent<Unit>();
    }

    void SetAnimationState(InfantryAnimationState state)
    {
        // The early return keeps listeners from getting repeat events for the same state.
        if (state == _animationState)
        {
            return;
        }

        _animationState = state;
        onChangeAnimationState.Invoke(state);
    }

    SquadAnimator _squadAnimator;
    /// <summary>
    /// Sets the squad link that Injure, SetInjured, the attack sounds and the cell lookups depend
    /// on.
    /// </summary>
    public void Initialize(SquadAnimator squadAnimator)
    {
        _squadAnimator = squadAnimator;
    }

    /// <summary>
    /// The ragdoll starts after a random 0.01–0.2 s delay so a squad does not collapse in unison. A
    /// friendly soldier stops there. Any other soldier is detached and disabled, held in ragdoll
    /// for _ragdollTime, sunk 2 units over _sinkTime with a quad ease-in, then hidden and put back
    /// at its old parent's origin with the component re-enabled.
    /// </summary>
    public void Injure()
    {
        var sequence = Retro.RetroTween.Single(this, "Ragdoll")
            .Wait(Random.Range(0.01f, 0.2f))
            .Action((o) =>
            {
                _ragdoll.ActivateRagdoll();
            });

        if (_squadAnimator.Unit.PlayerType != PlayerType.Friendly)
        {
            // The parent is saved because the sink happens in world space, and the final action
            // must reattach the soldier.
            var oldParent = transform.parent;
            transform.SetParent(null);

            enabled = false;

            Retro.RetroTweenMove.MoveTo(
                sequence.Wait(_ragdollTime).Action((o) =>
                {
                    _ragdoll.StopRagdoll();
                }),
                gameObject,
                transform.position - Vector3.up * 2.0f,
                _sinkTime
                )
                .EaseQuadIn()
                .Then()
                .Action((o) =>
                {
                    gameObject.SetActive(false);
                    transform.SetParent(oldParent);
                    transform.localPosition = Vector3.zero;
                    enabled = true;
                });
        }

        // One Execute runs the whole chain; in the non-friendly case MoveTo has extended this same
        // sequence.
        sequence.Execute();
    }

    /// <summary>
    /// Runs the same ragdoll-and-sink chain as Injure, but ends by destroying the object instead of
    /// restoring it. It does nothing when ActiveAndEnabled is false.
    /// </summary>
    public void Die()
    {
        if (!ActiveAndEnabled)
        {
            return;
        }

        transform.SetParent(null);

        Retro.RetroTweenMove.MoveTo(
            Retro.RetroTween.Single(this, "Ragdoll")
                .Wait(Random.Range(0.01f, 0.2f))
                .Action((o) =>
                {
                    _ragdoll.ActivateRagdoll();
                })
                .Wait(_ragdollTime)
                .Action((o) =>
                {
                    _ragdoll.StopRagdoll();
                }),
            gameObject,
            transform.position - Vector3.up * 2.0f,
            _sinkTime
        )
        .EaseQuadIn()
        .Then()
        .Action((o) =>
        {
            Destroy(gameObject);
        })
        .Execute();

        enabled = false;
    }

    /// <summary>
    /// Holds one renderer per Weapon value, indexed by the enum's integer; the five slots match the
    /// five Weapon members.
    /// </summary>
    [EnumIndexed(typeof(Weapon))]
    SkinnedMeshRenderer[] _weapons = new SkinnedMeshRenderer[5];

    public void SetWeaponModel(Weapon weapon, GameObject modelObject)
    {
        // modelObject must carry a SkinnedMeshRenderer; the slot is replaced, not added to.
        _weapons[(int)weapon] = modelObject.GetComponent<SkinnedMeshRenderer>();
    }

    void SwitchWeapon(Weapon weapon)
    {
        // When active, the old weapon fades out while the new one fades in at the same time.
        // Otherwise only the choice is recorded and visibility is left as it is.
        if (ActiveAndEnabled)
        {
            StartCoroutine(HideWeaponRoutine(_currentWeapon));
            StartCoroutine(ShowWeaponRoutine(weapon));
        }

        _currentWeapon = weapon;
    }

    public enum Weapon
    {
        Rifle,
        Sniper,
        Flamethrower,
        MetalDetector,
        RPG,
    }

    Weapon _currentWeapon;

    void LateUpdate()
    {
        // Runs after the frame's movement and animation so the carried soldier stays locked to its
        // carrier's final pose.
        if (_carryingSoldier != null)
        {
            transform.position = _carryingSoldier.transform.position;
            transform.rotation = _carryingSoldier.transform.rotation;
        }
    }

    bool IsInjured
    {
        get { return _carryingSoldier != null; }
    }

    InfantryAnimator _carryingSoldier;

    /// <summary>
    /// A non-null argument binds this soldier to a carrier, and null releases it. The animator
    /// float CarryingInjured is 1 on the carried soldier, 0.5 on its carrier and 0 when unpaired.
    /// </summary>
    public void SetInjured(InfantryAnimator carryingSoldier)
    {
        var wasInjured = IsInjured;
        // Binding to the same carrier again is a no-op, so listeners are not added twice.
        if (IsInjured && carryingSoldier == _carryingSoldier && _carryingSoldier != null)
        {
            return;
        }

        if (_ragdoll != null)
        {
            // Any change of binding turns the ragdoll off, so physics and the animator do not
            // fight.
            _ragdoll.DeactivateRagdoll();
        }

        // The old carrier is reset and unsubscribed, so its state changes no longer toggle this
        // soldier's renderers.
        if (_carryingSoldier != null && carryingSoldier != _carryingSoldier)
        {
            _carryingSoldier._animator.SetFloat("CarryingInjured", 0.0f);

            _carryingSoldier.onChangeAnimationState.RemoveListener(HandleChangeAnimationState);
        }

        _carryingSoldier = carryingSoldier;

        _animator.SetFloat("CarryingInjured", IsInjured ? 1.0f : 0.0f);

        if (IsInjured)
        {
            transform.position = _carryingSoldier.transform.position;
            transform.rotation = _carryingSoldier.transform.rotation;

            _carryingSoldier._animator.SetFloat("CarryingInjured", 0.5f);

            _carryingSoldier.onChangeAnimationState.AddListener(HandleChangeAnimationState);

            // Copying the carrier's idle phase keeps the two bodies' idle loops matched.
            _animator.SetFloat("IdleOffset", _carryingSoldier._animator.GetFloat("IdleOffset"));

            // Both animators restart Locomotion at normalized time 0 so the carry animations line
            // up frame for frame.
            _animator.Play("Locomotion", 0, 0.0f);
            _carryingSoldier._animator.Play("Locomotion", 0, 0.0f);
        }
        else if (!IsInjured && wasInjured)
        {
            // On release the soldier returns to its squad cell slot, gets a fresh idle phase and
            // becomes visible again.
            transform.position = _squadAnimator.GetCellPosition(this);

            _animator.SetFloat("IdleOffset", Random.value);

            ShowRenderers(true);
        }
    }

    void HandleChangeAnimationState(InfantryAnimationState state)
    {
        // Since && binds tighter than ||, renderers show when there is no carrier, or when the
        // carrier is not in ambush stance and is moving or idle. For example, a carrier entering
        // GunAttack hides the carried soldier.
        ShowRenderers(_carryingSoldier == null || !_carryingSoldier._animator.GetBool("AmbushStance") && (state == InfantryAnimationState.MoveRoutine || state == InfantryAnimationState.None));
    }

    void ShowRenderers(bool show)
    {
        // The children's renderers are collected only once; renderers added later are not picked
        // up.
        if (_renderers.Count == 0)
        {
            GetComponentsInChildren<Renderer>(true, _renderers);
        }

        foreach (var renderer in _renderers)
        {
            renderer.enabled = show;
        }
    }

    public Coroutine Move(Vector3 point, bool stopAtEnd)
    {
        // Any running move is stopped first, even when the method then returns null, so two
        // MoveRoutines never drive the transform together.
        if (_moveRoutine != null)
        {
            StopCoroutine(_moveRoutine);
        }

        if (!ActiveAndEnabled)
        {
            return null;
        }

        _moveRoutine = null;
        if (ActiveAndEnabled)
        {
            _moveRoutine = StartCoroutine(MoveRoutine(point, stopAtEnd));
        }

        return _moveRoutine;
    }

    Coroutine _moveRoutine;
    /// <summary>
    /// Set by InteruptMove and read when MoveRoutine reaches its point; it is reset at the start of
    /// each normal move.
    /// </summary>
    bool _interrupted;

    IEnumerator MoveRoutine(Vector3 point, bool stopAtEnd)
    {
        if (CommandManager.Instance.InstantExecution)
        {
            // The model faces along the negative of its travel direction, so look rotations here
            // negate the direction, as FaceDirectionRoutine also does.
            transform.rotation = Quaternion.LookRotation(-(point - transform.position).WithY(0));
            transform.position = point.WithY(TerrainManager.Instance.GetHeightAtPoint(point));

            yield break;
        }

        // A carried soldier does not travel itself. It plays the run blend while its carrier is
        // animating, and waits one frame first so the carrier can enter its own state before
        // IsAnimating is polled.
        if (_carryingSoldier != null)
        {
            _animator.SetFloat("MovementSpeed", 1.0f);

            yield return null;

            while (_carryingSoldier.IsAnimating)
            {
                yield return null;
            }

            _animator.SetFloat("MovementSpeed", 0.0f);

            yield break;
        }

        _animator.SetFloat("MovementSpeed", 1.0f);

        _interrupted = false;

        SetAnimationState(InfantryAnimationState.MoveRoutine);

        // This is a squared distance, so the 0.1 threshold stops the loop within about 0.316 units
        // of the point.
        var distance = (point.WithY(0) - transform.position.WithY(0)).sqrMagnitude;
        var speed = _runSpeed.ChooseRandom();

        var direction = (point.WithY(0) - transform.position.WithY(0)).normalized;

        while (distance > 0.1f)
        {
            // The height is sampled at the position before this step, so the soldier lags terrain
            // slopes by one step. At speed 4 and a 0.02 s delta, each step covers 0.08 units.
            transform.position = (transform.position + direction.normalized * speed * Time.deltaTime).WithY(TerrainManager.Instance.GetHeightAtPoint(transform.position));
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(-direction), _turnSpeed * 10.0f * Time.deltaTime);

            var toDestination = point.WithY(0) - transform.position.WithY(0);
            distance = toDestination.sqrMagnitude;
            // The direction is recomputed each step, so the path corrects itself toward the point.
            direction = toDestination.normalized;

            yield return new WaitForFixedUpdate();
        }

        // Otherwise MovementSpeed stays at 1, so a chained move keeps the run cycle going without
        // a stop.
        if (stopAtEnd || _interrupted || CommandManager.HasInstance && CommandManager.Instance.InstantExecution)
        {
            StopRunning();
        }

        SetAnimationState(InfantryAnimationState.None);
    }

    public void StopRunning()
    {
        _animator.SetFloat("MovementSpeed", 0.0f);
    }

    public void SnapToTerrainHeight()
    {
        transform.position = transform.position.WithY(TerrainManager.Instance.GetHeightAtPoint(transform.position));
    }

    /// <summary>
    /// This only stops the run animation and flags the move. The routine still travels to its
    /// point, then zeroes the speed and resets the state.
    /// </summary>
    public void InteruptMove()
    {
        StopRunning();

        _interrupted = true;
    }

    Unit _unit;

    public IEnumerator DisbandRoutine()
    {
        if (!ActiveAndEnabled)
        {
            yield break;
        }

        // The offset from the cell centre is scaled by 100 to give a far target in the same
        // outward direction; a soldier 1 unit east of the cell centre heads 101 units east.
        var moveRoutine = StartCoroutine(MoveRoutine(transform.position + (transform.position - _unit.Cell.Position) * 100.0f, false));
        // After a random 0.25–0.5 s delay the soldier shrinks to zero over another 0.25–0.5 s, and
        // the walk is stopped only once the shrink completes.
        yield return Retro.RetroTweenScale.ScaleTo(Retro.RetroTween.New(transform, "Disband").Wait(Random.Range(0.25f, 0.5f)), gameObject, Vector3.zero, Random.Range(0.25f, 0.5f))
            .Then()
            .Execute().TheCoroutine;

        StopCoroutine(moveRoutine);

        SetAnimationState(InfantryAnimationState.None);
    }

    public IEnumerator GunAttackRoutine(Vector3 target, bool kneel, bool victory)
    {
        if (!ActiveAndEnabled)
        {
            yield break;
        }

        SetAnimationState(InfantryAnimationState.GunAttack);

        _animator.SetBool("AmbushStance", false);

        if (kneel)
        {
            // Kneeling uses attack animation 2 and standing uses 1; the ActionTrigger below starts
            // whichever is chosen.
            _animator.SetInteger("AttackNumber", 2);
        }
        else
        {
            _animator.SetInteger("AttackNumber", 1);
        }

        _animator.SetTrigger("ActionTrigger");

        // gunFireSound is indexed by the squad's InfantryType integer, so the list needs an entry
        // for each type used.
        SoundFactory.Prefetch(_infantrySoundBoard.gunFireSound[(int)_squadAnimator.InfantryType]).SetPosition(transform.position).Play();

        // The turn is started but not awaited, so the soldier rotates while firing.
        StartCoroutine(FaceDirectionRoutine(target - transform.position, _fullTurnSpeed));

        yield return new WaitForSeconds(_attackTime.ChooseRandom());

        _animator.SetInteger("AttackNumber", 0);

        // Waits up to 2 s for the animator to report re-entering Locomotion before clearing the
        // state.
        yield return WaitForStateEvent("LocomotionEnter", 2.0f);

        SetAnimationState(InfantryAnimationState.None);
    }

    public IEnumerator ClaymoreRoutine(Vector3 startPosition, Vector3 targetPosition, bool success)
    {
        if (!ActiveAndEnabled)
        {
            yield break;
        }

        SetAnimationState(InfantryAnimationState.ClaymoreAmbush);

        var finalPosition = targetPosition;
        SoundFactory.Prefetch(_infantrySoundBoard.rpgSound).SetPosition(transform.position).Play();

        // The effect is spawned at the squad's position and fired from the squad transform with no
        // offset.
        var effect = ObjectFactory.Prefetch("ClaymoreEffect").Position(_squadAnimator.transform.position).Spawn().GetComponent<BaseWeaponEffect>();
        yield return effect.Fire(_squadAnimator.transform, Vector3.zero, targetPosition);

        SetAnimationState(InfantryAnimationState.None);
    }

    public IEnumerator RPGRoutine(Vector3 targetPosition, bool success)
    {
        if (!ActiveAndEnabled)
        {
            yield break;
        }

        SetAnimationState(InfantryAnimationState.FireRPG);

        SwitchWeapon(Weapon.RPG);

        _animator.SetInteger("AttackNumber", 5);
        _animator.SetTrigger("ActionTrigger");

        // The turn is awaited here, unlike in GunAttackRoutine, so the rocket leaves only after
        // the soldier faces the target.
        yield return StartCoroutine(FaceDirectionRoutine(targetPosition - transform.position, _fullTurnSpeed));

        yield return new WaitForSeconds(0.75f);

        var finalPosition = targetPosition;
        // On a miss, the aim vector is pushed by a random vector up to half its length, then
        // tripled from the muzzle. A 10-unit shot is bent by up to 5 units and lands about 30
        // units out.
        if (!success)
        {
            var startPosition = _weaponSocket.GetTransform(transform).position;

            var toTarget = finalPosition - startPosition;
            toTarget += Random.insideUnitSphere * toTarget.magnitude * 0.5f;

            finalPosition = startPosition + toTarget * 3.0f;
        }

        SoundFactory.Prefetch(_infantrySoundBoard.rpgSound).SetPosition(transform.position).Play();

        var effect = ObjectFactory.Prefetch("RPGEffect").Position(finalPosition).Spawn().GetComponent<BaseWeaponEffect>();
        // Fire gets the socket transform and the muzzle offset, so the launch follows the animated
        // weapon bone.
        yield return effect.Fire(_weaponSocket.GetTransform(transform), _rpgMuzzleOffset, finalPosition);

        // Waits up to 5 s for the fire animation to exit, then clears AttackNumber and returns to
        // the rifle.
        yield return WaitForStateEvent("FireRPGExit", 5.0f);

        _animator.SetInteger("AttackNumber", 0);
        SwitchWeapon(Weapon.Rifle);

        SetAnimationState(InfantryAnimationState.None);
    }

    public IEnumerator SnipeRoutine(Vector3 targetPosition)
    {
        if (!ActiveAndEnabled)
        {
            yield break;
        }

        SetAnimationState(InfantryAnimationState.Snipe);

        SwitchWeapon(Weapon.Sniper);

        _animator.SetInteger("AttackNumber", 6);
        _animator.SetTrigger("ActionTrigger");

        yield return StartCoroutine(FaceDirectionRoutine(targetPosition - transform.position, _fullTurnSpeed));

        // The shot sound is delayed 1 s after facing, and no projectile effect is spawned.
        yield return new WaitForSeconds(1.0f);

        SoundFactory.Prefetch(_infantrySoundBoard.snipeSound).SetPosition(transform.position).Play();

        yield return WaitForStateEvent("SnipeExit", 5.0f);

        _animator.SetInteger("AttackNumber", 0);
        SwitchWeapon(Weapon.Rifle);

        SetAnimationState(InfantryAnimationState.None);
    }

    public IEnumerator MineSweepRoutine()
    {
        if (!ActiveAndEnabled)
        {
            yield break;
        }

        SetAnimationState(InfantryAnimationState.MineSweep);

        SwitchWeapon(Weapon.MetalDetector);

        _animator.SetInteger("AttackNumber", 3);
        _animator.SetTrigger("ActionTrigger");

        SoundFactory.Prefetch(_infantrySoundBoard.mineSweepSound).SetPosition(transform.position).Play();

        // Faces along the line from the unit's cell centre out to this soldier.
        yield return StartCoroutine(FaceDirectionRoutine(transform.position - _unit.Cell.Position, _fullTurnSpeed));

        yield return WaitForStateEvent("MineSweepExit", 5.0f);

        _animator.SetInteger("AttackNumber", 0);
        SwitchWeapon(Weapon.Rifle);

        SetAnimationState(InfantryAnimationState.None);
    }

    public IEnumerator GrenadeAttackRoutine(Vector3 target)
    {
        if (!ActiveAndEnabled)
        {
            yield break;
        }

        SetAnimationState(InfantryAnimationState.GrenadeAttack);

        _animator.SetInteger("AttackNumber", 4);
        _animator.SetTrigger("ActionTrigger");

        SoundFactory.Prefetch(_infantrySoundBoard.grenadeSound).SetPosition(transform.position).Play();

        yield return StartCoroutine(FaceDirectionRoutine(target - transform.position, _fullTurnSpeed));

        // Waits up to 4.2 s for the throw animation to exit, then holds the state for
        // _grenadePause.
        yield return WaitForStateEvent("ThrowGrenadeExit", 4.2f);

        _animator.SetInteger("AttackNumber", 0);

        yield return new WaitForSeconds(_grenadePause);

        SetAnimationState(InfantryAnimationState.None);
    }

    public Coroutine FaceDirection(Vector3 targetDirection)
    {
        if (!ActiveAndEnabled)
        {
            return null;
        }

        return StartCoroutine(FaceDirectionRoutine(targetDirection, _fullTurnSpeed));
    }

    public Coroutine FaceTarget(Vector3 targetPosition)
    {
        if (!ActiveAndEnabled)
        {
            return null;
        }

        return StartCoroutine(FaceDirectionRoutine(targetPosition - transform.position, _fullTurnSpeed));
    }

    protected override IEnumerator FaceDirectionRoutine(Vector3 targetDirection, float fullTurnSpeed)
    {
        // Every facing request in this class passes through here negated, to match the reversed
        // forward axis used in MoveRoutine.
        return base.FaceDirectionRoutine(-targetDirection, fullTurnSpeed);
    }

    public IEnumerator EnterAmbushStanceRoutine(bool immediate)
    {
        SetAnimationState(InfantryAnimationState.EnterAmbush);

        if (immediate)
        {
            _animator.SetBool("AmbushStance", true);

            // An immediate entry sets the bool and cuts with zero blend straight into the kneeling
            // state at 80 percent of its length.
            _animator.CrossFade("Base Layer.Ambush.Ambush_Kneeling", 0.0f, 0, 0.8f);
        }
        else
        {
            // The random 0–0.4 s delay and 0.8–1.2 playback speed stagger squad members entering
            // ambush.
            yield return new WaitForSeconds(Random.value * 0.4f);

            _animator.SetFloat("AmbushSpeed", Random.Range(0.8f, 1.2f));
            _animator.SetBool("AmbushStance", true);

            yield return WaitForStateEvent("AmbushReady", 3.0f);
        }

        SetAnimationState(InfantryAnimationState.None);
    }

    public Coroutine TryExitAmbush(bool immediate)
    {
        if (!ActiveAndEnabled)
        {
            return null;
        }

        // Only when layer 0 is in a state tagged AmbushState does the caller get a coroutine to
        // wait on. Otherwise an immediate exit still runs to clear the bool and the state, and
        // null is returned.
        if (_animator.GetCurrentAnimatorStateInfo(0).IsTag("AmbushState"))
        {
            return StartCoroutine(ExitAmbushStanceRoutine(immediate));
        }
        else
        {
            StartCoroutine(ExitAmbushStanceRoutine(true));

            return null;
        }
    }

    IEnumerator ExitAmbushStanceRoutine(bool immediate)
    {
        SetAnimationState(InfantryAnimationState.ExitAmbush);

        if (immediate)
        {
            _animator.SetBool("AmbushStance", false);

            // The zero-length cross-fade jumps straight to Locomotion with no blend.
            _animator.CrossFade("Base Layer.Locomotion", 0.0f);
        }
        else
        {
            yield return new WaitForSeconds(Random.value * 0.4f);

            _animator.SetFloat("AmbushSpeed", Random.Range(0.8f, 1.2f));
            _animator.SetBool("AmbushStance", false);

            yield return WaitForStateEvent("AmbushExit", 3.0f);
        }

        SetAnimationState(InfantryAnimationState.None);
    }

    void AlignToNormal(Vector3 normal, float time)
    {
        // Converts Euler angles from 0–360 to a signed form, so 350 becomes -10, before the 0.25 s
        // rotate tween.
        var targetRotation = Quaternion.LookRotation(transform.forward, normal).eulerAngles;
        if (targetRotation.x > 180)
        {
            targetRotation.x = -(360.0f - targetRotation.x);
        }
        if (targetRotation.y > 180)
        {
            targetRotation.y = -(360.0f - targetRotation.y);
        }
        if (targetRotation.z > 180)
        {
            targetRotation.z = -(360.0f - targetRotation.z);
        }

        Retro.RetroTweenRotate.RotateTo(Retro.RetroTween.Single(transform, "NormalAlign"), gameObject, targetRotation, 0.25f)
            .Then()
            .Execute();
    }

    public IEnumerator TakeHitRoutine()
    {
        // A soldier in ambush first plays the animated exit and is waited on, so the hit does not
        // cut the kneel mid-pose.
        var ambush = TryExitAmbush(false);
        if (ambush != null)
        {
            yield return ambush;
        }

        SetAnimationState(InfantryAnimationState.TakeHit);

        // A random 0–0.5 s delay keeps hits across a squad from landing on the same frame.
        yield return new WaitForSeconds(Random.Range(0.0f, 0.5f));

        Injure();

        yield return WaitForStateEvent("LocomotionEnter", 3.0f);

        SetAnimationState(InfantryAnimationState.None);
    }

    IEnumerator HideWeaponRoutine(Weapon weapon)
    {
        // Renderer.material gives this renderer its own material instance, so the fade does not
        // affect other soldiers sharing the asset.
        var material = _weapons[(int)weapon].material;

        var duration = new Duration(_weaponSwithTime);
        while (!duration.HasElapsed)
        {
            // Alpha follows the remaining proportion from 1 to 0, then is forced to exactly 0
            // before the model is deactivated.
            material.color = material.color.WithAlpha(duration.ProportionRemaining);
            yield return null;
        }

        material.color = material.color.WithAlpha(0.0f);

        _weapons[(int)weapon].gameObject.SetActive(false);
    }

    IEnumerator ShowWeaponRoutine(Weapon weapon)
    {
        // The model is activated first so it is visible throughout the fade-in, with alpha rising
        // from 0 to 1.
        _weapons[(int)weapon].gameObject.SetActive(true);

        var material = _weapons[(int)weapon].material;

        var duration = new Duration(_weaponSwithTime);
        while (!duration.HasElapsed)
        {
            material.color = material.color.WithAlpha(duration.ProportionElapsed);
            yield return null;
        }

        material.color = material.color.WithAlpha(1.0f);
    }

    public void OnUnstored()
    {
        // Reapplies the carry parameters and pose from SetInjured without re-subscribing or
        // restarting Locomotion.
        _animator.SetFloat("CarryingInjured", IsInjured ? 1.0f : 0.0f);

        if (IsInjured)
        {
            transform.position = _carryingSoldier.transform.position;
            transform.rotation = _carryingSoldier.transform.rotation;

            _carryingSoldier._animator.SetFloat("CarryingInjured", 0.5f);
        }
    }

    [System.Serializable]
    public class InfantrySoundBoard
    {
        /// <summary>
        /// Holds one sound prototype per InfantryType, read by integer index in GunAttackRoutine.
        /// </summary>
        [SoundPrototype(typeof(InfantryType))]
        public List<string> gunFireSound;

        [SoundPrototype]
        public string grenadeSound;

        [SoundPrototype]
        public string mineSweepSound;

        [SoundPrototype]
        public string snipeSound;

        [SoundPrototype]
        public string rpgSound;
    }

    public enum InfantryType
    {
        ANA_Infantry,
        MIL_Infantry,
        TAL_Infantry,
        US_Infantry,
        US_SF,
        ANA_SF,
        UK_Infantry,
        USMC_Infantry,
    }

    public enum InfantryAnimationState
    {
        None,
        MoveRoutine,
        GunAttack,
        MineSweep,
        GrenadeAttack,
        EnterAmbush,
        ExitAmbush,
        TakeHit,
        Snipe,
        FireRPG,
        ClaymoreAmbush,
    }

    [SerializeField]
    InfantrySoundBoard _infantrySoundBoard;

    void OnDrawGizmos()
    {
        // Draws the RPG muzzle point with a ray along the socket's up axis, to check
        // _rpgMuzzleOffset in the editor.
        Gizmos.DrawRay(_weaponSocket.GetTransform(transform).TransformPoint(_rpgMuzzleOffset), _weaponSocket.GetTransform(transform).up);
    }
}
