/*
 * One entry of an object picker dialog. Setup shows a unit display for units, or an icon and name
 * for other objects. A click passes the object to the stored callback and closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ObjectPickerButton : ButtonBehaviour
{
    [SerializeField]
    private GameObject _unitDisplayPrefab;

    [SerializeField]
    private RectTransform _unitDisplayParent;
    [SerializeField]
    private RectTransform _otherDisplayParent;

    [SerializeField]
    private Text _otherObjectText;
    [SerializeField]
    private Image _otherObjectIcon;

    SelectableObject _selectableObject;
    ObjectPickerDialog _objectPickerDialog;
    UnityAction<SelectableObject> _selectionCallback;

    private UnitDisplay _unitDisplay;

    protected override void Awake()
    {
        base.Awake();
        // Each button builds its own UnitDisplay once from the prefab; parenting with
        // worldPositionStays false keeps the prefab's local layout.
        _unitDisplay = Instantiate(_unitDisplayPrefab).GetComponent<UnitDisplay>();
        _unitDisplay.transform.SetParent(_unitDisplayParent, false);
    }

    public void Setup(ObjectPickerDialog objectPickerDialog, SelectableObject selectableObject, UnityAction<SelectableObject> selectionCallback)
    {
        Unit unit = selectableObject.GetComponent<Unit>();
        // Exactly one of the two display parents is active after Setup.
        if (unit != null)
        {
            _unitDisplay.Setup(unit);
            _unitDisplayParent.gameObject.SetActive(true);
            _otherDisplayParent.gameObject.SetActive(false);
        }
        else
        {
            _unitDisplayParent.gameObject.SetActive(false);
            _otherDisplayParent.gameObject.SetActive(true);

            CellObject cellObject = selectableObject.GetComponent<CellObject>();
            if (cellObject != null)
            {
                _otherObjectIcon.sprite = cellObject.PortraitIcon;
                _otherObjectIcon.enabled = true;
            }
            else
            {
                // Objects without a CellObject show only their name, with the icon hidden.
                _otherObjectIcon.enabled = false;
            }
            _otherObjectText.text = selectableObject.name;
        }

        _objectPickerDialog = objectPickerDialog;
        _selectableObject = selectableObject;
        _selectionCallback = selectionCallback;
    }

    protected override void OnClicked()
    {
        // The callback runs before the dialog is removed from the queue; Setup must have run
        // first, or these fields are null.
        _selectionCallback(_selectableObject);
        _objectPickerDialog.RemoveFromQueue();

    }
}
