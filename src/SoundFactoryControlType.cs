/// <summary>How a Sound Factory control computes its value: a constant, a curve over the sound's time, random between two constants or two curves, or not at all.</summary>
public enum SoundFactoryControlType
{
    Constant,
    Curve,
    RandomBetweenConstants,
    RandomBetweenCurves,
    None
}
