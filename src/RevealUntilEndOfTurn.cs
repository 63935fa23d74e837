/// <summary>
/// A temporary detection source that is destroyed at the end of the turn.
/// </summary>
public class RevealUntilEndOfTurn : DetectionSourceBehaviour, ITurnListener
{
    public static void TryAdd(Detectable detectable, DetectionType detectionType, Player detectingPlayer)
    {
        if (detectable != null && detectable.IsDetectableBy(detectionType))
        {
            RevealUntilEndOfTurn detectionSource = detectable.gameObject.AddComponent<RevealUntilEndOfTurn>();
            detectionSource.Setup(detectionType, detectingPlayer.PlayerType);
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        _detectable.CellObject.RefreshTurnListeners();
    }

    public void OnTurnStart()
    {
        Destroy(this);
    }

    public void OnTurnEnd()
    {
        // Destroy this DetectionSource at the end of the turn.
        Destroy(this);
    }
}
