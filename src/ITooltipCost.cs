/// <summary>Something that describes its cost in a tooltip.</summary>
public interface ITooltipCost
{
    string GetCostTooltip();
}
