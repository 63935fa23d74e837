using UnityEngine;

/// <summary>
/// The garrison button that rotates a coalition unit home from the headquarters: the unit leaves the theatre.
/// </summary>
public class RotateUnitOption : IGarrisonOption
{
    private Unit _unit;
    private Base _base;

    public RotateUnitOption(Unit unit, Base garrisonBase)
    {
        _unit = unit;
        _base = garrisonBase;
    }

    public bool ShouldShowButton(Garrison garrison)
    {
        return garrison.StoredUnits.Contains(_unit) && !_unit.HasStoredUnits;
    }

    public string GetTooltipText()
    {
        return "Rotate " + _unit.name + " home";
    }

    public Sprite GetButtonIcon()
    {
        return _unit.PortraitIcon;
    }

    public void OnGarrisonOptionButtonPressed()
    {
        SingletonBehaviour<UIManager>.Instance.EventLog.AddMessage(_unit.name + " rotated home.", _base.transform.position);
        _unit.Remove();
    }
}
