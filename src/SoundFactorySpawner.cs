using UnityEngine;

/// <summary>
/// Plays a Sound Factory sound attached to this object once activated (see EnableSoundSpawners).
/// </summary>
public class SoundFactorySpawner : MonoBehaviour
{
    [SoundPrototype]
    [SerializeField]
    private string _soundPrototype;

    [SerializeField]
    private bool _loop = true;

    private SoundFactoryHandle _handle;

    public void Activate()
    {
        if (_handle != null && _handle.IsValid())
        {
            return;
        }

        _handle = SoundFactory.Prefetch(_soundPrototype).SetTransform(transform);
        if (_loop)
        {
            _handle.PlayLoop();
        }
        else
        {
            _handle.Play();
        }
    }

    private void OnDestroy()
    {
        if (_handle != null)
        {
            _handle.Remove();
        }
    }
}
