/*
 * Tracks a cell object's hit points and breakdown state, and runs damage, death, breakdown and
 * repair as coroutines started on the CommandManager singleton, so callers can yield on them.
 * PreCellRegistration sets starting health and gathers listeners, and PostCellRegistration gathers
 * animators; both must run before any hit or breakdown routine. Damage and healing go through
 * SetHealth, which clamps into the min..max range and records the turn on which full health was
 * first lost. While broken down, the component is registered as an omission source on its unit,
 * and it also supplies the damaged status icon, tooltip and intel-map icon.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;

/// <summary>
/// A health component that keeps track of the current amount and maximum amount of health of a cell object.
/// </summary>
[RequireComponent(typeof(CellObject))]
public class Health : CellObjectBehaviour, IStatusIconDisplayer, IIntelMapIconModifier, IOmissionSource
{
    [Tooltip("The maximum number of health points that this cell object can have.")]
    [SerializeField, MinValue(1)]
    protected int _maxHealth = 2;

    /// <summary>
    /// Clamped into MinHealth..MaxHealth at registration, so a value of 5 with a max of 2 starts at
    /// 2.
    /// </summary>
    [Tooltip("The number of health points that this unit or structure starts with, values == 0 will default to Max Health")]
    [SerializeField, MinValue(0)]
    protected int _startingHealth = 0;

    /// <summary>
    /// SetHealth clamps to this floor, so with a value of 1 a hit never makes IsDead true, though
    /// listeners and the take-damage animation still run.
    /// </summary>
    [Tooltip("The lowest this cell object's health can be reduced to, values > 0 are immortal")]
    [SerializeField, MinValue(0)]
    protected int _minHealth = 0;

    [SerializeField]
    private bool _isVisibleInGarrison = false;

    [SaveValue]
    protected int _currentHealth = 0;

    [SaveValue]
    private bool _isBrokenDown = false;

    /// <summary>
    /// Holds the owner's Player.CurrentTurn from when health last dropped below full; healing does
    /// not reset it.
    /// </summary>
    [SaveValue]
    private int _damagedSinceTurn;

    public int MaxHealth => _maxHealth;
    public int CurrentHealth => _currentHealth;
    /// <summary>
    /// With max 2 and current 1 this gives 0.5.
    /// </summary>
    public float ProportionRemaining => (float)_currentHealth / (float)_maxHealth;
    public bool IsDamaged => _currentHealth < _maxHealth;
    public bool IsAlive => _currentHealth > 0;
    public bool IsDead => _currentHealth <= 0;
    public bool IsBrokenDown => _isBrokenDown;
    public int DamagedSinceTurn => _damagedSinceTurn;

    private ITakeDamageAnimator _takeDamageAnimator = null;
    private IDeathAnimator _deathAnimator = null;
    /// <summary>
    /// Gathered once from this object and its children at registration, so listeners added later
    /// are not notified.
    /// </summary>
    private IHealthListener[] _healthListeners = null;
    private IBreakdownAnimator _breakdownAnimator = null;
    private IBreakdownListener[] _breakdownListeners = null;

    public int IntelStatusIconPriority => -10;

    public bool IsVisibleInGarrison() => _isVisibleInGarrison;

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        // A starting health of 0 falls back to max, so with max 2 and min 0 the result is 2.
        _currentHealth = Mathf.Clamp(_startingHealth > 0 ? _startingHealth : _maxHealth, _minHealth, _maxHealth);

        _healthListeners = GetComponentsInChildren<IHealthListener>();
        // Unlike health listeners, breakdown listeners come only from this GameObject, not its
        // children.
        _breakdownListeners = GetComponents<IBreakdownListener>();
    }

    public override void PostCellRegistration()
    {
        // Any of these may be null; each routine checks for that before playing an animation.
        _takeDamageAnimator = GetComponentInChildren<ITakeDamageAnimator>();
        _deathAnimator = GetComponentInChildren<IDeathAnimator>();
        _breakdownAnimator = GetComponentInChildren<IBreakdownAnimator>();
    }

    public Coroutine TakeHit(int damageAmount, CellObject source)
    {
        // Started on the CommandManager rather than on this component, and the returned Coroutine
        // lets a caller wait until damage and death animations have played.
        return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(TakeHitRoutine(damageAmount, source));
    }

    [ContextMenu("Kill")]
    private void DebugKill()
    {
        Kill(null);
    }
    
    public Coroutine Kill(CellObject source)
    {
        // Deals exactly the current health as damage, so listeners see an ordinary hit; at 0
        // health nothing happens because the routine ignores non-positive damage.
        return TakeHit(_currentHealth, source);
    }

    [ContextMenu("Breakdown")]
    public Coroutine BreakDown()
    {
        return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(BreakdownRoutine());
    }

    [ContextMenu("RepairBreakdown")]
    public Coroutine RepairBreakdown()
    {
        return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(RepairBreakdownRoutine());
    }

    public void SetHealth(int amount)
    {
        // Only the first drop from full health is stamped, e.g. 2 to 1 with max 2, and not a later
        // 1 to 0.
        if (amount < _currentHealth && _currentHealth == _maxHealth)
        {
            _damagedSinceTurn = this._cellObject.Player.CurrentTurn;
        }

        // Damage of 5 from 2 health with min 0 gives -3 here, which is clamped to 0.
        _currentHealth = Mathf.Clamp(amount, _minHealth, _maxHealth);

        // When this object has a unit, it recomputes which actions it can perform after every
        // health change.
        if (_unit != null)
        {
            _unit.EvaluatePerformableActions();
        }
    }

    public void SetStartingHealth(int amount)
    {
        // Lowering the starting health also caps current health, but raising it never heals, and
        // it bypasses SetHealth, so DamagedSinceTurn and unit actions are not updated.
        _startingHealth = Mathf.Clamp(amount, _minHealth, _maxHealth);

        if (_currentHealth > _startingHealth)
        {
            _currentHealth = _startingHealth;
        }
    }

    public void ReplenishHealth(int amount)
    {
        SetHealth(_currentHealth + amount);
    }
    
    public void FullyReplenishHealth()
    {
        // Current health is never below 0, so adding MaxHealth always clamps to full; OnHeal fires
        // even if health was already full.
        ReplenishHealth(_maxHealth);

        for (int i = 0; i < _healthListeners.Length; i++)
        {
            _healthListeners[i].OnHeal();
        }
    }

    private IEnumerator BreakdownRoutine()
    {
        if (!_isBrokenDown)
        {
            // The flag and omission source are set before the animation, so a second BreakDown
            // during the animation is ignored.
            _isBrokenDown = true;
            _unit.AddOmissionSource(this);

            // Read before the animation plays and used only when this unit is an aircraft.
            Unit groundUnit = _unit.Cell.GetUnit(OccupancyType.Ground);

            // Play breakdown animation if one exists, and instant execution is not enabled.
            if (_breakdownAnimator != null && !SingletonBehaviour<CommandManager>.Instance.InstantExecution)
            {
                yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_breakdownAnimator.PlayBreakdownAnimation());
            }

            // If this unit is an aircraft, is flying over terrain it shouldn't be, then crashes on breakdown.
            if (_unit.UnitCategory == UnitCategory.Aircraft)
            {
                // An aircraft over an occupied cell is lost together with the ground unit, one
                // over a crash-mask terrain is lost alone, and elsewhere it survives.
                if (groundUnit != null)
                {
                    if (groundUnit.HasHealth)
                    {
                        // If there is another ground unit sharing this cell, have it take the damage if it can, then destroy this too.
                        groundUnit.Health.Kill(this.CellObject);
                    }

                    // Kill is not awaited, but its routine sets health before its first yield, so
                    // the IsAlive check below already sees the death.
                    Kill(this.CellObject);
                }
                else if (EnumMask.Contains(_chopperCrashMask, _unit.Cell.TerrainType))
                {
                    Kill(this.CellObject);
                }
            }

            // If this unit wasn't killed by the breakdown, call breakdown listeners.
            if (IsAlive)
            {
                // Listeners hear only about breakdowns that were survived, including crashes where
                // MinHealth kept the object alive.
                for (int i = 0; i < _breakdownListeners.Length; i++)
                {
                    _breakdownListeners[i].OnBreakdown();
                }

                if (_unit != null)
                {
                    _unit.EvaluatePerformableActions();
                }
            }
        }
    }

    private IEnumerator RepairBreakdownRoutine()
    {
        if (_isBrokenDown)
        {
            // This mirrors BreakdownRoutine: state is restored before the repair animation, so a
            // repeated call during it is ignored.
            _isBrokenDown = false;
            _unit.RemoveOmissionSource(this);

            // Play repair animation if one exists, and instant execution is not enabled.
            if (_breakdownAnimator != null && !SingletonBehaviour<CommandManager>.Instance.InstantExecution)
            {
                yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_breakdownAnimator.PlayRepairAnimation());
            }

            if (_unit != null)
            {
                _unit.EvaluatePerformableActions();
            }
        }
    }

    private IEnumerator TakeHitRoutine(int damageAmount, CellObject source)
    {
        // Zero or negative damage does nothing at all: no listeners, no animation and no action
        // re-evaluation.
        if (damageAmount > 0)
        {
            SetHealth(_currentHealth - damageAmount);

            for (int i = 0; i < _healthListeners.Length; i++)
            {
                _healthListeners[i].OnTakeHit(this, source);
            }

            // Unlike the death and breakdown animations, this one also plays when instant
            // execution is on.
            if (_takeDamageAnimator != null)
            {
                yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_takeDamageAnimator.PlayTakeDamageAnimation());
            }

            if (IsDead)
            {
                // The unit's action is interrupted before the death animation, so it does not
                // carry on while dying.
                if (_unit != null)
                {
                    // Interrupt our current action
                    _unit.InterruptAction();
                }

                if (!SingletonBehaviour<CommandManager>.Instance.InstantExecution && _deathAnimator != null)
                {
                    yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_deathAnimator.PlayDeathAnimation());
                }

                // Losses are logged for human-owned objects, and the camera jumps to the loss only
                // while a computer player is taking its turn.
                if (_cellObject.Player.IsHuman)
                {
                    SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage(name + " Lost!", transform.position);
                    if (!SingletonBehaviour<PlayerManager>.Instance.CurrentPlayer.IsHuman)
                    {
                        SingletonBehaviour<GameCamera>.Instance.GoTo(transform.position, false);
                    }
                }

                // The cell object is killed only after the death animation has finished.
                this.CellObject.Kill();
            }

            if (_unit != null)
            {
                // Waits one frame before the unit re-evaluates its actions.
                yield return null;
                _unit.EvaluatePerformableActions();
            }
        }
    }

    public StatusType GetStatusType()
    {
        return StatusType.Health;
    }

    public Sprite GetStatusIcon()
    {
        return SingletonBehaviour<UIManager>.Instance.IconManager.GetStatusIcon(StatusIconType.Damaged);
    }

    public StatusIconLevel GetStatusIconLevel()
    {
        return StatusIconLevel.Danger;
    }

    public bool ShouldShowStatusIcon()
    {
        return IsDamaged;
    }

    public string GetStatusIconTooltip()
    {
        return _unit.UnitCategory == UnitCategory.Infantry ? "Unit is injured" : "Unit is damaged";
    }

    public void AppendIntelStatusIcon(System.Collections.Generic.List<IntelMapIconDescription> sprites, IntelMap.MapFilter mapFilter)
    {
        // Damage is shown on the intel map only for non-enemy objects, and only when the Personell
        // filter is on.
        if (_cellObject.PlayerType != PlayerType.Enemy
            && EnumMask.Contains(mapFilter, IntelMap.MapFilter.Personell)
            && IsDamaged)
        {
            sprites.Add(new IntelMapIconDescription(
                SingletonBehaviour<UIManager>.Instance.IconManager.GetStatusIcon(StatusIconType.Damaged),
                StatusIconLevel.Danger));
        }
    }

    /// <summary>
    /// These are the terrains where a breaking-down aircraft with no ground unit below it crashes.
    /// </summary>
    private static TerrainType _chopperCrashMask = EnumMask.GetMask(TerrainType.Base,
                                                                    TerrainType.Crop,
                                                                    TerrainType.Mountains,
                                                                    TerrainType.Rocks,
                                                                    TerrainType.Village);

    string IOmissionSource.name => base.name;
}
