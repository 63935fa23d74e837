/// <summary>Which enemy faction an opium crop recruits for.</summary>
public enum OpiumSpawnType
{
    Militia,
    Taliban
}
