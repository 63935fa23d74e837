/*
 * Tracks what the human player has selected: one selectable object (with its cached Unit or
 * Structure), a unit action, or a player ability. A SelectionState mirrors which of these is
 * active. Input code calls TrySelectMouseObject, TrySelectCell or the next/previous helpers, which
 * resolve a target and end in SelectObject. SelectUnitAction and SelectPlayerAbility add an action
 * or ability on top of that, and the matching Deselect methods remove them. Each LateUpdate picks
 * a default action for a freshly selected unit, turns a short right click into a step back out of
 * the selection, and moves and tints a reticule over the selected object.
 */
using UnityEngine;
using System.Collections.Generic;
using QuariVik;
using UnityEngine.Events;

public class SelectionManager : SingletonBehaviour<SelectionManager>
{
    /// <summary>
    /// Invoked only from SelectObject when the selection actually changes; deselecting does not
    /// fire it.
    /// </summary>
    public UnityEvent onSelectionChanged = new UnityEvent();

    [SerializeField]
    private bool _selectInEditorToo;
    [SerializeField]
    private GameObject _selectionPrefab;

    private UnitAction _selectedUnitAction;
    private SelectableObject _selectedObject;
    private Structure _selectedStructure;
    private Unit _selectedUnit;
    private PlayerAbility _selectedPlayerAbility;
    /// <summary>
    /// Screen position at the right-button press, compared on release to tell a click from a drag.
    /// </summary>
    private Vector2 _mouseDownPosition;
    /// <summary>
    /// Set by the Select and Deselect methods. DeselectPlayerAbility resets it to NothingSelected
    /// every time it is called, so callers set their own state after calling it.
    /// </summary>
    private SelectionState _currentState;
    /// <summary>
    /// Created once in Awake and reused; it is shown only while an object is selected.
    /// </summary>
    private GameObject _selectionReticule;
    private Extrusion _selectionExtrusion;
    private Projector _selectionProjector;
    /// <summary>
    /// Per-instance copy of the projector material, so recolouring it per player does not change
    /// the shared material asset.
    /// </summary>
    private Material _selectionMaterial;

    public Structure SelectedStructure { get { return _selectedStructure; } }
    public Unit SelectedUnit { get { return _selectedUnit; } }
    public SelectableObject SelectedObject { get { return _selectedObject; } }
    public UnitAction SelectedUnitAction { get { return _selectedUnitAction; } }
    public PlayerAbility SelectedPlayerAbility { get { return _selectedPlayerAbility; } }

    public bool IsSelectableObjectSelected { get { return _selectedObject != null; } }
    public bool IsUnitActionSelected { get { return _selectedUnitAction != null; } }
    public bool IsPlayerAbilitySelected { get { return _selectedPlayerAbility != null; } }
    public bool IsUnitSelected { get { return _selectedUnit != null; } }
    public bool IsStructureSelected { get { return _selectedStructure != null; } }
    public SelectionState State { get { return _currentState; } }

    public override void Awake()
    {
        base.Awake();

        // The prefab must contain a Projector among its children, because the material is read
        // from it right away.
        _selectionReticule = Instantiate(_selectionPrefab);

        _selectionProjector = _selectionReticule.GetComponentInChildren<Projector>();
        _selectionMaterial = Instantiate(_selectionProjector.material);
        _selectionProjector.material = _selectionMaterial;

        _selectionReticule.SetActive(false);
    }

