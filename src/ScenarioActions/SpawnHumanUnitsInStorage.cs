/*
 * Spawns a prefab unit at each storage found by the filter, up to a sampled count per storage.
 * Each unit is stored after a short tween delay, or destroyed if the storage can no longer take
 * it. Groups, reinforcement audio and a title are applied at once to every spawned unit.
 */
using System.Collections.Generic;

using Retro;

using UnityEngine;

namespace ScenarioActions
{
    public class SpawnHumanUnitsInStorage : ScenarioActionBehaviour
    {
        [SerializeField] private Filter _storageFilter;
        [SerializeField] private Unit _unitPrefab;
        [SerializeField] private AdjustmentValue _count;
        [SerializeField, Tooltip("The name of the unit.\nReplaces # with a usage count or @ with the equivalent phonetic alphabet word")] private OptionalString _setName;
        [SerializeField, BitField] private int _addToGroups;
        [SerializeField, SoundPrototype] private string _reinforcementAudio;

        public override void OnMyScenarioEventExecute()
        {
            List<UnitStorage> locations = new List<UnitStorage>();
            GetLocations(locations);

            // Sampled once and reused, so 2 storages with a count of 3 give up to 6 units.
            int count = _count.SampleInteger(true);

            for (int i = 0; i < locations.Count; i++)
            {
                UnitStorage storage = locations[i];
                Vector3 pos = storage.transform.position;
                for (int j = 0; j < count; j++)
                {
                    // Storing is deferred, so IsFull may not yet count units spawned earlier in
                    // this loop. Extra units are caught by the check inside the tween.
                    if (storage.IsFull)
                        break;
                    GameObject spawnedObject = GameObject.Instantiate(_unitPrefab.gameObject, pos, Quaternion.identity);
                    Unit unit = spawnedObject.GetComponent<Unit>();
                    // A unit that fails this check is neither stored nor destroyed, so it stays at
                    // the storage position.
                    if (storage.CanStoreUnit(unit, false))
                    {
                        RetroTween.New(this)
                            .Wait(1)
                            .Action((RetroTweenSequence obj) =>
                            {
                                // Checked again because the storage may have filled or changed
                                // during the wait.
                                if (storage.CanStoreUnit(unit, false))
                                    storage.InstantlyStore(unit, false);
                                else
                                    GameObject.Destroy(unit.gameObject);
                            })
                            .Execute();

                    }
                    // Applied at spawn, so a unit destroyed later by the tween also gets these.
                    unit.AddToGroups(_addToGroups);

                    if (_reinforcementAudio != null)
                    {
                        // A voice-over is pushed for each spawned unit, not once per event.
                        VoiceOverManager.PushVO(_reinforcementAudio);
                    }

                    if (_setName.IsValid)
                    {
                        unit.FormatTitle(_setName.Value);
                    }
                    else
                    {
                        // With no name template, the unit's own title is set again through
                        // SetTitle.
                        unit.SetTitle(unit.Title);
                    }
                }
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        private void GetLocations(List<UnitStorage> results)
        {
            results.Clear();
            _storageFilter.GetCellObjectComponents(results);
        }
    }
}
