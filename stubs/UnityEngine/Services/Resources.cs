// Stand-in for UnityEngine.Resources: assets the start registers by path (stand-in-only Register); null when none.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) { _assets[path] = asset; }

        public static Object Load(string path, Type systemTypeInstance)
            => _assets.TryGetValue(path, out Object a) && a && systemTypeInstance.IsInstanceOfType(a) ? a : null;
    }
}
