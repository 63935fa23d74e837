using System.Collections.Generic;
using UnityEngine;

public class GroundUnitSoundBoard : UnitSoundBoard
{
    [Header("Movement")]
    [SoundPrototype(typeof(TerrainType))]
    [SerializeField]
    [Tooltip("Gets called when the unit starts moving, changes to match Terrain Types.")]
    private List<string> moveSurfaces;

    [SerializeField][Range(0f, 1f)] private float _idleVolume = 1f;
    [SerializeField][Range(0f, 1f)] private float _idleVolumeMoving = 0.5f;
    [SerializeField][Range(0f, 1f)] private float _crossFadeTime = 0.2f;

    private List<SoundFactoryHandle> _handles = new List<SoundFactoryHandle>();

    public void OnCellChanged(Cell newCell)
    {
        SetSurface(newCell.TerrainType);
    }

    public void OnStartMovement()
    {
        if (_handles.Count == 0)
        {
            SoundFactoryHandle handle;
            foreach (string name in moveSurfaces)
            {
                if (SafePlay(name, true, out handle))
                {
                    handle
                        .SetVolume(0f)
                        .SetTransform(_audioSocket.GetTransform(transform))
                        .PlayLoop();
                    handle.Stop();
                    _handles.Add(handle);
                }
            }
        }

        if (_idleHandle != null)
        {
            _idleHandle.Fade(_idleVolumeMoving, _crossFadeTime, SoundFactorySilenceBehaviour.Stop);
        }

        SetSurface(CellObject.Cell.TerrainType);
    }

    public void OnEndMovement()
    {
        foreach (var handle in _handles)
        {
            if (handle.instance.Volume != 0f)
            {
                handle.Fade(0f, _crossFadeTime, SoundFactorySilenceBehaviour.Pause);
            }
        }

        if (_idleHandle != null)
        {
            _idleHandle.Fade(_idleVolume, _crossFadeTime, SoundFactorySilenceBehaviour.Pause);
        }
    }

    private void SetSurface(TerrainType terrainType)
    {
        int index = (int)terrainType;

        for (int i = 0; i < _handles.Count; i++)
        {
            float volume = (i == index) ? 1f : 0f;
            if (_handles[i].instance.Volume != volume)
            {
                if (_handles[i].instance.Volume == 0f && volume != 0f)
                {
                    _handles[i].RandomTime();
                }

                _handles[i].Fade(((i == index) ? 1f : 0f), _crossFadeTime, SoundFactorySilenceBehaviour.Stop);
            }
        }
    }
}
