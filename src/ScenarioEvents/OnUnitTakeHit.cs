/*
 * Calls TryExecute for each hit on a unit that passes every configured filter. Hits come from both
 * the human and enemy players' unit-hit events. Health is not checked, so lethal and non-lethal
 * hits both qualify. StopListeners detaches both subscriptions only while the player manager
 * singleton still exists.
 */
using UnityEngine;

namespace ScenarioEvents {
  public class OnUnitTakeHit : ScenarioEvent {
    [BitField, SerializeField]
    private int _byObjectiveGroups;
    [SerializeField]
    private OptionalZone _byZone;
    [EnumMask, SerializeField]
    private ArmyType _byArmyMask = (ArmyType)EnumMask.Nothing;
    [EnumMask, SerializeField]
    private UnitType _byUnitMask = (UnitType)EnumMask.Nothing;

    protected override void StartListeners() {
      SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitTakeHit.AddListener(HandleOnUnitTakeHit);
      SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.onUnitTakeHit.AddListener(HandleOnUnitTakeHit);
      base.StartListeners();
    }

    protected override void StopListeners() {
      if (SingletonBehaviour<PlayerManager>.HasInstance) {
        SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.onUnitTakeHit.RemoveListener(HandleOnUnitTakeHit);
        SingletonBehaviour<PlayerManager>.Instance.EnemyPlayer.onUnitTakeHit.RemoveListener(HandleOnUnitTakeHit);
      }
      base.StopListeners();
    }

    private void HandleOnUnitTakeHit(Unit unit, CellObject source) {
      if (IsIncluded(unit))
        TryExecute();
    }

    private bool IsIncluded(Unit unit) {
      // The unit is rejected as soon as one filter fails, tested in order: army, unit type,
      // objective groups, then zone.
      if (!EnumMask.Contains(_byArmyMask, unit.Army))
        return false;
      if (!EnumMask.Contains(_byUnitMask, unit.UnitType))
        return false;
      if (_byObjectiveGroups != 0 && !unit.IsInAnyGroup(_byObjectiveGroups))
        return false;
      // An unset zone passes every unit. A set zone needs the unit's cell coordinate inside it,
      // and a unit without a cell is rejected.
      return !_byZone.IsValid || (unit.Cell != null && _byZone.Value.Contains(unit.Cell.Coordinate));
    }
  }
}
