/*
 * Keeps a deck of political event data, optionally shuffled once at Start. On each scenario
 * execution it draws the top card, picks a random event from a clone of that card and runs the
 * event. The remaining deck is saved as a list of card names. Loading restores it by filtering the
 * configured deck down to those names.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ScenarioActions
{
    public class SpawnPoliticalEvent : ScenarioActionBehaviour, ICustomSavable, ISavable
    {
        [SerializeField] private bool _RandomizeDeck = true;
        [SerializeField] private List<PoliticalEventData> _eventDeck;

        public string SaveClassName => GetType().Name;

        private void Start()
        {
            if (_RandomizeDeck)
            {
                CollectionExtensions.Shuffle(_eventDeck);
            }
        }

        public override void OnMyScenarioEventExecute()
        {
            SpawnEvent();
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        /// <summary>
        /// An empty deck makes the draw do nothing. The drawn card is removed before use, so the
        /// same list entry is not drawn again.
        /// </summary>
        private void SpawnEvent(PoliticalEventType? politicalEventType)
        {
            if (_eventDeck.Count > 0)
            {
                PoliticalEventData eventData = _eventDeck[0];
                _eventDeck.RemoveAt(0);
                // The event is taken from a clone, and the clone is destroyed once its event has
                // executed.
                PoliticalEventData eventDataCopy = Instantiate(eventData);
                PoliticalEvent politicalEvent;
                // A null type lets any event be chosen; the Positive and Negative context menu
                // entries restrict the choice.
                if (!politicalEventType.HasValue)
                {
                    politicalEvent = eventDataCopy.GetRandomEvent();
                }
                else
                {
                    politicalEvent = eventDataCopy.GetRandomEvent(politicalEventType.Value);
                }
                politicalEvent.Execute();
                Destroy(eventDataCopy);
            }
        }

        /// <summary>
        /// The parameterless draw is used by scenario execution and is also reachable from the
        /// inspector context menu.
        /// </summary>
        [ContextMenu("Spawn Event")]
        private void SpawnEvent()
        {
            SpawnEvent(null);
        }

        [ContextMenu("Spawn Event As Positive")]
        private void SpawnEventAsPositive()
        {
            SpawnEvent(PoliticalEventType.Positive);
        }

        [ContextMenu("Spawn Event As Negative")]
        private void SpawnEventAsNegative()
        {
            SpawnEvent(PoliticalEventType.Negative);
        }

        [System.Serializable]
        public class PoliticalEventSaveData
        {
            public List<string> availableEvents;
        }
        
        /// <summary>
        /// Only card names are stored, so loading depends on each card asset keeping the same name.
        /// </summary>
        public string Save()
        {
            return JsonUtility.ToJson(
                new PoliticalEventSaveData()
                {
                    availableEvents = _eventDeck.ConvertAll((e) => { return e.name; }),
                });
        }

        /// <summary>
        /// Removes cards whose names are not in the saved list. The surviving cards keep the deck's
        /// current order, not the order they were saved in. Duplicate names are all kept.
        /// </summary>
        public void Load(SaveData saveData)
        {
            PoliticalEventSaveData events = JsonUtility.FromJson<PoliticalEventSaveData>(saveData.customData);
            _eventDeck.RemoveAll((e) => !events.availableEvents.Contains(e.name));
        }
    }
}
