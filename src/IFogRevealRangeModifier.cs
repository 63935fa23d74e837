/// <summary>Changes how far its unit clears the fog of war.</summary>
public interface IFogRevealRangeModifier
{
    int ModifiyFogRevealRange(int input);
}
