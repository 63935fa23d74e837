/// <summary>Kinds of entries in the CommandManager's event log (filtered with EnumMask).</summary>
public enum LogLevel
{
    Command,
    BigEvent,
    UnitMission
}
