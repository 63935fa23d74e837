/// <summary>Shows extra targeting information while the mouse is over a cell.</summary>
public interface IMouseOverInfo
{
    void MouseOverInfo(Cell targetCell);
}
