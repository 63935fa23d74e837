namespace Retro
{
    /// <summary>How a transform sampler takes its start and end from the target and the given value.</summary>
    public enum RetroTweenTransformType
    {
        Tween,
        ToTarget,
        FromTarget,
        Offset,
        Reverse
    }
}
