/// <summary>
/// Detection source added at runtime that keeps a detectable revealed to one player until it
/// occupies another cell. Initialize remembers the cell and refreshes occupation listeners so this
/// new component is notified.
/// </summary>
public class RevealWhileAtLocation : DetectionSourceBehaviour, ICellObjectOccupationListener
{
    private Cell _revealedCell = null;

    public static bool TryAdd(Detectable detectable, DetectionType detectionType, Player detectingPlayer)
    {
        if (detectable != null && detectable.IsDetectableBy(detectionType))
        {
            RevealWhileAtLocation detectionSource = detectable.gameObject.AddComponent<RevealWhileAtLocation>();
            detectionSource.Setup(detectionType, detectingPlayer.PlayerType);
            return true;
        }

        return false;
    }

    public override void Initialize()
    {
        base.Initialize();

        _revealedCell = _detectable.Cell;

        _detectable.CellObject.RefreshCellObjectOccupationListeners();
    }

    public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
    {
        // Only the new cell is compared, so a change that leaves it on the revealed cell keeps the
        // reveal.
        if (newCell != _revealedCell)
        {
            Destroy(this);
        }
    }
}
