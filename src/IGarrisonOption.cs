using UnityEngine;

/// <summary>A button offered for a unit in the garrison list of a base dialog.</summary>
public interface IGarrisonOption
{
    bool ShouldShowButton(Garrison garrison);
    string GetTooltipText();
    Sprite GetButtonIcon();
    void OnGarrisonOptionButtonPressed();
}
