/*
 * Calls TryExecute when the selection changes to a structure that passes every configured filter.
 * StartListeners subscribes to the selection manager's change event. StopListeners unsubscribes
 * only if that singleton still exists.
 */
using UnityEngine;

namespace ScenarioEvents {
  public class OnStructureSelected : ScenarioEvent {
    [BitField, SerializeField]
    private int _byObjectiveGroups;
    [SerializeField]
    private OptionalZone _byZone;
    [EnumMask, SerializeField]
    private ArmyType _byArmyMask = (ArmyType)EnumMask.Nothing;
    [EnumMask, SerializeField]
    private StructureType _byStructureMask = (StructureType)EnumMask.Nothing;

    protected override void StartListeners() {
      SingletonBehaviour<SelectionManager>.Instance.onSelectionChanged.AddListener(HandleOnSelectionChanged);
      base.StartListeners();
    }

    protected override void StopListeners() {
      if (SingletonBehaviour<SelectionManager>.HasInstance)
        SingletonBehaviour<SelectionManager>.Instance.onSelectionChanged.RemoveListener(HandleOnSelectionChanged);
      base.StopListeners();
    }

    private void HandleOnSelectionChanged() {
      // IsStructureSelected is checked first, so IsIncluded only receives a structure when one is
      // actually selected.
      if (SingletonBehaviour<SelectionManager>.Instance.IsStructureSelected && IsIncluded(SingletonBehaviour<SelectionManager>.Instance.SelectedStructure))
        TryExecute();
    }

    private bool IsIncluded(Structure structure) {
      if (!EnumMask.Contains(_byArmyMask, structure.Army))
        return false;
      if (!EnumMask.Contains(_byStructureMask, structure.StructureType))
        return false;
      // Zero means no group filter. Any nonzero mask requires membership in at least one of its
      // groups.
      if (_byObjectiveGroups != 0 && !structure.IsInAnyGroup(_byObjectiveGroups))
        return false;
      // With a zone set, a structure lacking a cell fails the check instead of dereferencing null.
      return !_byZone.IsValid || (structure.Cell != null && _byZone.Value.Contains(structure.Cell.Coordinate));
    }
  }
}
