/*
 * Builds one editor row for a single reflected field of a settings object. Setup looks at the
 * field's type and its Range, Clamp, AudioChannel and AutoSetting attributes, then shows at most
 * one of the prepared widgets: a dropdown, a slider, a volume slider, a toggle or an input field.
 * SetValue copies the field's current value from an object into that widget, and ApplyValue or
 * AutoApplyValue writes the widget back into an object. Each of these methods repeats the same
 * type and attribute tests, so their branches must stay in step with Setup's. Setup must run
 * before any of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Reflection;

public class SettingsControl : MonoBehaviour
{
    [SerializeField]
    private Text _label;

    [SerializeField]
    private FieldInfo _field;

    [SerializeField]
    private Slider _slider;

    [SerializeField]
    private AudioMixerVolumeSlider _volumeSlider;

    [SerializeField]
    private Toggle _toggle;

    [SerializeField]
    private InputField _inputField;

    [SerializeField]
    private Dropdown _dropdown;

    /// <summary>
    /// Setup sets this when the field carries an AutoSettingAttribute. AutoApplyValue only writes
    /// when it is true.
    /// </summary>
    private bool _autoApplySetting;

	//=====================================================================================
    void Awake()
    {
        // Every widget starts hidden so that Setup can switch on only the one that fits the field;
        // the label stays visible.
        _slider.gameObject.SetActive(false);
        _volumeSlider.gameObject.SetActive(false);
        _toggle.gameObject.SetActive(false);
        _inputField.gameObject.SetActive(false);
        _dropdown.gameObject.SetActive(false);
    }

	//=====================================================================================
	public void Setup(FieldInfo field)
	{
		_field = field;

		_label.text = _field.Name.Titelize();

        _autoApplySetting = GetAutoApply(field);

        // One entry per Screen.resolutions element, in the same order. The dropdown index doubles
        // as an index into Screen.resolutions, which SetValue and ApplyValue rely on.
        if (_field.FieldType == typeof(ResolutionOption))
        {
            List<string> options = new List<string>();

            for(int i =0; i < Screen.resolutions.Length; i++)
            {
                options.Add(new ResolutionOption(Screen.resolutions[i]).ToString());
            }

            _dropdown.ClearOptions();
            _dropdown.AddOptions(options);
            _dropdown.gameObject.SetActive(true);
        }
        else if (_field.FieldType == typeof(int))
        {
            float min;
            float max;

            // A Range or Clamp attribute turns an int into a whole-number slider. For example,
            // [Range(0, 10)] gives a slider from 0 to 10 in steps of 1. Without one, the user
            // types the number.
            if (GetRange(field, out min, out max))
            {
                _slider.minValue = min;
                _slider.maxValue = max;
                _slider.wholeNumbers = true;
                _slider.gameObject.SetActive(true);
            }
            else
            {
                _inputField.gameObject.SetActive(true);
                _inputField.contentType = InputField.ContentType.IntegerNumber;
            }
        }
        else if (_field.FieldType == typeof(float))
        {
            float min;
            float max;
            string channelName;

            // The range test comes first, so a float with both a range and an audio channel gets
            // the plain slider.
            if (GetRange(field, out min, out max))
            {
                _slider.minValue = min;
                _slider.maxValue = max;
                _slider.wholeNumbers = false;
                _slider.gameObject.SetActive(true);
            }
            else if (GetAudioChannel(field, out channelName))
            {
                _volumeSlider.SetChannel(channelName, -1);
                _volumeSlider.gameObject.SetActive(true);
            }
            else
            {
                _inputField.gameObject.SetActive(true);
                _inputField.contentType = InputField.ContentType.DecimalNumber;
            }
        }
        else if (_field.FieldType == typeof(bool))
        {
            _toggle.gameObject.SetActive(true);
        }
        else if(_field.FieldType.IsEnum)
        {
            // The options follow Enum.GetNames order. SetValue and ApplyValue treat the dropdown
            // index as the enum's numeric value, so the mapping holds for enums numbered 0, 1, 2
            // and so on.
            string[] names = Enum.GetNames(_field.FieldType);

            List<string> options = new List<string>();

            for (int i = 0; i < names.Length; i++)
            {
                options.Add(names[i].Titelize());
            }

            _dropdown.ClearOptions();
            _dropdown.AddOptions(options);
            _dropdown.gameObject.SetActive(true);
        }
	}

    //=====================================================================================
    public void SetValue(object referenceObject)
    {
        // The boxed value is unboxed below with casts that must match the field's exact type.
        object value = _field.GetValue(referenceObject);

        if (_field.FieldType == typeof(ResolutionOption))
        {
            // The loop does not break, so the last matching resolution wins. If nothing matches,
            // the dropdown keeps its previous selection.
            for (int i = 0; i < Screen.resolutions.Length; i++)
            {
                if (((ResolutionOption) value).Equals(Screen.resolutions[i]))
                {
                    _dropdown.value = i;
                }
            }
        }
        else if (_field.FieldType == typeof(int))
        {
            float min;
            float max;

            // The Setup test is repeated here to learn which widget was shown.
            if (GetRange(_field, out min, out max))
            {
                _slider.value = (int) value;
            }
            else
            {
                _inputField.text = value.ToString();
            }
        }
        else if (_field.FieldType == typeof(float))
        {
            float min;
            float max;
            string channelName;

            if (GetRange(_field, out min, out max))
            {
                _slider.value = (float) value;
            }
            else if (GetAudioChannel(_field, out channelName))
            {
                _volumeSlider.value = (float) value;
            }
            else
            {
                _inputField.text = value.ToString();
            }
        }
        else if (_field.FieldType == typeof(bool))
        {
            _toggle.isOn = (bool) value;
        }
        else if (_field.FieldType.IsEnum)
        {
            // A boxed enum unboxes to int only when its underlying type is int.
            _dropdown.value = (int) value;
        }
    }

    //=====================================================================================
    /// <summary>
    /// If the control has the AutoApply attribute, then it will automatically apply its setting 
    /// to the reference object without the settings menu having to call ApplyValue on each individual control.
    /// Does nothing to controls that do not have the automatic auto apply attribute.
    /// </summary>
    public bool AutoApplyValue(object reference)
    {
        // The return value tells the caller whether a write took place.
        if (_autoApplySetting)
        {
            ApplyValue(reference);
            return true;
        }

        return false;
    }

    //=====================================================================================
    public void ApplyValue(object referenceObject)
    {
        if (_field.FieldType == typeof(ResolutionOption))
        {
            // The dropdown index is read back as a Screen.resolutions index, so the list must not
            // change between Setup and this call.
            _field.SetValue(referenceObject, new ResolutionOption(Screen.resolutions[_dropdown.value]));
        }
        else if (_field.FieldType == typeof(int))
        {
            float min;
            float max;
            if (GetRange(_field, out min, out max))
            {
                // The slider stores a float even with wholeNumbers set, so it is rounded; for
                // example, 3.0 becomes 3.
                _field.SetValue(referenceObject, Mathf.RoundToInt(_slider.value));
            }
            else
            {
                int parsedInt;
                // Text that fails to parse leaves the field unchanged. For example, "12a" or an
                // empty box keeps the old value.
                if (int.TryParse(_inputField.text, out parsedInt))
                    _field.SetValue(referenceObject, parsedInt);
            }
        }
        else if (_field.FieldType == typeof(float))
        {
            float min;
            float max;
            if (GetRange(_field, out min, out max))
            {
                _field.SetValue(referenceObject, _slider.value);
            }
            else
            {
                string channelName;
                if (GetAudioChannel(_field, out channelName))
                {
                    _field.SetValue(referenceObject, _volumeSlider.value);
                }
                else
                {
                    float parsedFloat;
                    if (float.TryParse(_inputField.text, out parsedFloat))
                        _field.SetValue(referenceObject, parsedFloat);
                }
            }
        }
        else if (_field.FieldType == typeof(bool))
        {
            _field.SetValue(referenceObject, _toggle.isOn);
        }
        else if (_field.FieldType.IsEnum)
        {
            // The dropdown index is written back as the enum value.
            _field.SetValue(referenceObject, _dropdown.value);
        }
    }

    //=====================================================================================
    private bool GetRange(FieldInfo field, out float min, out float max)
    {
        // Range is checked before Clamp, only the first attribute found counts, and inherited
        // attributes are included. When neither attribute is found, min and max are set to
        // infinities, but callers use them only when the method returns true.
        RangeAttribute[] rangeAttributes = (RangeAttribute[])field.GetCustomAttributes(typeof(RangeAttribute), true);
        if (rangeAttributes.Length > 0)
        {
            min = rangeAttributes[0].min;
            max = rangeAttributes[0].max;
            return true;
        }
        
        ClampAttribute[] clampAttributes = (ClampAttribute[])field.GetCustomAttributes(typeof(ClampAttribute), true);
        if (clampAttributes.Length > 0)
        {
            min = clampAttributes[0].min;
            max = clampAttributes[0].max;
            return true;
        }

        min = float.NegativeInfinity;
        max = float.PositiveInfinity;
        return false;
    }

    //=====================================================================================
    private static bool GetAudioChannel(FieldInfo field, out string channelName)
    {
        // Only the first AudioChannelAttribute's name is used. On false, the out value is an empty
        // string.
        AudioChannelAttribute[] channelAttributes = (AudioChannelAttribute[])field.GetCustomAttributes(typeof(AudioChannelAttribute), true);

        if (channelAttributes.Length > 0)
        {
            channelName = channelAttributes[0].ChannelName;
            return true;
        }

        channelName = string.Empty;
        return false;
    }

    //=====================================================================================
    private static bool GetAutoApply(FieldInfo field)
    {
        // Only the presence of the attribute matters; its contents are not read.
        AutoSettingAttribute[] autoAtttributes = (AutoSettingAttribute[])field.GetCustomAttributes(typeof(AutoSettingAttribute), true);

        return (autoAtttributes.Length > 0);
    }
}
