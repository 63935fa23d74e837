// Stand-in for UnityEngine.Animator: parameters kept by hash; no state machine runs, so every state reads as finished.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        // A stable hash of the name (FNV-1a), the same in every run.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        public void SetTrigger(string name) => _bools[StringToHash(name)] = true;
        public void ResetTrigger(string name) => _bools[StringToHash(name)] = false;
        public void SetBool(string name, bool value) => _bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out var v) && v;
        public void SetFloat(string name, float value) => _floats[StringToHash(name)] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => _floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
        public void SetInteger(string name, int value) => _ints[StringToHash(name)] = value;
        public int GetInteger(string name) => _ints.TryGetValue(StringToHash(name), out var v) ? v : 0;

        public void Play(string stateName, int layer, float normalizedTime) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(1f);
    }

    // Stand-in for UnityEngine.AnimatorStateInfo: a finished state with no name or tag.
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(float time) { normalizedTime = time; }

        public float normalizedTime { get; }
        public bool IsName(string name) => false;
        public bool IsTag(string tag) => false;
    }

    // Stand-in for UnityEngine.RuntimeAnimatorController.
    public class RuntimeAnimatorController : Object { }

    // Stand-in for UnityEngine.StateMachineBehaviour: callbacks an Animator would raise (none runs here).
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
