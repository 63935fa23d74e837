/*
 * Repairs or heals a target: the unit's own damaged structures, broken waterworks, and damaged or
 * broken-down units allowed by the category and occupancy masks, including units garrisoned in a
 * structure. GetTargetAtCell decides what a cell offers and GetPoliticalPointsCost prices it.
 * ExecutionRoutine resolves which Health to restore, opening a picker when a garrison holds
 * healable units. OnObjectPicked, the picker's callback, stores the choice in _pickedObject, which
 * the routine reads after the dialog closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class HealAction : PathedUnitAction
{
	[SerializeField]
	[Tooltip("Specifies if this action can be used if the player has insufficient political points.")]
	private bool _politicalPointsAllowDeficitSpend;
	public override bool PoliticalPointsAllowDeficitSpend { get { return _politicalPointsAllowDeficitSpend; } }

	[SerializeField]
	[Tooltip("The number of political points that it costs for this unit to repair/heal another unit.")]
	[MinValue(0f)]
	private int _politicalPointsCost;
	
	[SerializeField]
	[Tooltip("Whether or not this unit can repair strcutures.")]
	private bool _canRepairStructures;
	[SerializeField]
	[Tooltip("The number of political points that it costs for this unit to repair a structure.")]
	[MinValue(0f)]
	private int _repairStructureCost;

	[SerializeField]
	[Tooltip("Whether or not this unit can repair a broken down waterworks.")]
	private bool _canRepairWaterworks;
	[SerializeField]
	[Tooltip("The number of political points it costs this unit to repair a broken down waterworks.")]
	[MinValue(0f)]
	private int _repairWaterworksCost;

	[SerializeField]
	[Tooltip("The unit categories that this unit can heal/repair.")]
	[EnumMask]
	private UnitCategory _repairableUnitCategories = EnumMask.GetMask(UnitCategory.Vehicle);

	[SerializeField]
	[Tooltip("The unit occupancy types that this unit can heal/repair.")]
	[EnumMask]
	private OccupancyType _repairableUnitOccupancies = EnumMask.GetMask(OccupancyType.Default);

	public override PoliticalPointsCause PoliticalPointsCause { get { return PoliticalPointsCause.Infrastructure; } }

	public override string GetTooltipText() { return "Repair a vehicle or structure"; }
	public override string GetCommandIssuedSoundCue(ITargetable target) { return "Bark_Yes"; }

	/// <summary>
	/// A null target costs nothing.
	/// </summary>
	public override int GetPoliticalPointsCost(ITargetable target)
	{
		if (target == null)
			return 0;

		Health health = null;

		if (target is CellObject)
		{
			health = (target as CellObject).Health;
		}
		else
		{
			// A target that is not a CellObject takes its health from the first ground unit with a
			// repairable occupancy, or else from the cell's structure.
			Cell targetCell = target.GetCell();

			if(targetCell.HasUnit(OccupancyType.Ground))
			{
				List<Unit> units = targetCell.GetAllUnits();

				foreach (Unit unit in units)
				{
					if (EnumMask.Contains(_repairableUnitOccupancies, unit.CurrentOccupancyType))
					{
						health = unit.Health;
						break;
					}
				}
			}
			else if (targetCell.HasStructure)
			{
				health = targetCell.Structure.Health;
			}
		}

		if(health == null)
		{
			// Without any health, only a waterworks structure has a cost.
			if (target is Structure && (target as Structure).HasComponent<Waterworks>())
				return _repairWaterworksCost;

			return 0;
		}

		// The price follows the target's type, not where the health came from. A cell target
		// resolved to a unit is still charged _repairStructureCost.
		return target is Unit ? _politicalPointsCost : _repairStructureCost;
	}
	/// <summary>
	/// Checks in this order: an own damaged structure (if allowed), a broken waterworks, a garrison
	/// holding a healable unit, then the player's own units on the cell; the first match wins. A
	/// garrison match returns the structure, not the unit.
	/// </summary>
	public override ITargetable GetTargetAtCell(Cell targetCell)
	{
		if (_canRepairStructures)
		{
			if (targetCell.HasStructure && targetCell.Structure.Player == _unit.Player && targetCell.Structure.HasHealth && targetCell.Structure.Health.IsDamaged)
				return targetCell.Structure;
		}

		if (targetCell.HasStructure)
		{
			Waterworks waterworks = targetCell.Structure.GetComponent<Waterworks>();
			if (_canRepairWaterworks && waterworks != null && waterworks.IsBroken)
				return targetCell.Structure;

			if (targetCell.Structure.HasGarrison && targetCell.Structure.Garrison.HasStoredUnits)
			{
				var storedUnits = targetCell.Structure.Garrison.StoredUnits;
				foreach (Unit unit in storedUnits)
				{
					if (CanHealUnit(unit))
					{
						return targetCell.Structure;
					}
				}
			}
		}

		List<Unit> units = targetCell.GetAllUnits(_unit.Player);
		for (int n = 0; n < units.Count; ++n)
		{
			if (CanHealUnit(units[n]))
			{
				return units[n];
			}
		}

		return null;
	}
	/// <summary>
	/// Rejects itself, requires both masks to match, and requires a Health that is damaged or
	/// broken down.
	/// </summary>
	private bool CanHealUnit(Unit unit)
	{
		if (unit == _unit)
			return false;

		if (!EnumMask.Contains(_repairableUnitCategories, unit.UnitCategory))
			return false;

		if (!EnumMask.Contains(_repairableUnitOccupancies, unit.CurrentOccupancyType))
			return false;

		if (unit.HasHealth)
		{
			if (unit.Health.IsDamaged || unit.Health.IsBrokenDown)
				return true;
		}

		return false;
	}

	private Health _pickedObject;
	protected void OnObjectPicked(SelectableObject selection)
	{
		// Stays null when the selection has no Health component, which the routine treats as a
		// cancel.
		_pickedObject = selection.GetComponent<Health>();
	}
	
	protected override IEnumerator ExecutionRoutine(ITargetable target)
	{
		yield return SingletonBehaviour<FollowCamera>.Instance.View(transform.position, 0.5f);

		// Resolves a non-CellObject target the same way GetPoliticalPointsCost does.
		if (!(target is CellObject))
		{
			Cell targetCell = target.GetCell();
			if (targetCell.HasUnit(OccupancyType.Ground))
			{
				List<Unit> units = targetCell.GetAllUnits();

				foreach (Unit unit in units)
				{
					if (EnumMask.Contains(_repairableUnitOccupancies, unit.CurrentOccupancyType))
					{
						target = unit;
						break;
					}
				}
			}
			else if (targetCell.HasStructure)
			{
				target = targetCell.Structure;
			}
		}

		Health health = null;
		string voHeal = null;

		if (target is Structure)
		{
			Structure targetStructure = (target as Structure);
			bool cancelled = false;

			if (targetStructure.HasGarrison && targetStructure.Garrison.HasStoredUnits)
			{
				List<SelectableObject> pickableObjects = new List<SelectableObject>();
				var storedUnits = target.GetCell().Structure.Garrison.StoredUnits;

				if (targetStructure.HasHealth && targetStructure.Health.IsDamaged)
				{
					pickableObjects.Add(targetStructure.SelectableObject);
				}

				for (int n = 0; n < storedUnits.Count; ++n)
				{
					if (CanHealUnit(storedUnits[n]))
					{
						pickableObjects.Add(storedUnits[n].SelectableObject);
					}
				}

				// The picker opens only when at least one entry is a stored unit. A damaged
				// structure alone goes straight to its own health.
				if (pickableObjects != null && pickableObjects.Count > 0 && !pickableObjects.TrueForAll(p => p == targetStructure.SelectableObject))
				{
					_pickedObject = null;
					SingletonBehaviour<UIManager>.Instance.ObjectPickerDialog.Populate(pickableObjects, OnObjectPicked, false, "Repair Unit");

					while (SingletonBehaviour<UIManager>.Instance.ObjectPickerDialog.IsShowing)
						yield return null;

					// Closing without a pick cancels, leaving health null so nothing is repaired.
					if (_pickedObject == null)
					{
						cancelled = true;
					}
					else
					{
						health = _pickedObject;
					}
				}
			}

			if (health == null && !cancelled)
			{
				health = (target as CellObject).Health;
				if(targetStructure.HasComponent<Waterworks>())
				{
					voHeal = "Bark_Waterworks_Repair_Ordered";
				}
			}
		}
		else if(target is Unit)
		{
			Unit targetUnit = (target as Unit);
			voHeal = "Bark_Repair_Ordered";
			health = targetUnit.Health;
		}

		// Plays the voice line, waits half a second unless in instant execution, then clears a
		// breakdown and refills health, each only when needed.
		if (health != null)
		{
			if(!string.IsNullOrEmpty(voHeal))
				VoiceOverManager.PushVO(voHeal);

			if (!CommandManager.Instance.InstantExecution)
				yield return new WaitForSeconds(0.5f);

			if (health.IsBrokenDown)
				health.RepairBreakdown();

			if (health.IsDamaged)
				health.FullyReplenishHealth();
		}
	}
}
