/*
 * Restores default settings from a dialog button. The click listener is attached while the
 * component is enabled and detached when it is disabled. On click, the volume sliders and setting
 * toggles below this object are switched off, audio volumes and game settings are reset, and the
 * same components are switched back on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsMenu : Dialog
{
    [SerializeField]
    private GameObject _settingControlPrefab;

    [SerializeField]
    private Transform _controlsParent;

    [SerializeField]
    private Button _defaultSettings;

    private ChildPool<SettingsControl> _controls;
    private System.Reflection.FieldInfo[] _settingsFields;

	//=====================================================================================
    private void OnEnable()
    {
        _defaultSettings.onClick.AddListener(HandleDefaultSettingsClicked);
    }

	//=====================================================================================
    private void OnDisable()
    {
        // Pairs with the AddListener in OnEnable, so each enable cycle leaves exactly one listener
        // registered.
        _defaultSettings.onClick.RemoveListener(HandleDefaultSettingsClicked);

    }

	//=====================================================================================
    private void HandleDefaultSettingsClicked()
    {
        var audioSettings = new List<AudioMixerVolumeSlider>();
        GetComponentsInChildren<AudioMixerVolumeSlider>(audioSettings);

        var uiToggles = new List<SettingToggle>();
        GetComponentsInChildren<SettingToggle>(uiToggles);

        // Both lists come from GetComponentsInChildren without inactive objects, so components on
        // inactive children are not switched off or on here.
        audioSettings.ForEach(v => v.enabled = false);
        uiToggles.ForEach(t => t.enabled = false);

        AudioInitializer.Instance.ResetVolumes();

        GameSettings.ResetToDefault();
        
        audioSettings.ForEach(v => v.enabled = true);
        uiToggles.ForEach(t => t.enabled = true);
    }

	//=====================================================================================
    public void ApplyDefaultSettings()
    {
    }
}
