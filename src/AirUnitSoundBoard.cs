using UnityEngine;
using UnityEngine.Serialization;

public class AirUnitSoundBoard : UnitSoundBoard
{
    [Header("Movement")]
    [SerializeField]
    [SoundPrototype]
    [Tooltip("Starts playing when the aircraft starts moving.")]
    private string _flySound;

    [SerializeField]
    [SoundPrototype]
    private string _takeOffSound;

    [SerializeField]
    [SoundPrototype]
    private string _landSound;

    [FormerlySerializedAs("_rapelSound")]
    [SerializeField]
    [SoundPrototype]
    [Tooltip("Plays when troops rapel from the craft")]
    private string _rappelSound;

    [SerializeField][Range(0f, 1f)] private float _idleVolume = 0.5f;
    [SerializeField][Range(0f, 1f)] private float _movementVolume = 1f;
    [SerializeField][Range(0.1f, 2f)] private float _idlePitch = 0.9f;
    [SerializeField][Range(0.1f, 2f)] private float _movementPitch = 1.2f;

    private SoundFactoryHandle _handle;

    public void OnStartMovement()
    {
        if ((_handle == null) || !_handle.IsValid())
        {
            if (SafePlay(_flySound, true, out _handle))
            {
                _handle
                    .SetVolume(0f)
                    .SetTransform(_audioSocket.GetTransform(transform))
                    .PlayLoop();
            }
        }
        if (_handle != null)
        {
            _handle.Fade(_movementVolume, 0.2f, SoundFactorySilenceBehaviour.Pause);
            _handle.SetPitch(_movementPitch);
        }
    }
    public void OnEndMovement()
    {
        if (_handle != null)
        {
            _handle.Fade(_idleVolume, 0.2f, SoundFactorySilenceBehaviour.Pause);
            _handle.SetPitch(_idlePitch);
        }
    }

    public void OnTakeOff()
    {
        SoundFactoryHandle handle = null;

        if (SafePlay(_takeOffSound, true, out handle))
        {
            handle
                .SetVolume(0f)
                .SetTransform(_audioSocket.GetTransform(transform))
                .Play()
                .Fade(1f, 0.2f, SoundFactorySilenceBehaviour.Pause);
        }

        if ((_handle == null) || !_handle.IsValid())
        {
            if (SafePlay(_flySound, true, out _handle))
            {
                _handle
                    .SetVolume(0f)
                    .SetTransform(_audioSocket.GetTransform(transform))
                    .PlayLoop();
            }
        }
        if (_handle != null)
        {
            _handle.Fade(_idleVolume, 0.2f, SoundFactorySilenceBehaviour.Pause);
            _handle.SetPitch(_idlePitch);
        }
    }

    public void OnLand()
    {
        SoundFactoryHandle handle = null;

        if (SafePlay(_landSound, true, out handle))
        {
            handle
                .SetVolume(0f)
                .SetPosition(_audioSocket.GetTransform(transform).position, false)
                .Play()
                .Fade(1f, 0.2f, SoundFactorySilenceBehaviour.Pause);
        }

        if (_handle != null)
        {
            _handle.Fade(0f, 1f, SoundFactorySilenceBehaviour.Pause);
        }
    }


    // Rappel

    public void OnRappel() { }
}
