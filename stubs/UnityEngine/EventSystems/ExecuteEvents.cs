// Stand-in for UnityEngine.EventSystems.ExecuteEvents: sends an event to the active handlers on a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = new List<T>();
            if (target != null && target.activeInHierarchy)
            {
                foreach (Component component in target.GetComponents<Component>())
                {
                    if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                    {
                        handlers.Add(handler);
                    }
                }
            }
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }
    }
}
