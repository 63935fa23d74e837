/// <summary>Eases a proportion (0..1) along a curve.</summary>
public static class Easing
{
    public static float Ease(float t, EasingType type)
    {
        switch (type)
        {
            case EasingType.CubicOut:
                float inverse = 1f - t;
                return 1f - inverse * inverse * inverse;
            default:
                return t;
        }
    }
}
