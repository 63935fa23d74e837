/// <summary>Something whose flag shows the army it sides with.</summary>
public interface IFlaggable
{
    ArmyType Allegiance { get; }
}
