/// <summary>Something that describes itself in a tooltip.</summary>
public interface ITooltip
{
    string GetTooltipText();
}
