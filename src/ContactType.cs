/// <summary>The kinds of contact recorded on the intel map (see ContactPoint).</summary>
public enum ContactType
{
    Militia,
    Taliban,
    Mine
}
