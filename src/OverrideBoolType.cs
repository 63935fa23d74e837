/// <summary>A bool setting that either keeps its default or forces true or false.</summary>
public enum OverrideBoolType
{
    Default,
    True,
    False
}
