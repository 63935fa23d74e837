/// <summary>A component of a village told once the level builder has placed and varied the village.</summary>
public interface IOnVillageRandomized
{
    void OnVillageRandomized();
}
