using System.Collections.Generic;

/// <summary>Told as its unit moves along a path.</summary>
public interface IPathMovementListener
{
    void MovementStarted(List<Cell> pathCells);
    void Move(Cell startCell, Cell endCell);
    void MovementEnded(bool wasInterrupted);
}
