/*
 * Keeps a shared pool of action points for a structure, refilled from the starting amount on Awake
 * and at each turn start and never lowered below zero.
 */
using UnityEngine;

public class ActionPointStore : StructureBehaviour, IActionPointSource, ITurnListener
{
    [SerializeField, MinValue(1f)]
    private int _startingPoints;

    private int _availablePoints;

    public int StartingPoints { get { return _startingPoints; } }

    public int AvailablePoints { get { return _availablePoints; } }

    private void Awake()
    {
        _availablePoints = _startingPoints;
    }

    public void ConsumePoints(int points)
    {
        if (_availablePoints > 0)
        {
            // Clamping caps the cost at what remains, so 3 available minus a cost of 5 leaves 0.
            _availablePoints -= Mathf.Clamp(points, 0, _availablePoints);
        }
    }

    public void OnTurnStart()
    {
        _availablePoints = _startingPoints;
    }

    public void OnTurnEnd()
    {

    }
}
