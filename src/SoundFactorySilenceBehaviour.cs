/// <summary>What a sound does once it has faded out to silence.</summary>
public enum SoundFactorySilenceBehaviour
{
    Pause,
    Stop,
    Destroy
}
