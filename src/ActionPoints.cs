/*
 * Tracks a unit's action points, either in its own counter or in the action point source of the
 * structure under its cell, chosen by the serialized mode. PointSource resolves and caches that
 * source, and the public properties and spend methods all go through it. The own counter is
 * refilled at cell registration and at turn start and end through the unit's modifier components.
 * Spending down to zero adds the unit as an omission source, and each refill removes it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// action point counter for units. Doesn't allow negative allocation.
/// The IOmissionSource is applied when the unit runs out of action points and removed when they are reset.
/// </summary>
public class ActionPoints : UnitBehaviour, ITurnListener, IOmissionSource, IActionPointSource, ICellObjectOccupationListener
{
    [SerializeField]
    private ActionPointSource _actionPointSource;

    [SerializeField, SaveValue, MinValue(1f), ExposeIf("_actionPointSource", ActionPointSource.Local), Tooltip("The number of action points the unit starts with each turn.")]
    private int _startingPoints;

    [SaveValue]
    private int _availablePoints;

    private IActionPointSource _pointSource;

    private List<IActionPointsModifier> _actionPointModifiers = new List<IActionPointsModifier>();

    public ActionPointSource ActionPointSource { get { return _actionPointSource; } }

    public int StartingPoints { get { return PointSource != null ? PointSource.StartingPoints : 0; } }

    public int AvailablePoints { get { return PointSource != null ? PointSource.AvailablePoints : 0; } }

    public bool HasAvailablePoints { get { return AvailablePoints > 0; } }

    int IActionPointSource.StartingPoints => _startingPoints;

    int IActionPointSource.AvailablePoints => _availablePoints;

    /// <summary>
    /// In Local mode the component is its own source, so calls land in the explicit interface
    /// members; in Parent mode the structure is queried, and a null result is not cached, so later
    /// reads retry.
    /// </summary>
    public IActionPointSource PointSource
    {
        get
        {
            if (_pointSource == null)
            {
                if (_actionPointSource == ActionPointSource.Local)
                {
                    _pointSource = this;
                }
                else
                {
                    _pointSource = GetParentActionPointSource();
                }
            }

            return _pointSource;
        }
    }

    void IActionPointSource.ConsumePoints(int points)
    {
        if (_availablePoints > 0)
        {
            _availablePoints -= Mathf.Clamp(points, 0, _availablePoints);
        }
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        // Modifiers are gathered before PostCellRegistration runs the first reset, so that reset
        // already applies them.
        GetComponents(_actionPointModifiers);
    }

    public override void PostCellRegistration()
    {
        ResetActionPoints();
    }

    public void ConsumeAllPoints()
    {
        ConsumePoints(AvailablePoints);
    }

    public bool CanSpendPoints(int points)
    {
        return AvailablePoints >= points;
    }

    public void ConsumePoints(int points)
    {
        if (HasAvailablePoints)
        {
            PointSource.ConsumePoints(points);

            // Only reaching zero adds the omission source; a cost of 0 leaves points above zero
            // and adds nothing.
            if (AvailablePoints == 0)
            {
                _unit.AddOmissionSource(this);
            }
        }
    }

    public bool TryConsumePoints(int points)
    {
        if (CanSpendPoints(points))
        {
            ConsumePoints(points);
            return true;
        }

        return false;
    }

    private void ResetActionPoints()
    {
        // Only the unit's own counter is refilled; in Parent mode the structure's pool is not
        // touched here.
        _availablePoints = _startingPoints;

        for (int i = 0; i < _actionPointModifiers.Count; ++i)
        {
            // Each modifier takes the previous result, so a storm modifier at 0.5 turns 5 points
            // into 3.
            _availablePoints = _actionPointModifiers[i].ModifyActionPoints(_availablePoints);
        }

        _unit.RemoveOmissionSource(this);
    }

    public void OnTurnStart()
    {
        ResetActionPoints();
    }

    public void OnTurnEnd()
    {
        ResetActionPoints();
    }

    public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
    {
        // Re-resolves the structure source after a move; in Local mode nothing changes, and a new
        // cell without a structure keeps the previous source.
        GetParentActionPointSource();
    }

    private IActionPointSource GetParentActionPointSource()
    {
        if (_actionPointSource == ActionPointSource.Parent && Unit != null && Unit.Cell != null && Unit.Cell.HasStructure)
        {
            _pointSource = Unit.Cell.Structure.GetComponent<IActionPointSource>();
        }

        return _pointSource;
    }

    string IOmissionSource.name { get { return base.name; } }
}
