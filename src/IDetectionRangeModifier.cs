/// <summary>Changes the range of its unit's detector.</summary>
public interface IDetectionRangeModifier
{
    int ModifiyDetectionRange(int input);
}
