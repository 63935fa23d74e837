/// <summary>Told when its owner's turn starts and ends.</summary>
public interface ITurnListener
{
    void OnTurnStart();
    void OnTurnEnd();
}
