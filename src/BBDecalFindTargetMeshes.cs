/// <summary>Whether a decal keeps the receivers it was given or finds the receivers it touches when it starts.</summary>
public enum BBDecalFindTargetMeshes
{
    Locked,
    FindOnStartReplace
}
