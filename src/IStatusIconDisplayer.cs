using UnityEngine;

/// <summary>A unit part that shows a status icon above the unit (see StatusIconDisplay, UnitStatusIcon).</summary>
public interface IStatusIconDisplayer
{
    StatusType GetStatusType();
    bool ShouldShowStatusIcon();
    Sprite GetStatusIcon();
    StatusIconLevel GetStatusIconLevel();
    string GetStatusIconTooltip();
}
