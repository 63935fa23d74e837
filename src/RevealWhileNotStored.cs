/// <summary>
/// Detection source switched off while stored and back on when unstored.
/// </summary>
public class RevealWhileNotStored : DetectionSourceBehaviour, IUnitStoredListener
{
    public void OnStored(UnitStorage storage)
    {
        enabled = false;
    }

    public void OnUnstored(Cell newCell)
    {
        enabled = true;
    }
}
