using UnityEngine;

public class MineSoundBoard : SoundBoard, IMineListener
{
    [SerializeField]
    [SoundPrototype]
    private string _voDefuse;

    public void OnDefuse()
    {
        VoiceOverManager.PushVO(_voDefuse);
    }

    public void OnExplode()
    {
    }
}
