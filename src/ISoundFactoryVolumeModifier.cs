/// <summary>A component on a Sound Factory instance that scales its volume; call SoundFactoryInstance.MarkVolumeModifiersChanged when it changes.</summary>
public interface ISoundFactoryVolumeModifier
{
    float ModifyVolume(ref float volume);
}
