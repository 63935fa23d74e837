/// <summary>When a decal rebuilds its mesh: once it starts, whenever it moves, or only when a script asks.</summary>
public enum BBDecalUpdateInterval
{
    OnStart,
    OnUpdate,
    ByScript
}
