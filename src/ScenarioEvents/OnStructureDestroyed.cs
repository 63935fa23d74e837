/*
 * Calls TryExecute when a hit leaves a structure dead and that structure passes every configured
 * filter. StartListeners attaches one handler to both the human and enemy players' structure-hit
 * events. StopListeners detaches it only while the player manager singleton still exists. The
 * handler checks health after each hit rather than listening for a separate destruction event.
 */
using UnityEngine;

namespace ScenarioEvents {
  public class OnStructureDestroyed : ScenarioEvent {
    [BitField, SerializeField]
    private int _byObjectiveGroups;
    [SerializeField]
    private OptionalZone _byZone;
    [EnumMask, SerializeField]
    private ArmyType _byArmyMask = (ArmyType)EnumMask.Nothing;
    [EnumMask, SerializeField]
    private StructureType _byStructureMask = (StructureType)EnumMask.Nothing;

    protected override void StartListeners() {
      SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onStructureTakeHit.AddListener(HandleOnStructureTakeHit);
      SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.onStructureTakeHit.AddListener(HandleOnStructureTakeHit);
      base.StartListeners();
    }

    protected override void StopListeners() {
      if (SingletonBehaviour<PlayerManager>.HasInstance) {
        SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onStructureTakeHit.RemoveListener(HandleOnStructureTakeHit);
        SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.onStructureTakeHit.RemoveListener(HandleOnStructureTakeHit);
      }
      base.StopListeners();
    }

    private void HandleOnStructureTakeHit(Structure structure, CellObject source) {
      // HasHealth is tested before Health is read, so structures without health never trigger this
      // event.
      if (IsIncluded(structure) && structure.HasHealth && structure.Health.IsDead)
        TryExecute();
    }

    private bool IsIncluded(Structure structure) {
      if (!EnumMask.Contains(_byArmyMask, structure.Army))
        return false;
      if (!EnumMask.Contains(_byStructureMask, structure.StructureType))
        return false;
      // A zero group mask turns the group filter off. Otherwise the structure must belong to at
      // least one group in the mask.
      if (_byObjectiveGroups != 0 && !structure.IsInAnyGroup(_byObjectiveGroups))
        return false;
      // An unset zone accepts any structure. A set zone rejects a structure that has no cell.
      return !_byZone.IsValid || (structure.Cell != null && _byZone.Value.Contains(structure.Cell.Coordinate));
    }
  }
}
