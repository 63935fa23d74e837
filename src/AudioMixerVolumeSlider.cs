using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>A Slider for the volume of one mixer channel, kept in PlayerPrefs under the channel's name as AudioInitializer does.</summary>
[RequireComponent(typeof(Slider))]
public class AudioMixerVolumeSlider : MonoBehaviour
{
    [SerializeField]
    private AudioMixer _audioMixer;
    [SerializeField]
    private string _channelName;
    [SerializeField, Range(0.0f, 1.0f)]
    private float _defaultValue = 1.0f;

    private Slider _slider;

    public float value
    {
        get { return Slider.value; }
        set { Slider.value = value; }
    }

    private Slider Slider
    {
        get
        {
            if (_slider == null)
            {
                _slider = GetComponent<Slider>();
            }
            return _slider;
        }
    }

    // A negative default keeps the one set in the inspector.
    public void SetChannel(string channelName, float defaultValue)
    {
        _channelName = channelName;
        if (defaultValue >= 0.0f)
        {
            _defaultValue = defaultValue;
        }
        ReadVolume();
    }

    private void OnEnable()
    {
        ReadVolume();
        Slider.onValueChanged.AddListener(WriteVolume);
    }

    private void OnDisable()
    {
        Slider.onValueChanged.RemoveListener(WriteVolume);
    }

    private void ReadVolume()
    {
        if (!string.IsNullOrEmpty(_channelName))
        {
            Slider.value = PlayerPrefs.GetFloat(_channelName, _defaultValue);
        }
    }

    private void WriteVolume(float volume)
    {
        if (string.IsNullOrEmpty(_channelName))
        {
            return;
        }

        PlayerPrefs.SetFloat(_channelName, volume);
        if (_audioMixer != null)
        {
            _audioMixer.SetFloat(_channelName, RetroMath.VolumeToDB(volume));
        }
    }
}
