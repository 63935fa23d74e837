/*
 * Keeps an ordered list of steps, each holding a coroutine or an action, which the chained builder
 * calls append and TweenSequence later runs one at a time on the shared Master MonoBehaviour.
 * Execute may first stop other sequences for the same object and identifier, then starts the
 * driving coroutine and registers the sequence with RetroTween.Instance; the sequence removes
 * itself once its last step is done. Every coroutine started through StartCoroutine is recorded,
 * so Stop can halt the driver and all nested steps together. The loop re-reads the step count on
 * each pass, so steps appended while it runs are still reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Retro
{
	[Serializable]
	public class RetroTweenSequence
	{
		// This will store the behavior
		[Serializable]
		public struct RetroTweenSequenceStep
		{
			/// <summary>
			/// Unity serializes only this public string; the private enumerator and action fields
			/// are not serialized, so this label is the only part of a step kept by the serialized
			/// list.
			/// </summary>
			public string thing;
			IEnumerator _enumerator;
			RetroTweenSequenceAction _action;

			/// <summary>
			/// Each step holds exactly one of an enumerator or an action, with the other left null.
			/// </summary>
			public RetroTweenSequenceStep(IEnumerator enumerator)
			{
				_enumerator = enumerator;
				_action = null;
				thing = ((object) _enumerator).ToString();
			}

			public RetroTweenSequenceStep(RetroTweenSequenceAction action)
			{
				_enumerator = null;
				_action = action;
				thing = ((object) _action).ToString();
			}

			public IEnumerator enumerator { get { return _enumerator; } }
			public RetroTweenSequenceAction action { get { return _action; } }
		}


		// Information about this group
		public string sequenceObjectName;

		/// <summary>
		/// Grows with every StartCoroutine call and is never cleared, so Stop reaches every
		/// coroutine this sequence has started.
		/// </summary>
		private List<IEnumerator> _enumerators = new List<IEnumerator>();

		[SerializeField]
		private List<RetroTweenSequenceStep> tweenSteps = new List<RetroTweenSequenceStep>();

		public RetroTweenSequence(object sequenceObject, string identifier, bool single)
		{
			// A Unity object contributes its name, null gives a fixed placeholder, and any other
			// object its ToString text.
			if (sequenceObject is UnityEngine.Object)
				sequenceObjectName = (sequenceObject as UnityEngine.Object).name;
			else if(sequenceObject == null)
				sequenceObjectName = "NULL REFERENCE";
			else
				sequenceObjectName = sequenceObject.ToString();
			
			// New
			tweenSteps = new List<RetroTweenSequenceStep>();
			// Every coroutine of this sequence, the driver and each step, runs on this shared
			// instance.
			Master = RetroTween.Instance;
			SequenceObject = sequenceObject;
			Identifier = identifier;
			IsSingle = single;
			Initialize();
		}
		
		void Initialize()
		{
			UpdateHash();
			IsStarted = false;
			IsComplete = false;
			IsStopped = false;
		}

		// Create hashcode for quick comparing and fast search
		void UpdateHash()
		{
			// Built from the object and identifier together, so sequences sharing both values get
			// the same hash.
			HashCode = RetroTween.CalculateHashCode(SequenceObject, Identifier);
		}

		public object SequenceObject { get; protected set; }
		public string Identifier { get; protected set; }
		public long HashCode { get; protected set; }
		public bool IsStarted { get; protected set; }
		public bool IsComplete { get; protected set; }
		public bool IsStopped { get; protected set; }
		/// <summary>
		/// True only after the sequence has started and before it either completes or is stopped.
		/// </summary>
		public bool IsAlive { get { return IsStarted && !IsComplete && !IsStopped; } }

		// Instance of the Master which is starting the coroutines
		public MonoBehaviour Master {get; protected set;}

		// Store the coroutine that is hold the sequence
		public Coroutine TheCoroutine {get; private set;}
		
		// Indicates whether this sequence is single (other sequences are stopped)
		public bool IsSingle {get; protected set;}

		// Add a step to the sequence
		public void AddStep(IEnumerator enumerator)
		{
			tweenSteps.Add(new RetroTweenSequenceStep(enumerator));
		}

		// Add an action to the sequence
		public void AddStep(RetroTweenSequenceAction action)
		{
			tweenSteps.Add(new RetroTweenSequenceStep(action));
		}

		// Start running the sequence
		public RetroTweenSequence Execute()
		{
            // StopAll runs before Add registers this sequence.
            if (IsSingle)
                RetroTween.Instance.StopAll(SequenceObject, Identifier);

			// Run
			TheCoroutine = StartCoroutine(TweenSequence());

			// Add to the list of sequences
			RetroTween.Instance.Add(this);

			return this;
		}

		public Coroutine StartCoroutine(IEnumerator enumerator)
		{
			_enumerators.Add(enumerator);
			return Master.StartCoroutine(enumerator);
		}

		void StopCoroutine(IEnumerator enumerator)
		{
			Master.StopCoroutine(enumerator);
		}

		IEnumerator TweenSequence()
		{
			IsComplete = false;
			IsStarted = true;

			for (int i = 0; i < tweenSteps.Count; i++)
			{
				if (tweenSteps[i].enumerator != null)
				{
					// Yielding the nested coroutine holds the loop until that step's enumerator
					// has finished.
					yield return StartCoroutine(tweenSteps[i].enumerator);
				}

				// Invoke the action
				if (tweenSteps[i].action != null)
				{ 
					// The action runs after any enumerator in the same step and receives this
					// sequence.
					tweenSteps[i].action(this);
				}
			}

			// Completed
			IsComplete = true;

			// Remove from list
			RetroTween.Instance.Remove(this);
		}

		/// <summary>
		/// A value of zero or below adds no step at all.
		/// </summary>
		public RetroTweenSequence Wait(float seconds)
		{
			if (seconds > 0)
			{
				tweenSteps.Add(new RetroTweenSequenceStep(DoWait(seconds)));
			}

			return this;
		}

		IEnumerator DoWait(float seconds)
		{
			// Wait
			while(seconds > 0)
			{
				// Subtracts before yielding, so the starting frame counts: with 0.05 seconds and
				// 0.02 per frame it goes 0.03, 0.01, -0.01 and yields three times.
				seconds -= Time.deltaTime;
				yield return null;
			}
		}

		public RetroTweenSequence WaitUnscaled(float seconds)
		{
			if (seconds > 0)
			{
				tweenSteps.Add(new RetroTweenSequenceStep(DoWaitUnscaled(seconds)));
			}

			return this;
		}

		IEnumerator DoWaitUnscaled(float seconds)
		{
			// Wait
			while (seconds > 0)
			{
				// Yields before subtracting, so the frame on which the step starts is not counted
				// against the time.
				yield return null;
				seconds -= Time.unscaledDeltaTime;
			}
		}

		public RetroTweenSequence WaitForEndOfFrame()
		{
			tweenSteps.Add(new RetroTweenSequenceStep(DoWaitForEndOfFrame()));

			return this;
		}

		IEnumerator DoWaitForEndOfFrame()
		{
			yield return new WaitForEndOfFrame();
		}

		/// <summary>
		/// The argument type selects the overload: Wait(2) waits frames, while Wait(2f) waits
		/// seconds.
		/// </summary>
		public RetroTweenSequence Wait(int frames)
		{
			tweenSteps.Add(new RetroTweenSequenceStep(DoWait(frames)));
			return this;
		}

		IEnumerator DoWait(int frames)
		{
			// Wait
			while (frames > 0)
			{
				// With frames = 2 this yields twice, once per frame, and then ends.
				yield return null;
				frames--;
			}
		}

		public RetroTweenSequence WaitFixed(int frames)
		{
			tweenSteps.Add(new RetroTweenSequenceStep(DoWaitFixed(frames)));

			return this;
		}

		IEnumerator DoWaitFixed(int frames)
		{
			while (frames > 0)
			{
				// Counts physics steps rather than rendered frames.
				yield return new WaitForFixedUpdate();
				frames--;
			}
		}

		public RetroTweenSequence Action(RetroTweenSequenceAction action)
		{
			AddStep(action);
			return this;
		}

		/// <summary>
		/// The sampler is returned so its settings can still be changed before its routine is
		/// reached.
		/// </summary>
		public RetroTweenSampler Tween(RetroTweenProcess process, float time)
		{
			RetroTweenSampler sampler = new RetroTweenSampler(this, process, time);
			AddStep(sampler.TweenRoutine());
			return sampler;
		}

		public void Stop()
		{
			// Say goodbye
			Master.StopCoroutine(TheCoroutine);

			for(int i = 0; i < _enumerators.Count; i++)
			{
                StopCoroutine(_enumerators[i]);
			}

			IsStopped = true;
		}
	}
}
