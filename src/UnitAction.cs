/*
 * Shared base for every unit action. It holds the serialized action-point cost, display priority
 * and icon, and checks and consumes action points. It asks an optional unlock component whether
 * the action is available. It raises a bool event on selection and deselection. Subclasses supply
 * the tooltip and may override cost checks, icon, sound cues and stance visibility.
 */
using UnityEngine;
using UnityEngine.Events;

// All subclasses require these components. If any of these components are missing, they are created automatically.
[RequireComponent(typeof(Unit))]
[RequireComponent(typeof(ActionPoints))]
public abstract class UnitAction : UnitBehaviour, ITooltip
{
    /// <summary>
    /// A concrete subclass of the generic UnityEvent; the flag is true on select and false on
    /// deselect.
    /// </summary>
    public class SelectionChanged : UnityEvent<bool> { }

    public SelectionChanged OnSelectionChanged = new SelectionChanged();

    [Tooltip("Affects the order of actions in the action bar.")]
    [SerializeField]
    protected int _displayPriority = 0;

    [Tooltip("The number of action points to deduct when performing this action.")]
    [SerializeField, NotNegative]
    protected int _actionPointCost = 1;

    [Tooltip("The icon that will be shown in the action bar (and some other places)")]
    [SerializeField, ExposeIf("ShowButton")]
    protected Sprite _icon = null;

    /// <summary>
    /// Optional component found at registration; when it is absent, every action counts as
    /// unlocked.
    /// </summary>
    private UnlockUnitActionsWhenFullyPromoted _unlocker;

    public virtual bool ShowButton
    {
        // The action bar button shows only when GetIcon returns a sprite, so overriding GetIcon
        // also changes visibility.
        get { return GetIcon() != null; }
    }

    public virtual bool DeselectAfterAction
    {
        get { return true; }
    }

    public int DisplayPriority
    {
        get { return _displayPriority; }
    }

    public int ActionPointCost
    {
        get { return _actionPointCost; }
    }

    public abstract string GetTooltipText();

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _unlocker = GetComponent<UnlockUnitActionsWhenFullyPromoted>();
    }

    public virtual bool ShowInStance(IUnitStance stance)
    {
        return false;
    }

    public virtual string GetCommandIssuedSoundCue(ITargetable target)
    {
        return "Bark_Yes";
    }

    public virtual string GetCommandCompletedSoundCue(ITargetable target)
    {
        return string.Empty;
    }

    public virtual bool CanBePerformedNow()
    {
        // Checks points without spending them; with 2 points available, a cost of 1 passes and a
        // cost of 3 fails.
        return _unit.ActionPoints.AvailablePoints >= _actionPointCost;
    }

    public virtual void ApplyCost()
    {
        // Spending is separate from the check above, so a caller must call ApplyCost itself once
        // the action is performed.
        _unit.ActionPoints.ConsumePoints(_actionPointCost);
    }

    public bool IsUnlocked()
    {
        // Returns false only when an unlocker exists and reports this action as still locked.
        if (_unlocker != null && !_unlocker.IsActionUnlocked(this))
        {
            return false;
        }

        return true;
    }

    public virtual Sprite GetIcon()
    {
        return _icon;
    }

    public virtual void OnSelect()
    {
        OnSelectionChanged.Invoke(true);
    }

    public virtual void OnDeselect()
    {
        OnSelectionChanged.Invoke(false);
    }
}