    private void LateUpdate()
    {

        // While a unit is merely selected, its move action is selected as soon as it can be
        // performed; a unit with no move action gets its IndirectCombatAction instead. Either
        // choice switches the state to UnitActionSelected, so this runs once per selection rather
        // than every frame.
        if(_currentState == SelectionState.ObjectSelected && _selectedUnit != null)
        {
            if(_selectedUnit.HasMoveAction)
            {
                if(_selectedUnit.MoveAction.CanBePerformedNow())
                {
                    SelectUnitAction(_selectedUnit.MoveAction);
                }
            }
            else
            {
                var combat = _selectedUnit.GetComponent<IndirectCombatAction>();
                if(combat != null && combat.CanBePerformedNow())
                {
                    SelectUnitAction(combat);
                }
            }

        }


        // The press position is recorded whatever the UI state, so the release check below always
        // has a reference point.
        if (Mouse.GetButtonDown(Mouse.Button.Right))
        {
            _mouseDownPosition = Mouse.Position;
        }

        if (UIManager.HasInstance && UIManager.Instance.State == UIState.GameScreen)
        {
            if(Mouse.GetButtonUp(Mouse.Button.Right))
            {
                // A squared distance under 15 counts as a click, which means less than about 3.9
                // pixels of travel. For example, a 3 by 2 pixel move gives 9 + 4 = 13 and is
                // treated as a click, while a 3 by 3 move gives 18 and is ignored as a drag.
                if((_mouseDownPosition - Mouse.Position).sqrMagnitude < 15)
                {
                    switch (_currentState)
                    {
                        case SelectionState.ObjectSelected:
                            DeselectObject();
                            break;
                        // If a non-move action is active on a unit that can move, right click
                        // drops only that action. The state returns to ObjectSelected, and the
                        // next LateUpdate selects the move action again if it can be performed. In
                        // every other case the whole object is deselected.
                        case SelectionState.UnitActionSelected:
                            // This is a hack to make it possible to retoggle movement action with right click
                            if (_selectedUnitAction is MoveAction || !_selectedUnit.HasMoveAction)
                            {
                                DeselectObject();
                            }
                            else
                            {
                                DeselectUnitAction();
                            }
                            break;
                        case SelectionState.PlayerAbilitySelected:
                            DeselectPlayerAbility();
                            break;
                    }
                }
            }
        }

        if (SelectedObject != null)
        {
            if (!_selectionReticule.activeSelf)
            {
                _selectionReticule.SetActive(true);
            }

            // The reticule follows the animated visual when there is one, so it tracks a unit
            // during its move animation rather than sitting at its transform.
            IMoveAnimator visual = SelectedObject.GetComponentInChildren<IMoveAnimator>();
            if (visual != null)
                _selectionReticule.transform.position = visual.VisualOrigin;
            else
                _selectionReticule.transform.position = SelectedObject.transform.position;
            // Requires a CellObject on the selected object, because its player type picks the
            // reticule colour.
            _selectionMaterial.color = InkPot.Instance.GetSelectionColor(SelectedObject.GetComponent<CellObject>().PlayerType);
        }
        else
        {
            if (_selectionReticule.activeSelf)
            {
                _selectionReticule.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Reselecting the current object does nothing and fires no event. Otherwise everything is
    /// cleared first, so the old object's OnDeselected runs before the new one's OnSelected. The
    /// argument is dereferenced, so it must not be null.
    /// </summary>
    public void SelectObject (SelectableObject newSelectedObject)
    {
        if (_selectedObject != newSelectedObject)
        {
            DeselectObject();
            DeselectUnitAction();
            DeselectPlayerAbility();

            _selectedObject = newSelectedObject;
            _selectedUnit = _selectedObject.GetComponent<Unit>();
            _selectedStructure = _selectedObject.GetComponent<Structure>();

            _selectedObject.OnSelected();
            // Set after the deselect calls, because DeselectPlayerAbility leaves the state at
            // NothingSelected.
            _currentState = SelectionState.ObjectSelected;

            if (onSelectionChanged != null)
                onSelectionChanged.Invoke();
        }
    }

    /// <summary>
    /// Clears any unit action first, then the object and its cached Unit and Structure. A selected
    /// player ability is left in place. Does nothing when no object is selected.
    /// </summary>
    public void DeselectObject ()
    {
        if (_selectedObject != null)
        {
            DeselectUnitAction();
            _selectedObject.OnDeselected();

            _selectedObject = null;
            _selectedUnit = null;
            _selectedStructure = null;
            _currentState = SelectionState.NothingSelected;
        }
    }

    /// <summary>
    /// Clears any object and any previous ability first, so an ability is never held together with
    /// an object selection. The ability gets OnSelected only if it implements ISelectable.
    /// </summary>
    public void SelectPlayerAbility(PlayerAbility ability)
    {
        DeselectObject();
        DeselectPlayerAbility();
        _selectedPlayerAbility = ability;
        if (_selectedPlayerAbility is ISelectable)
            (_selectedPlayerAbility as ISelectable).OnSelected();
        _currentState = SelectionState.PlayerAbilitySelected;
    }

    /// <summary>
    /// Works even when no ability is selected; the state is reset to NothingSelected either way.
    /// </summary>
    public void DeselectPlayerAbility ()
    {
        if (_selectedPlayerAbility != null)
        {
            if (_selectedPlayerAbility is ISelectable)
                (_selectedPlayerAbility as ISelectable).OnDeselected();
        }
        _selectedPlayerAbility = null;
        _currentState = SelectionState.NothingSelected;
    }

    /// <summary>
    /// Replaces any active unit action, calling OnDeselect on the old one before OnSelect on the
    /// new one, and then marks the human player's input dirty. The selected object is kept, so the
    /// action sits on top of it.
    /// </summary>
    public void SelectUnitAction(UnitAction action)
    {
        DeselectPlayerAbility();

        if (_selectedUnitAction != null)
        {
            _selectedUnitAction.OnDeselect();
        }

        _selectedUnitAction = action;
        if (_selectedUnitAction != null)
        {
            _selectedUnitAction.OnSelect();
        }

        _currentState = SelectionState.UnitActionSelected;
        PlayerManager.Instance.HumanPlayer.PlayerInput.SetDirty();
    }

    /// <summary>
    /// Falls back to ObjectSelected only while an object is still selected; otherwise the state is
    /// left as it was.
    /// </summary>
    public void DeselectUnitAction()
    {
        if (_selectedUnitAction != null)
        {
            // cancel out of targeting action
            _selectedUnitAction.OnDeselect();
        }
        _selectedUnitAction = null;
        if (_selectedObject != null)
            _currentState = SelectionState.ObjectSelected;
    }

    /// <summary>
    /// Steps through the current player's available units. When there is no such unit, the
    /// selection is cleared instead.
    /// </summary>
    public void TrySelectNextUnit()
    {
        var unit = PlayerManager.Instance.CurrentPlayer.GetNextAvailableUnit();
        if (unit != null)
        {
            SelectObject(unit.SelectableObject);
        }
        else
        {
            DeselectObject();
        }
    }

    /// <summary>
    /// Works like TrySelectNextUnit but steps backwards through the available units.
    /// </summary>
    public void TrySelectPreviousUnit()
    {
        var unit = PlayerManager.Instance.CurrentPlayer.GetPreviousAvailableUnit();
        if (unit != null)
        {
            SelectObject(unit.SelectableObject);
        }
        else
        {
            DeselectObject();
        }
    }

    /// <summary>
    /// Units on the Units layer within 10000 units of the camera take precedence, and the cell
    /// under the mouse is tried only when the ray hits no unit. A hit unit that is hidden from the
    /// human player is ignored, with no fallback to its cell.
    /// </summary>
    public void TrySelectMouseObject()
    {
        // Check if a unit is clickable
        RaycastHit[] unitHit = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), 10000, LayerMasks.Units);
        if (unitHit.Length > 0)
        {
            // Handle unit select
            var unit = unitHit[0].collider.GetComponentInParent<Unit>();
            if (unit != null)
            {
                if (!unit.HasDetectable || unit.Detectable.IsDetectedBy(PlayerManager.Instance.HumanPlayer))
                {
                    // Two or more units of the same player on one cell go through TrySelectCell so
                    // that one can be picked. For example, two of the player's own units stacked
                    // on a cell take that path, while a single own unit sharing a cell with an
                    // enemy unit is selected directly.
                    var overlappingUnits = unit.Cell.GetAllUnits().FindCount(u => u.PlayerType == unit.PlayerType);
                    if (overlappingUnits > 1)
                    {
                        TrySelectCell(unit.Cell);
                    }
                    else
                    {
                        SelectObject(unit.SelectableObject);
                    }
                }
            }
        }
        else
        {
            // Did not hit a unit
            // Is cell clickable?
            TrySelectCell(CellManager.Instance.MouseCell);
        }
    }

    /// <summary>
    /// Returns without acting when the mouse is over UI or the cell is null. Units are checked
    /// first and then the structure, and each call ends in at most one outcome: an immediate
    /// selection, a picker dialog, or nothing.
    /// </summary>
    public void TrySelectCell(Cell cell)
    {
        if (UIManager.Instance.IsMouseOverUI || cell == null)
        {
            return;
        }

        List<SelectableObject> selectables = new List<SelectableObject>();
        List<SelectableObject> lowPrioritySelectables = new List<SelectableObject>();

        List<Unit> selectableUnits = cell.GetAllUnits();
        for (int i = 0; i < selectableUnits.Count; i++)
        {
            // Units hidden from the human player are skipped. Visible ones are sorted by selection
            // priority, and a High priority unit is selected at once, which ends the search.
            if (!selectableUnits[i].HasDetectable || selectableUnits[i].Detectable.IsDetectedBy(PlayerManager.Instance.HumanPlayer))
            {
                var selectable = selectableUnits[i].GetComponent<SelectableObject>();

                if (selectable != null)
                {
                    switch (selectable.SelectionPriorty)
                    {
                        case SelectionPriority.Low:
                            lowPrioritySelectables.Add(selectable);
                            break;
                        case SelectionPriority.Normal:
                            selectables.Add(selectable);
                            break;
                        case SelectionPriority.High:
                            SelectObject(selectable);
                            return;
                        case SelectionPriority.Disabled:
                            break;
                    }
                }
            }
        }

        // If we have no units or structures ignore the low priority selection levels
        // Like patrol splash
        if (selectables.Count == 0 && lowPrioritySelectables.Count > 0)
        {
            selectables = lowPrioritySelectables;
        }

        // Drill down if unit is in garrison
        if (selectables.Count == 1)
        {
            var selectable = selectables[0];

            var garrison = selectable.GetComponent<Garrison>();
            // A single candidate that holds units is offered in the picker with itself first,
            // followed by its stored units. A candidate with an empty or absent garrison is
            // selected directly.
            if (garrison != null && !garrison.IsEmpty)
            {

                var selectableUnit = new List<SelectableObject> { selectable };

                selectables = selectableUnit;
                for (int i = 0; i < garrison.StoredUnits.Count; i++)
                {
                    if (selectable.SelectionPriorty == SelectionPriority.High)
                    {
                        SelectObject(selectable);
                        return;
                    }
                    selectables.Add(garrison.StoredUnits[i].SelectableObject);
                }
                UIManager.Instance.ObjectPickerDialog.Populate(selectables, SelectObject, true, "Select");
                return;
            }
            else
            {
                SelectObject(selectable);
                return;
            }
        }
        else
        {
            if (selectables.Count > 1)
            {
                // Several candidates go to the picker, with SelectObject passed as its callback.
                UIManager.Instance.ObjectPickerDialog.Populate(selectables, SelectObject, true, "Select");
                return;
            }
        }


        // Don't select hidden structures
        if (cell.HasStructure)
        {
            // Reached only when no unit was selectable, because any remaining candidate returned
            // above. The structure is considered when it belongs to an ally of the human player,
            // has no detectable component, or is detected by the human player.
            if (cell.Structure.Player.IsAllyOf(PlayerType.Human) || !cell.Structure.HasDetectable || cell.Structure.Detectable.IsDetectedBy(PlayerManager.Instance.HumanPlayer))
            {
                var selectable = cell.Structure.GetComponent<SelectableObject>();
                if (selectable != null)
                {
                    switch (selectable.SelectionPriorty)
                    {
                        case SelectionPriority.Low:
                            lowPrioritySelectables.Add(selectable);
                            break;
                        case SelectionPriority.Normal:
                            selectables.Add(selectable);
                            break;
                        case SelectionPriority.High:
                            SelectObject(selectable);
                            return;
                    }
                }

                // A ChildStructure forwards the selection to its contained object, or else to its
                // garrison's structure. Either of these takes precedence over the structure's own
                // Normal priority entry.
                var childStructure = cell.Structure.GetComponent<ChildStructure>();
                if (childStructure != null)
                {
                    if (childStructure.HasContainedSelectableObject)
                    {
                        SelectObject(childStructure.ContainedSelectableObject);
                        return;
                    }
                    if (childStructure.Garrison != null)
                    {
                        SelectObject(childStructure.Garrison.Structure.SelectableObject);
                        return;
                    }
                }
                // Otherwise the structure is selected if its priority was Normal.
                if (selectables.Count > 0)
                    SelectObject(selectables[0]);
            }
        }
    }
    private void CheckStateValidity()
    {

        switch(_currentState)
        {
            case SelectionState.NothingSelected:
                break;
            case SelectionState.ObjectSelected:
                // There should be a valid selected object
                break;
            case SelectionState.UnitActionSelected:
                // The selected object should be a unit
                break;
            case SelectionState.PlayerAbilitySelected:
                // There should be a valid player ability selected
                break;
        }
    }
}
