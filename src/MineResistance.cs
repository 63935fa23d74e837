/*
 * Holds a unit's mine-resistance settings: a 0 to 100 avoid-damage percentage plus disarm and
 * political-point flags. It records the cell the unit last left, and when a hit kills the unit, it
 * calls InstantlyUnstore on the first stored unit with that cell, using storage fetched before
 * cell registration.
 */
using UnityEngine;

[RequireComponent(typeof(Unit))]
public class MineResistance : UnitBehaviour, IHealthListener, ICellObjectOccupationListener
{
	[Tooltip("The percent chance that this unit will avoid taking a hit when it triggers a mine.")]
	[SerializeField]
	[Clamp(0f, 100f)]
	private int _avoidDamageProbability;

	[SerializeField]
	[Tooltip("Will disarm detected mines, otherwise does random roll based on Avoid Damage Probability")]
	private bool _disarmDetected;

	[SerializeField]
	private bool _rewardPoliticalPoints;

	private Cell _lastCell;

	private UnitStorage _storage;

	public int AvoidDamageProbability
	{
		get
		{
			return _avoidDamageProbability;
		}
		set
		{
			// Out-of-range values are clamped: 150 becomes 100, -5 becomes 0.
			_avoidDamageProbability = Mathf.Clamp(value, 0, 100);
		}
	}

	public bool DisarmDetected => _disarmDetected;

	public bool RewardPoliticalPoints => _rewardPoliticalPoints;

	/// <summary>
	/// Converts the percentage to a 0 to 1 fraction, e.g. 25 gives 0.25.
	/// </summary>
	public float AvoidDamageProbabilityNormalized => (float)_avoidDamageProbability / 100f;

	public bool TakesNoDamage => _avoidDamageProbability == 100;

	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);
		_storage = GetComponent<UnitStorage>();
	}

	public void OnHeal()
	{
	}

	public void OnTakeHit(Health health, CellObject source)
	{
		// Acts only on a fatal hit when storage exists, holds at least one unit, and a previous
		// cell is known.
		if (health.IsDead && _storage != null && _storage.StoredUnits.Count > 0 && _lastCell != null)
		{
			_storage.InstantlyUnstore(_storage.StoredUnits[0], _lastCell);
		}
	}

	public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
	{
		// Records the old cell, not the new one, so after a move this is the cell just vacated.
		_lastCell = oldCell;
	}
}
