/*
 * Scenario action that only logs a message at runtime. Its editor context menu copies the text and
 * sprite of every AddInstructionPage on the GameObject into a SetInstructions component, adding
 * that component if it is missing. The old components are left in place.
 */
using UnityEngine;

namespace ScenarioActions
{
    public class AddInstructionPage : ScenarioActionBehaviour
    {
        [SerializeField, TextArea]
        protected string _text;
        [SerializeField]
        protected Sprite _sprite;

        public override void OnMyScenarioEventExecute()
        {
            Debug.LogFormat(this, "Ignoring depricated AddInstructionPage, use SetInstructions instead.");
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        [ContextMenu("Convert to SetInstructions")]
        private void Convert()
        {
            // The array includes this component as well as any others on the same GameObject.
            AddInstructionPage[] instructions = GetComponents<AddInstructionPage>();
            if (instructions.Length > 0)
            {
                SetInstructions setInstructions = GetComponent<SetInstructions>();
                if (setInstructions == null)
                {
                    setInstructions = gameObject.AddComponent<SetInstructions>();
                }
                var l = new System.Collections.Generic.List<InstructionDisplay.Instruction>();
                for (int i = 0; i < instructions.Length; i++)
                {
                    l.Add(new InstructionDisplay.Instruction(instructions[i]._text, instructions[i]._sprite));
                }
                // Appends to any instructions already present, so converting twice adds the pages
                // twice.
                setInstructions.AppendInstructions(l);
            }
        }
    }
}
