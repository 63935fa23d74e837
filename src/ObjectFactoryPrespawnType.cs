/// <summary>What the Object Factory does with the instances it prespawns: stash them inactive, or activate them for a frame so they initialize, then pool them.</summary>
public enum ObjectFactoryPrespawnType
{
    Stash,
    Initialize
}
