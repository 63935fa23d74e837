/// <summary>Told when its cell object changes army.</summary>
public interface IArmyListener
{
    void OnSetArmy(ArmyType army);
}
