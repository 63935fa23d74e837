/*
 * Keeps a row of pooled action buttons in step with the selected unit's actions. The bar listens
 * for command start, command completion and selection changes, and each of these triggers
 * UpdateBar. Subscription only happens once the initializer has started, and only for managers
 * that exist. UpdateBar sizes the pool to the unit's action count, hides buttons whose action
 * shouldn't show, numbers the visible ones in order and marks the selected action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitActionBar : MonoBehaviour
{
    [SerializeField]
    private GameObject _unitActionButtonPrefab;

	private ChildPool<UnitActionButton> _buttons;

	private int _visibleButtons;

	private List<UnitAction> actions = new List<UnitAction>();

	public int VisibleButtons
	{
		get { return _visibleButtons; }
	}
	
	private void OnEnable()
	{
		this.EnableEvents();
	}
	
	private void Start()
	{
		this.EnableEvents();
	}

	private void OnDisable()
	{
		this.DisableEvents();
	}

	private void Awake()
	{
		this._buttons = new ChildPool<UnitActionButton>(base.transform, this._unitActionButtonPrefab, 8);
	}

	private void EnableEvents()
	{
		if (Initializer.IsStarted)
		{
			if (SingletonBehaviour<CommandManager>.HasInstance)
			{
				SingletonBehaviour<CommandManager>.Instance.onCommandComplete.AddListener(new UnityEngine.Events.UnityAction(this.UpdateBar));
				SingletonBehaviour<CommandManager>.Instance.onCommandStart.AddListener(new UnityEngine.Events.UnityAction(this.UpdateBar));
			}
			if (SingletonBehaviour<SelectionManager>.HasInstance)
			{
				SingletonBehaviour<SelectionManager>.Instance.onSelectionChanged.AddListener(new UnityEngine.Events.UnityAction(this.UpdateBar));
			}
		}
	}

	private void DisableEvents()
	{
		if (Initializer.IsStarted)
		{
			if (SingletonBehaviour<CommandManager>.HasInstance)
			{
				SingletonBehaviour<CommandManager>.Instance.onCommandComplete.RemoveListener(new UnityEngine.Events.UnityAction(this.UpdateBar));
				SingletonBehaviour<CommandManager>.Instance.onCommandStart.RemoveListener(new UnityEngine.Events.UnityAction(this.UpdateBar));
			}
			if (SingletonBehaviour<SelectionManager>.HasInstance)
			{
				SingletonBehaviour<SelectionManager>.Instance.onSelectionChanged.RemoveListener(new UnityEngine.Events.UnityAction(this.UpdateBar));
			}
		}
	}

	/// <summary>
	/// The checks run in order and stop at the first failure. A stance only decides, through the
	/// action's own ShowInStance, once the action is unlocked, flagged to show and performable now,
	/// and the unit can still act this turn.
	/// </summary>
	private bool ShouldShowActionButton(Unit unit, UnitAction action)
	{
		if (!action.IsUnlocked())
		{
			return false;
		}

		if (!action.ShowButton)
		{
			return false;
		}

		if (!action.CanBePerformedNow())
		{
			return false;
		}

		if (!unit.CanStillPerformActionsThisTurn)
		{
			return false;
		}
		else if (unit.IsInStance)
		{
			return action.ShowInStance(unit.CurrentStance);
		}

		return true;
	}

	private void UpdateBar()
	{
		this._visibleButtons = 0;

		// Only units whose player is human get buttons. Any other selection, or no selection,
		// empties the pool.
		if (SingletonBehaviour<SelectionManager>.Instance.SelectedUnit != null && SingletonBehaviour<SelectionManager>.Instance.SelectedUnit.Player.IsHuman)
		{
			SingletonBehaviour<SelectionManager>.Instance.SelectedUnit.Actions.CopyTo(this.actions);
			// One button per action keeps button i paired with action i, whether it is shown or
			// not.
			this._buttons.SetElementCount(actions.Count);

			for (int i = 0; i < this.actions.Count; i++)
			{
				if (!ShouldShowActionButton(SingletonBehaviour<SelectionManager>.Instance.SelectedUnit, this.actions[i]))
				{
					this._buttons[i].gameObject.SetActive(false);
				}
				else
				{
					// The second argument is the button's place among the shown buttons. For
					// actions A (hidden), B and C (shown), B gets 0, C gets 1, and VisibleButtons
					// ends at 2.
					this._buttons[i].SetAction(this.actions[i], this._visibleButtons);
					this._visibleButtons++;
				}

				// Selection state is applied to every button, hidden ones included.
				if (SingletonBehaviour<SelectionManager>.Instance.SelectedUnitAction == this.actions[i])
				{
					this._buttons[i].OnSelected();
				}
				else
				{
					this._buttons[i].OnDeselected();
				}
			}
		}
		else
		{
			this._buttons.Clear();
		}
	}
}
