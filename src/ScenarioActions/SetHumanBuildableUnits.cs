/*
 * Scenario action that replaces the list of buildable prefabs on every UnitBuilder found among the
 * human player's structure behaviours.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class SetHumanBuildableUnits : ScenarioActionBehaviour
    {
        [SerializeField] private GameObject[] _unitPrefabs;

        public override void OnMyScenarioEventExecute()
        {
            UnitBuilder[] structureUnitBuilders =
                SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetStructureBehaviours<UnitBuilder>();
            foreach (UnitBuilder structureUnitBuilder in structureUnitBuilders)
            {
                // Every builder receives the same prefab array.
                structureUnitBuilder.ReplaceBuildablePrefabs(_unitPrefabs);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        private void OnValidate()
        {
            // Editor check. The loop stops at the first prefab that fails validation, so later
            // prefabs are not checked in that pass.
            foreach (GameObject unitPrefab in _unitPrefabs)
            {
                if (!UnitBuilder.ValidatePrefab(unitPrefab, name))
                {
                    break;
                }
            }

        }
    }
}
