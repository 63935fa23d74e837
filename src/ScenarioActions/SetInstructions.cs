/*
 * Scenario action that pushes its instruction list to the UI instruction display, optionally
 * marked to be cleared when the turn ends.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ScenarioActions
{
    public class SetInstructions : ScenarioActionBehaviour
    {
        [SerializeField] private InstructionDisplay.Instruction[] _instructions;
        [SerializeField] private bool _clearOnTurnEnd;

        public override void OnMyScenarioEventExecute()
        {
            SingletonBehaviour<UIManager>.Instance.InstructionDisplay.SetInstructions(_instructions, _clearOnTurnEnd);
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        /// <summary>
        /// Builds a new array holding the current instructions followed by the given ones, treating
        /// either null as empty. For example, 2 existing plus 3 appended gives 5. The next
        /// execution then shows the combined list.
        /// </summary>
        public void AppendInstructions(IList<InstructionDisplay.Instruction> instructions)
        {
            List<InstructionDisplay.Instruction> newInstructions = new List<InstructionDisplay.Instruction>();
            if (_instructions != null)
            {
                newInstructions.AddRange(_instructions);
            }
            if (instructions != null)
            {
                newInstructions.AddRange(instructions);
            }
            _instructions = newInstructions.ToArray();
        }
    }
}
