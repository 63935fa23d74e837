/*
 * Serializable reference to a transform, stored as a root transform plus a slash-separated path of
 * child names. SetSocket walks up the parents from the target to the root and records the names.
 * GetTransform resolves the path with Transform.Find and falls back to the given transform when
 * the root is missing or the path doesn't resolve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TransformSocket {
	[SerializeField]
	private Transform _root;
	[SerializeField]
	private string _path;

	public Transform GetTransform(Transform fallback = null) {
		if (_root == null) {
			// Warns only when a path was stored but its root is gone, which indicates a broken
			// socket rather than an unset one.
			if (fallback != null && !string.IsNullOrEmpty (_path)) {
				Debug.LogWarningFormat ("Missing socket: '{0} > {1}'", fallback.name, _path);
			}
			return fallback;
		}

		Transform t = _root.Find (_path);

		if (t == null)
			t = fallback;

		return t;
	}

	public bool HasSocket() {
		// Passing no fallback means the result is non-null only when root and path actually
		// resolve.
		return GetTransform (null) != null;
	}

	public bool SetSocket(Transform root, Transform target)
	{
		List<string> parts = new List<string> ();

		Transform current = target;
		while (current != null) {
			if (current == root) {
				parts.Reverse ();
				// With target "Hand" under "Arm" under root, parts is [Hand, Arm], which reversed
				// gives "Arm/Hand".
				_path = string.Join ("/", parts.ToArray ());
				_root = root;
				return true;
			}

			parts.Add (current.name);

			current = current.parent;
		}


		// Reached when walking up the parents never met root, so _root and _path keep their
		// previous values.
		Debug.LogErrorFormat ("{0} is not a child of {1}.", target, root);
		return false;
	}
}
