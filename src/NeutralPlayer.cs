/*
 * Base for neutral players: subclasses map a hearts-and-minds score to an allegiance and that
 * allegiance to a flag, and the turn passes on by itself once no dialog is showing.
 */
using UnityEngine;

public abstract class NeutralPlayer : Player
{
    public class VillageEvent : UnityEngine.Events.UnityEvent<Village> { }
    public abstract ArmyType GetAllegiance(int heartsAndMinds);
    public abstract Texture2D GetAllegianceFlag(ArmyType allegiance);

    public VillageEvent onAidDeliveredToVillage = new VillageEvent();

    public override PlayerType PlayerType => PlayerType.Neutral;

    protected override void OnTurnUpdate()
    {
        base.OnTurnUpdate();

        // While a dialog is showing, the turn is left open.
        if (!UIManager.Instance.IsShowingDialog)
        {
            EndTurn();
        }
    }

    public Texture2D GetAllegianceFlag(int heartsAndMinds)
    {
        return GetAllegianceFlag(GetAllegiance(heartsAndMinds));
    }
}
