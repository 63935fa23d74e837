// Stand-in for UnityEngine.ScriptableObject: a data object; Awake and OnEnable run when it is created.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            PlayerLoop.WakeAsset(so);
            return so;
        }
    }
}
