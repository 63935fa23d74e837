/// <summary>Something a unit action can be aimed at: a cell, a unit or a structure.</summary>
public interface ITargetable
{
    Cell GetCell();
}
