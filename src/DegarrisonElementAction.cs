/*
 * Action button for a unit held in storage. SetCellObject picks the icon and enables the button
 * only if every attached garrison rule allows degarrisoning. A click either transfers the storage
 * contents into the carrying unit's garrison, or selects the unit and closes the base dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DegarrisonElementAction : ButtonBehaviour, IUnitInfo
{
    [SerializeField] private Image _icon;
    [SerializeField] private Sprite _degarrisonSprite;
    [SerializeField] private Sprite _unloadSprite;

    CellObject _cellObject;

    public void SetCellObject(CellObject cellObject)
    {
        _cellObject = cellObject;

        // Cleared first so the fallback below can tell whether the unload case set a sprite.
        _icon.sprite = null;

        if (_cellObject != null && _cellObject is Unit)
        {
            Unit unit = _cellObject as Unit;
            if (unit.IsStored && unit.CurrentStorage.CellObject is Unit)
            {
                _icon.sprite = _unloadSprite;
            }
        }

        List<IGarrisonRule> rules = new List<IGarrisonRule>();
        cellObject.GetComponents(rules);

        // Starts enabled and is disabled by the first rule that refuses; with no rules the button
        // stays enabled.
        Button.interactable = true;

        for (int i = 0; i < rules.Count; ++i)
        {
            if (!rules[i].CanDegarrison())
            {
                Button.interactable = false;
                break;
            }
        }

        if (_icon.sprite == null)
        {
            _icon.sprite = _degarrisonSprite;
        }
    }

    protected override void OnClicked()
    {
        if (_cellObject != null && _cellObject is Unit)
        {
            Unit unit = _cellObject as Unit;
            // Uses the same unload test as SetCellObject, so the click matches the icon shown.
            if (unit.IsStored && unit.CurrentStorage.CellObject is Unit)
            {
                Unit targetUnit = unit.CurrentStorage.CellObject as Unit;
                unit.CurrentStorage.TransferStoredUnits(targetUnit.GetGarrison());
                UIManager.Instance.BaseDialog.RefreshDialog();
            }
            else
            {
                SelectionManager.Instance.SelectObject(unit.SelectableObject);
                UIManager.Instance.BaseDialog.RemoveFromQueue();
            }
        }
    }
}
