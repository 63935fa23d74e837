/// <summary>A panel that shows a unit's info.</summary>
public interface IUnitInfoPanel
{
    void ShowUnitInfoPanel(Unit unit);
}
