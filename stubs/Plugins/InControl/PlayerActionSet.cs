// Stand-in for InControl's PlayerActionSet: a named set of actions, each bound to keys.
using System.Collections.Generic;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> _actions = new List<PlayerAction>();

        public IReadOnlyList<PlayerAction> Actions => _actions;

        protected PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name);
            _actions.Add(action);
            return action;
        }

        // The set's actions lose their bindings, so they read no more input.
        public void Destroy()
        {
            foreach (PlayerAction action in _actions)
            {
                action.ClearBindings();
            }
            _actions.Clear();
        }
    }
}
