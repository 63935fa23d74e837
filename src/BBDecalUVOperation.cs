/// <summary>How a decal fills a UV channel: its own projected UVs (through the UV transform and decal data), the receiver's UV channels, or generated UVs with or without the decal data.</summary>
public enum BBDecalUVOperation
{
    TransformUV,
    UseReceiverUV1,
    UseReceiverUV2,
    Generated,
    GeneratedUntransformed
}
