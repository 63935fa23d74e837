/// <summary>Told when its helicopter lands and lifts off.</summary>
public interface IHelicopterLander
{
    void OnHelicopterLanded();
    void OnHelicopterLiftoff();
}
