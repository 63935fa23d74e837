/*
 * Fills one garrison-panel row for a single unit. Awake builds a pool of option buttons and a
 * separate rotate button from one prefab. Setup then passes the unit to every icon display and to
 * the training display, adds a button for each IGarrisonOption component whose check passes, and
 * decides whether the rotate button shows. Setup needs the pool, displays and rotate button that
 * Awake creates.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GarrisonedUnitElement : MonoBehaviour
{
    [SerializeField] private GameObject _indent;
    [SerializeField] private GameObject _optionButtonPrefab;
    [SerializeField] private RectTransform _optionButtonParent;
    [SerializeField] private RectTransform _rotateButtonParent;
    [SerializeField] private RectTransform _unitDisplayParent;
    GarrisonedUnitTrainingDisplay _trainingDisplay;

    Unit _unit;
    ChildPool<GarrisonedUnitOptionButton> _optionButtons;

    List<IUnitInfo> _unitIconDisplays = new List<IUnitInfo>();
    GarrisonedUnitOptionButton _rotateButton;

    protected void Awake()
    {
        _trainingDisplay = GetComponentInChildren<GarrisonedUnitTrainingDisplay>(true);
        _optionButtonPrefab.SetActive(true);
        _optionButtons = new ChildPool<GarrisonedUnitOptionButton>(_optionButtonParent, _optionButtonPrefab, 2);
        // Includes inactive children, so displays hidden at this point still receive the unit in
        // Setup.
        GetComponentsInChildren<IUnitInfo>(true, _unitIconDisplays);

        _rotateButton = Instantiate(_optionButtonPrefab, _rotateButtonParent).GetComponent<GarrisonedUnitOptionButton>();

        _optionButtonPrefab.SetActive(false);
    }

    public void Setup(Unit unit, Base garrisonBase)
    {
        _unit = unit;

        for (int i = 0; i < _unitIconDisplays.Count; i++)
        {
            _unitIconDisplays[i].SetCellObject(unit);
        }

        // The indent shows only when the unit is stored inside another Unit, not inside a
        // structure.
        _indent.SetActive(unit.IsStored && unit.CurrentStorage.CellObject is Unit);

        _trainingDisplay.Setup(unit);

        List<IGarrisonOption> buttonOptions = _unit.GetComponents<IGarrisonOption>().ToList();
        // Clearing first keeps buttons from an earlier Setup call from building up.
        _optionButtons.Clear();
        for (int i = 0; i < buttonOptions.Count; i++)
        {
            if (buttonOptions[i].ShouldShowButton(garrisonBase.Garrison))
            {
                _optionButtons.Add().Setup(buttonOptions[i]);
            }
        }

        // This is the "rotate transport" button which only shows up for structures
        if (garrisonBase is Headquarters && unit.Army == ArmyType.USArmy && unit.CurrentStorage.CellObject is Structure)
        {
            _rotateButton.gameObject.SetActive(true);

            RotateUnitOption option = new RotateUnitOption(unit, garrisonBase);

            // Even after the outer checks pass, the option's own check can still hide the rotate
            // button.
            if (option.ShouldShowButton(garrisonBase.Garrison))
            {
                _rotateButton.Setup(option);
            }
            else
            {
                _rotateButton.gameObject.SetActive(false);
            }
        }
        else
        {
            _rotateButton.gameObject.SetActive(false);
        }
    }
}
