/// <summary>Changes the action points a unit gets at the start of its turn.</summary>
public interface IActionPointsModifier
{
    int ModifyActionPoints(int actionPoints);
}
