/*
 * Queues automatic landings and takeoffs for a helicopter as a self-targeting action and plays the
 * matching animation when that action runs. Movement, occupancy and turn callbacks call TryLand or
 * TryTakeoff, which only add a SelfTargetingUnitActionCommand to the CommandManager for the unit's
 * player. ExecutionRoutine later chooses the direction from the unit's occupancy at that moment:
 * Air means land, Ground means take off. IHelicopterLander components are told before the takeoff
 * animation and after the landing animation. The animator is looked up during cell registration,
 * and a unit that is neither stored nor garrisoned takes off when registration ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class HelicopterLanding : SelfTargetingUnitAction, ICellMovementListener, ICellObjectOccupationListener, ITurnListener, IUnitStorageListener
{
    [Tooltip("The terrain types that this helicopter can land on in order to load or unload a unit.")]
    [SerializeField]
    [EnumMask]
    private TerrainType _landableTerrainMask = EnumMask.GetMask(TerrainType.Plains, TerrainType.Highway, TerrainType.Road);

    /// <summary>
    /// Gathered in Awake from components on this GameObject only, not its children.
    /// </summary>
    private List<IHelicopterLander> _helicopterLanders;

    /// <summary>
    /// Set in PreCellRegistration so it is ready before PostCellRegistration and ExecutionRoutine
    /// use it.
    /// </summary>
    private IHelicopterAnimator _helicopterAnimator;

    public override bool ShowButton => false;

    private void Awake()
    {
        _helicopterLanders = new List<IHelicopterLander>(GetComponents<IHelicopterLander>());
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        _helicopterAnimator = GetComponentInChildren<IHelicopterAnimator>();
    }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();
        // A helicopter outside any storage or garrison plays the takeoff animation directly,
        // without queuing a command.
        if (Unit.CurrentStorage == null && Unit.GetGarrison() == null)
        {
            StartCoroutine(_helicopterAnimator.TakeoffAnimation());
        }
    }

    public void OnTurnStart()
    {
        // TryTakeoff refuses while the unit is damaged, so a landed helicopter stays down until it
        // is healed.
        if (Unit.CurrentOccupancyType == OccupancyType.Ground)
        {
            TryTakeoff();
        }
    }

    public void OnTurnEnd()
    {
    }

    /// <summary>
    /// A structure blocks landing only if this player can see it and it refuses this unit category.
    /// A ground unit blocks unless it is an opponent with a Detectable this player has not
    /// detected, so a hidden enemy does not prevent landing.
    /// </summary>
    public bool CanLandOnCell(Cell cell)
    {
        if (!EnumMask.Contains(_landableTerrainMask, cell.TerrainType))
        {
            return false;
        }
        if (cell.HasStructure && (!cell.Structure.HasDetectable || cell.Structure.Detectable.IsDetectedBy(_unit.Player)) && !cell.Structure.AllowsTraversal(_unit.UnitCategory))
        {
            return false;
        }
        Unit unit = cell.GetUnit(OccupancyType.Ground);
        if (unit != null && (!unit.Player.IsOpponentOf(_unit.Player) || !unit.HasDetectable || unit.Detectable.IsDetectedBy(_unit.Player)))
        {
            return false;
        }
        return true;
    }

    public override string GetTooltipText()
    {
        return string.Empty;
    }

    public void OnMyCellOccupationChanged(Cell newCell, Cell oldCell, bool isOccupyingNewCell)
    {
        // Landing is tried only when the cell just entered is the move action's current
        // destination, so cells crossed on the way trigger nothing.
        if (Unit.HasMoveAction && Unit.MoveAction.HasCurrentTarget && Unit.MoveAction.CurrentTarget.GetCell() == newCell)
        {
            TryLand();
        }
    }

    public void OnUnitEnteredMyCell(Unit unit)
    {
    }

    public void OnUnitExitedMyCell(Unit unit)
    {
        // When another unit leaves, a grounded helicopter may take off, and an airborne one may
        // now have room to land.
        if (Unit.CurrentOccupancyType == OccupancyType.Ground)
        {
            TryTakeoff();
        }
        else if (Unit.CurrentOccupancyType == OccupancyType.Air)
        {
            TryLand();
        }
    }

    private void TryLand()
    {
        Cell cell = Unit.Cell;
        // Stored units and cells without a structure never land.
        if (Unit.IsStored || cell == null || !cell.HasStructure)
        {
            return;
        }
        // Landing needs all of these: the structure is a MaintenanceYard, the unit is airborne, no
        // ground unit is present, and the structure can either heal this damaged unit or refuel
        // it. For example, an undamaged helicopter over a yard whose RefuelPoint cannot refuel it
        // stays in the air.
        if (((Unit.HasHealth && Unit.Health.IsDamaged && cell.Structure.TryGetComponent<UnitHealer>(out var component) && component.CanHealUnit(Unit)) || 
            (cell.Structure.TryGetComponent<RefuelPoint>(out var responsibleForRefueling) && responsibleForRefueling.CanRefuelUnit(Unit, false, false))) && 
            cell.Structure.StructureType == StructureType.MaintenanceYard && Unit.CurrentOccupancyType == OccupancyType.Air && 
            !cell.HasUnit(OccupancyType.Ground))
        {
            SingletonBehaviour<CommandManager>.Instance.AddCommand(new SelfTargetingUnitActionCommand(this), _unit.Player);
        }
    }

    private void TryTakeoff()
    {
        Cell cell = Unit.Cell;
        // A unit without Health never takes off here, and the cell's air slot must be free.
        if (!Unit.IsStored && Unit.HasHealth && !Unit.Health.IsDamaged && Unit.CurrentOccupancyType == OccupancyType.Ground && !cell.HasUnit(OccupancyType.Air))
        {
            SingletonBehaviour<CommandManager>.Instance.AddCommand(new SelfTargetingUnitActionCommand(this), _unit.Player);
        }
    }

    protected override IEnumerator ExecutionRoutine()
    {
        // The direction is chosen when the command runs, so one command type serves both landing
        // and takeoff, and a missing animator makes both branches do nothing.
        if (Unit.CurrentOccupancyType == OccupancyType.Air)
        {
            if (_helicopterAnimator != null)
            {
                // Runs on the CommandManager's coroutine, and landers are notified only after
                // touchdown finishes.
                yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_helicopterAnimator.LandAnimation(true));
                _helicopterLanders.ForEach(delegate (IHelicopterLander h)
                {
                    h.OnHelicopterLanded();
                });
                // The yard's FOBExtension is told the unit entered only after the landing
                // completes.
                if (Unit.Cell.HasStructure && Unit.Cell.Structure.TryGetComponent(out FOBExtension component))
                {
                    component.OnUnitEnteredMyCell(_unit);
                }
            }
        }
        else if (Unit.CurrentOccupancyType == OccupancyType.Ground && _helicopterAnimator != null)
        {
            // Landers are notified before the takeoff animation starts.
            _helicopterLanders.ForEach(delegate (IHelicopterLander h)
            {
                h.OnHelicopterLiftoff();
            });
            yield return SingletonBehaviour<CommandManager>.Instance.StartCoroutine(_helicopterAnimator.TakeoffAnimation());
        }
    }

    public void OnUnitStored(Unit unit)
    {
    }

    public void OnUnitUnstored(Unit unit, Cell newCell)
    {
    }
}
