using System;
using System.Collections.Generic;
using UnityEngine;

namespace Retro
{
    /// <summary>Creates tween sequences and runs their coroutines; keeps the live sequences so that single ones can stop their predecessors.</summary>
    public class RetroTween : MonoBehaviour
    {
        [Serializable]
        public class NamedCurve
        {
            public string name;
            public AnimationCurve curve;
        }

        private static RetroTween _instance;

        [SerializeField] private List<NamedCurve> _curves = new List<NamedCurve>();

        private readonly List<RetroTweenSequence> _sequences = new List<RetroTweenSequence>();

        public static RetroTween Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject tweenObject = new GameObject("RetroTween");
                    DontDestroyOnLoad(tweenObject);
                    _instance = tweenObject.AddComponent<RetroTween>();
                }

                return _instance;
            }
        }

        public static RetroTweenSequence New(object owner, string identifier = "")
        {
            return new RetroTweenSequence(owner, identifier, false);
        }

        // A sequence that stops every other live sequence of the same owner and identifier when it executes.
        public static RetroTweenSequence Single(object owner, string identifier = "")
        {
            return new RetroTweenSequence(owner, identifier, true);
        }

        public static long CalculateHashCode(object owner, string identifier)
        {
            long ownerHash = owner == null ? 0 : owner.GetHashCode();
            long identifierHash = identifier == null ? 0 : identifier.GetHashCode();
            return (ownerHash << 32) ^ (identifierHash & 0xffffffffL);
        }

        public void Add(RetroTweenSequence sequence)
        {
            if (!_sequences.Contains(sequence))
            {
                _sequences.Add(sequence);
            }
        }

        public void Remove(RetroTweenSequence sequence)
        {
            _sequences.Remove(sequence);
        }

        public void StopAll(object owner, string identifier)
        {
            long hash = CalculateHashCode(owner, identifier);
            for (int i = _sequences.Count - 1; i >= 0; i--)
            {
                RetroTweenSequence sequence = _sequences[i];
                if (sequence.HashCode == hash && Equals(sequence.SequenceObject, owner) && sequence.Identifier == identifier)
                {
                    _sequences.RemoveAt(i);
                    sequence.Stop();
                }
            }
        }

        public AnimationCurve GetCurve(string curveName)
        {
            NamedCurve namedCurve = _curves.Find(c => c.name == curveName);
            if (namedCurve == null)
            {
                Debug.LogWarningFormat("RetroTween has no ease curve named {0}", curveName);
                return AnimationCurve.Linear(0f, 0f, 1f, 1f);
            }

            return namedCurve.curve;
        }
    }
}
