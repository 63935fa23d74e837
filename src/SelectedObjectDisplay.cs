using System.Collections.Generic;
using UnityEngine;

/// <summary>The HUD panel of the selected object: hands it to every IUnitInfo element below, and opens renaming and the unit info panel for them.</summary>
public class SelectedObjectDisplay : MonoBehaviour, IRenameDialog, IUnitInfoPanel
{
    [SerializeField]
    private UnitInfoPanel _unitInfoPanel;

    private List<IUnitInfo> _unitInfos = new List<IUnitInfo>();

    public void Show(SelectableObject selectableObject)
    {
        gameObject.SetActive(true);
        _unitInfoPanel.Clear();

        CellObject cellObject = selectableObject.GetComponent<CellObject>();
        GetComponentsInChildren(true, _unitInfos);
        for (int i = 0; i < _unitInfos.Count; i++)
        {
            _unitInfos[i].SetCellObject(cellObject);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void ShowRename(INamable namable)
    {
        UIManager.Instance.RenameUnitDialog.ShowRename(namable);
    }

    public void ShowUnitInfoPanel(Unit unit)
    {
        _unitInfoPanel.ShowUnitStats(unit);
    }
}
