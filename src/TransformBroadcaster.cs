using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Concrete subclass so Unity can serialize the generic event and show it in the inspector.
/// </summary>
[Serializable]
public class OnTransformEvent : UnityEvent<Transform> { }

[ExecuteInEditMode]
public class TransformBroadcaster : MonoBehaviour
{
	[SerializeField]
	private bool _toSelf = true;
	[SerializeField]
	private bool _toParent;
	[SerializeField]
	private bool _toChildren;
	[SerializeField]
	private bool _editorOnly;

	[SerializeField]
	private bool _useInEditor = true;
	[SerializeField]
	private bool _useWhilePlaying = true;

	[SerializeField]
	private OnTransformEvent _onTransform;

	/// <summary>
	/// Reused buffers that each GetComponents call clears and refills, so broadcasts don't allocate
	/// new lists.
	/// </summary>
	private List<IOnTransformed> _targets = new List<IOnTransformed> ();
	private List<IOnChildTransformed> _parentTargets = new List<IOnChildTransformed> ();
	private List<IOnParentTransformed> _childTargets = new List<IOnParentTransformed> ();

	private void Update()
	{
		// hasChanged is cleared only after a broadcast, so a change made while the mode checks
		// fail stays pending until they pass.
		if (transform.hasChanged)
		{
			if ((_useInEditor && !Application.isPlaying) || (_useWhilePlaying && Application.isPlaying)) {
				// With _editorOnly set, builds never broadcast.
				if (!_editorOnly || Application.isEditor) {
					Broadcast ();
					transform.hasChanged = false;
				}
			}
		}
	}

	/// <summary>
	/// Runs in a fixed order: own components, then children, then parents, then the inspector
	/// event.
	/// </summary>
	private void Broadcast()
	{
		if (_toSelf)
			BroadcastToSelf ();
		if (_toChildren)
			BroadcastToChildren ();
		if (_toParent)
			BroadcastToParent ();
		if (_onTransform != null)
			_onTransform.Invoke (transform);
	}

	private void BroadcastToParent()
	{
		// The search starts at this GameObject, so its own IOnChildTransformed components are
		// called too; inactive objects are skipped.
		GetComponentsInParent<IOnChildTransformed> (false, _parentTargets);
		for (int i = 0; i < _parentTargets.Count; i++) {
			_parentTargets [i].OnChildTransformed (transform);
		}
	}

	private void BroadcastToChildren ()
	{
		// Likewise includes this GameObject and skips inactive children.
		GetComponentsInChildren<IOnParentTransformed> (false, _childTargets);
		for (int i = 0; i < _childTargets.Count; i++) {
			_childTargets [i].OnParentTransformed (transform);		
		}
	}

	private void BroadcastToSelf()
	{
		GetComponents<IOnTransformed> (_targets);
		for (int i = 0; i < _targets.Count; i++) {
			_targets [i].OnTransformed (transform);
		}
	}
}
