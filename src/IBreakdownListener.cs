/// <summary>Told when its unit breaks down.</summary>
public interface IBreakdownListener
{
    void OnBreakdown();
}
