/// <summary>
/// Waterworks built beside a village; the village profits while they work, and damage breaks them until repaired.
/// </summary>
public class Waterworks : StructureBehaviour
{
    public bool IsBroken { get { return _structure.HasHealth && _structure.Health.IsDamaged; } }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();

        Cell[] neighbours = SingletonBehaviour<CellManager>.Instance.GetNeighbours(_structure.Cell);
        for (int i = 0; i < neighbours.Length; i++)
        {
            Village village;
            if (neighbours[i].HasStructure && neighbours[i].Structure.TryGetComponent(out village) && !village.HasWaterworks)
            {
                village.OnWaterworksBuilt(this);
                return;
            }
        }
    }
}
