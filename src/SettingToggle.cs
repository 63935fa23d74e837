using UnityEngine;
using UnityEngine.UI;

/// <summary>A Toggle bound to a boolean setting kept in PlayerPrefs (a GameSettings key); re-reads it when enabled.</summary>
[RequireComponent(typeof(Toggle))]
public class SettingToggle : MonoBehaviour
{
    [SerializeField]
    private string _settingKey = GameSettings.TURNINTELMAP;
    [SerializeField]
    private bool _defaultValue = true;

    private Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
    }

    private void OnEnable()
    {
        _toggle.isOn = PlayerPrefs.GetInt(_settingKey, _defaultValue ? 1 : 0) != 0;
        _toggle.onValueChanged.AddListener(HandleValueChanged);
    }

    private void OnDisable()
    {
        _toggle.onValueChanged.RemoveListener(HandleValueChanged);
    }

    private void HandleValueChanged(bool value)
    {
        PlayerPrefs.SetInt(_settingKey, value ? 1 : 0);
    }
}
