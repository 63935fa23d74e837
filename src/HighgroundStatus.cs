/*
 * Supplies the status icon for a unit standing on mountain terrain. The sprite, type and tooltip
 * are fixed, and the alert level depends on which side owns the unit.
 */
using UnityEngine;

public class HighgroundStatus : UnitBehaviour, IStatusIconDisplayer
{
    [SerializeField] private Sprite _icon;
    [SerializeField] private bool _isVisibleInGarrison;

    public bool IsVisibleInGarrison()
    {
        return _isVisibleInGarrison;
    }

    public Sprite GetStatusIcon()
    {
        return _icon;
    }

    public StatusType GetStatusType()
    {
        return StatusType.Highground;
    }

    public StatusIconLevel GetStatusIconLevel()
    {
        // Enemy units get the rising-alert level; every other unit is shown at ally level.
        return _unit.Player.IsEnemy ? StatusIconLevel.RisingAlert : StatusIconLevel.Ally;
    }

    public string GetStatusIconTooltip()
    {
        return "Highground";
    }

    public bool ShouldShowStatusIcon()
    {
        // The icon appears only while the unit's cell is mountains. On such a cell it always shows
        // for enemy units, but for friendly units only while that unit is the current selection.
        return this.Unit.Cell != null && this.Unit.Cell.TerrainType == TerrainType.Mountains &&
                (this.Unit.Player.IsEnemy ||
                 SingletonBehaviour<SelectionManager>.Instance.SelectedObject == this.Unit.SelectableObject);
    }
}
