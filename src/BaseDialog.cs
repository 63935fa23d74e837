using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>The popup of a selected base: its name, the units it can build for political points, its garrisoned units, and a picker for units or goods to load.</summary>
public class BaseDialog : UIManager.PopupDialog
{
    [SerializeField]
    private Text _baseNameText;
    [SerializeField]
    private RectTransform _unitContainer;
    [SerializeField]
    private GarrisonedUnitElement _unitElementPrefab;
    [SerializeField]
    private RectTransform _buildContainer;
    [SerializeField]
    private Button _buildButtonPrefab;
    [SerializeField]
    private GameObject _pickerRoot;
    [SerializeField]
    private Text _pickerTitleText;
    [SerializeField]
    private RectTransform _pickerContainer;
    [SerializeField]
    private Button _pickerButtonPrefab;

    private Base _base;
    private ChildPool<GarrisonedUnitElement> _unitElements;
    private ChildPool<Button> _pickerButtons;
    private ChildPool<Button> _buildButtons;

    public Base Base
    {
        get { return _base; }
    }

    public bool ShowingPicker
    {
        get { return _pickerRoot.activeSelf; }
    }

    public void Populate(Base garrisonBase)
    {
        _base = garrisonBase;
        ClosePicker();
        RefreshDialog();
        AddToQueue();
    }

    public void RefreshDialog()
    {
        // Rows made while the dialog is hidden would not wake up; OnShowDialog refreshes it.
        if (_base == null || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (_unitElements == null)
        {
            _unitElements = new ChildPool<GarrisonedUnitElement>(_unitContainer, _unitElementPrefab.gameObject, 0);
            _unitElementPrefab.gameObject.SetActive(false);
        }

        _baseNameText.text = _base.BaseName;
        _unitElements.Clear();
        for (int i = 0; i < _base.GarrisonedUnits.Count; i++)
        {
            Unit unit = _base.GarrisonedUnits[i];
            _unitElements.Add().Setup(unit, _base);
            // The units aboard a garrisoned transport follow it, indented (their button unloads them into the garrison).
            for (int j = 0; unit.HasStoredUnits && j < unit.UnitStorage.StoredUnits.Count; j++)
            {
                _unitElements.Add().Setup(unit.UnitStorage.StoredUnits[j], _base);
            }
        }

        RefreshBuildButtons();
    }

    public void OnUnitBuilt(Unit unit)
    {
        RefreshDialog();
    }

    public void ShowLoadUnits(List<SelectableObject> units, UnityAction<SelectableObject> callback)
    {
        ShowPicker("Load Unit", units, unit => unit.name, callback);
    }

    public void ShowGoods(Unit unit, List<GoodsStorage> goods, UnityAction<GoodsStorage> callback)
    {
        ShowPicker("Load goods onto " + unit.name, goods, storage => string.Format("{0} ({1}/{2})", storage.GoodsType, storage.CurrentGoodsAmount, storage.MaxGoodsAmount), callback);
    }

    public override void OnShowDialog()
    {
        _isShowing = true;
        gameObject.SetActive(true);
        RefreshDialog();
    }

    public override void OnHideDialog()
    {
        _isShowing = false;
        ClosePicker();
        gameObject.SetActive(false);
    }

    // The guard first cancels an open picker, then closes the dialog.
    public override void OnGuardClicked()
    {
        if (ShowingPicker)
        {
            ClosePicker();
        }
        else
        {
            RemoveFromQueue();
        }
    }

    // One button per unit the base can build, with its current cost; disabled when it cannot be afforded.
    private void RefreshBuildButtons()
    {
        if (_buildButtons == null)
        {
            _buildButtons = new ChildPool<Button>(_buildContainer, _buildButtonPrefab.gameObject, 0);
            _buildButtonPrefab.gameObject.SetActive(false);
        }

        _buildButtons.Clear();
        if (!_base.HasUnitBuilder)
        {
            return;
        }

        HumanPlayer player = PlayerManager.Instance.HumanPlayer;
        foreach (GameObject prefab in _base.UnitBuilder.BuildablePrefabs)
        {
            UnitBuildCost buildCost = prefab.GetComponent<UnitBuildCost>();
            int cost = buildCost != null ? buildCost.GetCurrentCost() : 0;
            Button button = _buildButtons.Add();
            button.GetComponentInChildren<Text>(true).text = string.Format("{0} {1}", prefab.name, Symbol.GetCostString(cost));
            button.interactable = player.CanSpendPoliticalPoints(cost, buildCost != null && buildCost.PoliticalPointsAllowDeficitSpend);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => BuildUnit(prefab, buildCost));
        }
    }

    private void BuildUnit(GameObject prefab, UnitBuildCost buildCost)
    {
        if (buildCost == null || buildCost.TrySpend())
        {
            CommandManager.Instance.AddCommand(new BuildUnitCommand(prefab, _base.Structure.Cell, _base.UnitBuilder), PlayerManager.Instance.HumanPlayer);
        }
        RefreshDialog();
    }

    private void ShowPicker<T>(string title, List<T> options, System.Func<T, string> getLabel, UnityAction<T> callback)
    {
        if (_pickerButtons == null)
        {
            _pickerButtons = new ChildPool<Button>(_pickerContainer, _pickerButtonPrefab.gameObject, 0);
            _pickerButtonPrefab.gameObject.SetActive(false);
        }

        _pickerTitleText.text = title;
        _pickerButtons.Clear();
        for (int i = 0; i < options.Count; i++)
        {
            T option = options[i];
            Button button = _pickerButtons.Add();
            button.GetComponentInChildren<Text>(true).text = getLabel(option);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                ClosePicker();
                callback(option);
            });
        }

        _pickerRoot.SetActive(true);
        if (!IsInQueue)
        {
            AddToQueue();
        }
    }

    private void ClosePicker()
    {
        _pickerRoot.SetActive(false);
    }
}
