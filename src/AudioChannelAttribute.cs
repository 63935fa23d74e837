using System;

/// <summary>Marks a float setting as the volume of a mixer channel; SettingsControl shows it with an AudioMixerVolumeSlider.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class AudioChannelAttribute : Attribute
{
    public readonly string ChannelName;

    public AudioChannelAttribute(string channelName)
    {
        ChannelName = channelName;
    }
}
