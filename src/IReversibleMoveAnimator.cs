/// <summary>A move animator that can drive a unit backwards.</summary>
public interface IReversibleMoveAnimator
{
    void SetReverse(bool reverse);
}
