/// <summary>The curves Easing.Ease can apply.</summary>
public enum EasingType
{
    Linear,
    CubicOut
}
