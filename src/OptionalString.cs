/*
 * Holds a Unity-serialized string with a flag saying whether to use it; the constructor leaves the
 * flag false.
 */
using System;
using UnityEngine;

[Serializable]
public class OptionalString {
	[SerializeField]
	private bool _useValue;
	[SerializeField]
	private string _value;

	public OptionalString(string value) {
		_value=value;
	}

	public bool UseValue {
		get {
			return _useValue;
		}
	}

	public bool IsValid {
		get {
			// A set flag with a null or empty string still counts as invalid.
			return _useValue&&!string.IsNullOrEmpty(_value);
		}
	}

	public string Value {
		get {
			return _value;
		}
	}
}
