/// <summary>The campaigns of the game; indexes campaign lists and progress.</summary>
public enum Campaign
{
    USCampaign
}
