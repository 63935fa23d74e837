/// <summary>Told when its health is healed or takes a hit.</summary>
public interface IHealthListener
{
    void OnHeal();
    void OnTakeHit(Health health, CellObject source);
}
