/// <summary>
/// Pairs the action points a move spends with a separate logical cost that only ranks routes;
/// TotalCost sums both for comparisons, and + adds each part, so (2, 0.1) + (1, 0) gives (3, 0.1),
/// total 3.1.
/// </summary>
public struct TraversalCost
{
    private float _actionPointCost;

    private float _logicalCost;

    public TraversalCost(float actionPointCost)
    {
        _actionPointCost = actionPointCost;
        _logicalCost = 0;
    }

    public TraversalCost(float actionPointCost, float logicalCost)
    {
        _actionPointCost = actionPointCost;
        _logicalCost = logicalCost;
    }

    public float ActionPointCost
    {
        get
        {
            return _actionPointCost;
        }
        set
        {
            _actionPointCost = value;
        }
    }

    public float LogicalCost
    {
        get
        {
            return _logicalCost;
        }
        set
        {
            _logicalCost = value;
        }
    }

    public float TotalCost
    {
        get
        {
            return ActionPointCost + LogicalCost;
        }
    }

    public void Clear()
    {
        // Infinite action points mark a cell as not yet reached, so any finite candidate compares
        // lower.
        _actionPointCost = float.PositiveInfinity;
        LogicalCost = 0;
    }

    public TraversalCost MakeFree()
    {
        _actionPointCost = 0;
        return this;
    }

    public static TraversalCost operator +(TraversalCost x, TraversalCost y)
    {
        return new TraversalCost(x.ActionPointCost + y.ActionPointCost, x.LogicalCost + y.LogicalCost);
    }
}
