/*
 * Plays a sound spread along a line segment between two world points. Setting SoundPrototype swaps
 * in a new handle bound to this transform and plays it once or looped, depending on loop. Each
 * frame, Update moves the sound instance to the point RetroMath computes from the segment and the
 * listener's position.
 */
using UnityEngine;

public class SoundFactoryAudioLine : MonoBehaviour {
	public Vector3 worldPoint1;
	public Vector3 worldPoint2;
	
	[SoundPrototype]
	[SerializeField]
	private string _soundPrototype;
	
	public bool loop;
	public bool playOnStart;
	
	private SoundFactoryHandle _handle;
	
	public string SoundPrototype {
		get {
			return _soundPrototype;
		}
		set {
			// Any earlier handle is removed first, so reassigning the prototype replaces the sound
			// instead of stacking a second one.
			if (_handle != null) {
				_handle.Remove();
				_handle = null;
			}
			_soundPrototype = value;
			_handle = SoundFactory.Prefetch(SoundPrototype).SetTransform(transform);
			if (loop) {
				_handle.PlayLoop();
			} else {
				_handle.Play();
			}
		}
	}
	
	public float Volume {
		get { return (_handle != null && _handle.IsValid())? _handle.instance.Volume : 0.0f; }
		set { if (_handle != null) {
				_handle.SetVolume(value);
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		if (playOnStart) {
			// Passing the serialized value back through the setter is what creates and starts the
			// handle; without playOnStart nothing plays until the property is set.
			SoundPrototype = _soundPrototype;
		}
	}

	void Update () {
		if (SoundFactory.Listener != null && _handle != null && _handle.IsValid()) {
			_handle.instance.transform.position = 
				RetroMath.LinePointIntersectionClamped(worldPoint1,worldPoint2, SoundFactory.Listener.transform.position);
		}
	}
}
