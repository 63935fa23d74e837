/// <summary>
/// Base for commands that act on behalf of one unit, exposing that unit so callers can tell whose
/// action the command carries out.
/// </summary>
public abstract class UnitActionCommand : Command
{
    public abstract Unit Unit { get; }
}
