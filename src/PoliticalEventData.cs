/*
 * Picks a random political event from the child components. Whether it is bad depends on the human
 * player's average hearts and minds.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoliticalEventData : MonoBehaviour
{
    public PoliticalEvent GetRandomEvent()
    {
        // The chance of a bad event is one minus the average over 100, so an average of 70 gives a
        // 30% chance.
        var isBadEvent = RandomUtils.Chance(1f - (SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.AverageHeartsAndMinds / 100f));
        return GetRandomEvent(isBadEvent ? PoliticalEventType.Bad : PoliticalEventType.Good);
    }

    public PoliticalEvent GetRandomEvent(PoliticalEventType politcalEventType)
    {
        var events = new List<PoliticalEvent>();
        GetComponentsInChildren(events);
        // A lone event is returned whatever its type.
        if (events.Count == 1)
            return events[0];
        
        events.Shuffle();
        for (var index = 0; index < events.Count; index++)
            if (events[index].PoliticalEventType == politcalEventType)
                return events[index];

        // If no event matches the type, the first event after shuffling is returned.
        return events[0];
    }
}
