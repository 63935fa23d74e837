/// <summary>Told when its object (or player ability) is selected and deselected.</summary>
public interface ISelectable
{
    void OnSelected();
    void OnDeselected();
}
