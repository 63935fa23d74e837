// Stand-in for InControl's PlayerAction: an action bound to keys, read from UnityEngine.Input.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class PlayerAction
    {
        private readonly List<Key> _bindings = new List<Key>();

        public string Name { get; }

        internal PlayerAction(string name)
        {
            Name = name;
        }

        public void AddDefaultBinding(Key key)
        {
            if (!_bindings.Contains(key))
            {
                _bindings.Add(key);
            }
        }

        public void ClearBindings() => _bindings.Clear();

        public bool IsPressed => _bindings.Exists(k => Input.GetKey(k.ToKeyCode()));
        public bool WasPressed => _bindings.Exists(k => Input.GetKeyDown(k.ToKeyCode()));
        public bool WasReleased => _bindings.Exists(k => Input.GetKeyUp(k.ToKeyCode()));
        public float Value => IsPressed ? 1f : 0f;
    }
}
