/*
 * A skirmish setup dialog that turns each SkirmishData option enum into a row of mutually
 * exclusive toggle buttons. It keeps three views of one configuration in step: the toggles with
 * the map-seed field, the held SkirmishData, and an uppercase key code in the map-code field.
 * Changing any toggle reads every widget into the data and rewrites the code. Ending an edit,
 * pasting or copying a code parses it into a new SkirmishData and pushes it into the widgets.
 * Awake builds the rows before OnEnable subscribes to them, and StartSkirmish reads the widgets
 * once more before handing the data to GameManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SkirmishMenu : Dialog
{
    [SerializeField]
    private RectTransform _terrainTypeContainer;

    [SerializeField]
    private InputField _mapSeed;

    [SerializeField]
    private RectTransform _victoryTypeContainer;
    
    [SerializeField]
    private RectTransform _turnCountContainer;

    [SerializeField]
    private RectTransform _weatherContainer;

    [SerializeField]
    private RectTransform _startingHeartsAndMindsContainer;

    [SerializeField]
    private RectTransform _startingPoliticalPointsContainer;

    [SerializeField]
    private RectTransform _politicalDefeatContainer;

    [SerializeField]
    private RectTransform _electionsContainer;

    [SerializeField]
    private RectTransform _newspaperContainer;

    [SerializeField]
    private SkirmishToggleButton _skirmishToggleButtonPrefab;

    [SerializeField]
    private InputField _mapCodeInput;

    [SerializeField]
    private Button _copyButton;

    [SerializeField]
    private Button _pasteButton;

    private SkirmishData _skirmishData;

    private Setting _terrainTypeSetting;
    private Setting _victoryTypeSetting;
    private Setting _turnCountSetting;
    private Setting _difficultySetting;
    private Setting _weatherSetting;
    private Setting _startingHeartsAndMindsSetting;
    private Setting _startingPoliticalPointsSetting;
    private Setting _politicalDefeatSetting;
    private Setting _electionsSetting;
    private Setting _newspaperSetting;
    /// <summary>
    /// These rows regenerate the key code when they change. The list is filled at the end of Awake
    /// and walked by OnEnable and OnDisable to subscribe and unsubscribe.
    /// </summary>
    private List<Setting> _settings = new List<Setting>();

	//=====================================================================================
    protected override void Awake()
    {
        base.Awake();

        // Each Setting creates one toggle per enum name under its container. The three ToggleType
        // rows share an enum but not their buttons.
        _terrainTypeSetting = new Setting(_terrainTypeContainer, typeof(SkirmishData.TerrainType), _skirmishToggleButtonPrefab);
        _victoryTypeSetting = new Setting(_victoryTypeContainer, typeof(SkirmishData.VictoryType), _skirmishToggleButtonPrefab);
        _turnCountSetting = new Setting(_turnCountContainer, typeof(SkirmishData.TurnCount), _skirmishToggleButtonPrefab);
        _weatherSetting = new Setting(_weatherContainer, typeof(SkirmishData.WeatherType), _skirmishToggleButtonPrefab);

        _startingHeartsAndMindsSetting = new Setting(_startingHeartsAndMindsContainer, typeof(SkirmishData.StartingHeartsAndMinds), _skirmishToggleButtonPrefab);
        _startingPoliticalPointsSetting = new Setting(_startingPoliticalPointsContainer, typeof(SkirmishData.StartingPoliticalPoints), _skirmishToggleButtonPrefab);
        _politicalDefeatSetting = new Setting(_politicalDefeatContainer, typeof(SkirmishData.ToggleType), _skirmishToggleButtonPrefab);
        _electionsSetting = new Setting(_electionsContainer, typeof(SkirmishData.ToggleType), _skirmishToggleButtonPrefab);
        _newspaperSetting = new Setting(_newspaperContainer, typeof(SkirmishData.ToggleType), _skirmishToggleButtonPrefab);
        // The turn-count row is interactable only while the victory row's Number_Of_Turns toggle
        // is on. It is bound before Populate so that the first population already updates it.
        _turnCountSetting.BindCanvasGroupInteractable(_victoryTypeSetting, (int) SkirmishData.VictoryType.Number_Of_Turns);

        // The data is populated before OnEnable has subscribed HandleSettingChanged, so these
        // initial toggles do not rewrite the code through that handler.
        _skirmishData = new SkirmishData();
        _skirmishData.ResetToClassic();
        Populate(_skirmishData);

        _settings.Add(_terrainTypeSetting);
        _settings.Add(_victoryTypeSetting);
        _settings.Add(_turnCountSetting);
        _settings.Add(_weatherSetting);
        _settings.Add(_startingHeartsAndMindsSetting);
        _settings.Add(_startingPoliticalPointsSetting);
        _settings.Add(_politicalDefeatSetting);
        _settings.Add(_electionsSetting);
        _settings.Add(_newspaperSetting);
    }

	//=====================================================================================
    private void OnEnable()
    {
        _settings.ForEach(s => s.onValueChanged.AddListener(HandleSettingChanged));
        _mapCodeInput.onValidateInput += HandleValidateInput;
        _mapCodeInput.onValueChanged.RemoveListener(HandleMapCodeChange);
        // The code is parsed only when editing ends, not on every keystroke.
        _mapCodeInput.onEndEdit.AddListener(HandleMapCodeChange);
        _copyButton.onClick.AddListener(HandleCopyCode);
        _pasteButton.onClick.AddListener(HandlePasteCode);
    }

	//=====================================================================================
    private void OnDisable()
    {
        _settings.ForEach(s => s.onValueChanged.RemoveListener(HandleSettingChanged));
        _mapCodeInput.onValidateInput -= HandleValidateInput;
        _mapCodeInput.onValueChanged.RemoveListener(HandleMapCodeChange);
        _mapCodeInput.onEndEdit.RemoveListener(HandleMapCodeChange);
        _copyButton.onClick.RemoveListener(HandleCopyCode);
        _pasteButton.onClick.RemoveListener(HandlePasteCode);
    }

	//=====================================================================================
    private void HandlePasteCode()
    {
        // Assigning text does not raise onEndEdit, so the parse is triggered by hand.
        _mapCodeInput.text = GUIUtility.systemCopyBuffer;
        HandleMapCodeChange(GUIUtility.systemCopyBuffer);
    }

	//=====================================================================================
    private void HandleCopyCode()
    {
        GUIUtility.systemCopyBuffer = _mapCodeInput.text;
        // Reparsing replaces the field with the key code of the data that was actually parsed.
        HandleMapCodeChange(_mapCodeInput.text);
    }

	//=====================================================================================
    private void HandleMapCodeChange(string value)
    {
        SkirmishData newSkirmishData = new SkirmishData(value);
        Populate(newSkirmishData);
    }

	//=====================================================================================
    private char HandleValidateInput(string text, int charIndex, char addedChar)
    {
        // The character is lowercased, checked against SkirmishData.alphaNumericChars, then
        // uppercased. Returning '\0' makes the InputField drop it. For example, 'a' becomes 'A' if
        // the set contains 'a'.
        addedChar = char.ToLower(addedChar);

        if (SkirmishData.alphaNumericChars.IndexOf(addedChar) < 0)
        {
            return '\0';
        }

        return char.ToUpper(addedChar);
    }

	//=====================================================================================
    private void HandleSettingChanged(int arg0)
    {
        // This runs on every toggle change in any row, including a toggle switching off. Each
        // time, the data and code are rebuilt from all widgets; the index argument is ignored.
        // Setting the text does not raise onEndEdit, so no reparse follows.
        GetSkirmishData();
        _mapCodeInput.text = _skirmishData.ToKeyCode().ToUpper();
    }

    //=====================================================================================
    public void ResetToClassic()
    {
       // The reset data is round-tripped through its key code, so Populate stores a fresh
       // SkirmishData rather than the current instance.
       _skirmishData.ResetToClassic();
       Populate(new SkirmishData(_skirmishData.ToKeyCode()));
    }

	//=====================================================================================
    public void StartSkirmish()
    {
        // The widgets are read first so that a seed typed but not yet otherwise read is included.
        GetSkirmishData();
       GameManager.Instance.StartSkirmish(_skirmishData);
    }

	//=====================================================================================
    public void Populate(SkirmishData skirmishData)
    {
        // The seed is written first. Each SetValue below can fire HandleSettingChanged, which
        // reads the widgets into the previously held data before the last line swaps in
        // skirmishData.
        _mapSeed.text = skirmishData.mapSeed.ToString();

        _terrainTypeSetting.SetValue((int) skirmishData.terrainType);
        _victoryTypeSetting.SetValue((int) skirmishData.victoryType);
        _turnCountSetting.SetValue((int) skirmishData.turnCount);
        _weatherSetting.SetValue((int) skirmishData.weather);
        _startingHeartsAndMindsSetting.SetValue((int) skirmishData.startingHeartsAndMinds);
        _startingPoliticalPointsSetting.SetValue((int) skirmishData.startingPoliticalPoints);
        _politicalDefeatSetting.SetValue((int) skirmishData.politicalDefeat);
        _electionsSetting.SetValue((int) skirmishData.elections);
        _newspaperSetting.SetValue((int) skirmishData.newspaper);

        // This is written after all toggles so that it overrides any code text rewritten by their
        // change events.
        _mapCodeInput.text = skirmishData.ToKeyCode().ToUpper();
        _skirmishData = skirmishData;
    }

	//=====================================================================================
    public SkirmishData GetSkirmishData()
    {
        // This guards calls made before Awake has created the data.
        if (_skirmishData == null)
        {
            _skirmishData = new SkirmishData();
        }

        // The seed is parsed straight into the data. Empty or non-numeric text, such as "abc",
        // gives a random seed, which is not written back to the seed field here. "42" gives 42.
        if (!int.TryParse(_mapSeed.text, out _skirmishData.mapSeed))
        {
            _skirmishData.RandomizeMapSeed();
        }

        // Each row's toggle index is cast to its enum, which assumes the enum values match their
        // declaration positions.
        _skirmishData.terrainType = (SkirmishData.TerrainType) _terrainTypeSetting.GetValue();
        _skirmishData.victoryType = (SkirmishData.VictoryType) _victoryTypeSetting.GetValue();
        _skirmishData.turnCount = (SkirmishData.TurnCount) _turnCountSetting.GetValue();
        _skirmishData.weather = (SkirmishData.WeatherType) _weatherSetting.GetValue();
        _skirmishData.startingHeartsAndMinds = (SkirmishData.StartingHeartsAndMinds) _startingHeartsAndMindsSetting.GetValue();
        _skirmishData.startingPoliticalPoints = (SkirmishData.StartingPoliticalPoints) _startingPoliticalPointsSetting.GetValue();
        _skirmishData.politicalDefeat = (SkirmishData.ToggleType) _politicalDefeatSetting.GetValue();
        _skirmishData.elections = (SkirmishData.ToggleType) _electionsSetting.GetValue();
        _skirmishData.newspaper = (SkirmishData.ToggleType) _newspaperSetting.GetValue();

        return _skirmishData;
    }

    //=====================================================================================
    public class Setting
    {
        /// <summary>
        /// Raised with the row's current index whenever any of its toggles changes.
        /// </summary>
        public SettingEvent onValueChanged = new SettingEvent();

        private RectTransform _container;
        private SkirmishToggleButton[] _toggleButtons;
        private ToggleGroup _toggleGroup;

        //=====================================================================================
        public Setting(RectTransform container, Type enumType, SkirmishToggleButton togglePrefab)
        {
            _container = container;
            // The toggle group is searched on the container and its ancestors. Joining it lets
            // turning one toggle on switch the others off.
            _toggleGroup = container.GetComponentInParent<ToggleGroup>();
            string[] names = Enum.GetNames(enumType);

            _toggleButtons = new SkirmishToggleButton[names.Length];

            for (int i = 0; i < _toggleButtons.Length; i++)
            {
                SkirmishToggleButton newToggle = GameObject.Instantiate(togglePrefab);
                _toggleButtons[i] = newToggle;

                // SetParent keeps the world transform by default, so the local position, rotation
                // and scale are reset after it.
                newToggle.transform.SetParent(container);
                newToggle.transform.SetSiblingIndex(i);
                newToggle.transform.localPosition = Vector3.zero;
                newToggle.transform.localRotation = Quaternion.identity;
                newToggle.transform.localScale = Vector3.one;

                newToggle.Toggle.group = _toggleGroup;
                // All toggles start off; none is on until SetValue is called.
                newToggle.Toggle.isOn = false;
                newToggle.Toggle.onValueChanged.AddListener(HandleValueChanged);

                // For example, "Number_Of_Turns" names the object "Number Of Turns" and labels it
                // "NUMBER OF TURNS".
                string toggleName = names[i].Replace("_", " ").Trim();

                newToggle.name = toggleName;
                newToggle.Text.text = toggleName.ToUpper();
            }
        }

        //=====================================================================================
        private void HandleValueChanged(bool value)
        {
            // This fires for both on and off changes and reports the whole row's value, not the
            // bool that changed.
            if (onValueChanged != null)
            {
                onValueChanged.Invoke(GetValue());
            }
        }

        //=====================================================================================
        public void SetValue(int value)
        {
            // Out-of-range values are ignored and leave the current selection. Only the chosen
            // toggle is turned on, and the toggle group turns the others off.
            if (value >= 0 && value < _toggleButtons.Length)
            {
                _toggleButtons[value].Toggle.isOn = true;
            }
        }

        //=====================================================================================
        public Toggle GetToggle(int value)
        {
            // Returns null when out of range, and BindCanvasGroupInteractable uses the result
            // without a check.
            if (value >= 0 && value < _toggleButtons.Length)
            {
                return _toggleButtons[value].Toggle;
            }

            return null;
        }

        //=====================================================================================
        public int GetValue()
        {
            // Returns the first toggle that is on. With none on, it returns 0, the same as the
            // first option.
            for (int i = 0; i < _toggleButtons.Length; i++)
            {
                if (_toggleButtons[i].Toggle.isOn)
                {
                    return i;
                }
            }

            return 0;
        }

        //=====================================================================================
        public void BindCanvasGroupInteractable(Setting setting, int value)
        {
            // The listener sits on the other row's toggle but switches this row's CanvasGroup. For
            // example, the victory row's Number_Of_Turns toggle controls the turn-count row.
            Toggle toggle = setting.GetToggle(value);
            toggle.onValueChanged.AddListener(UpdateInteractible);
        }

        //=====================================================================================
        private void UpdateInteractible(bool value)
        {
            // The nearest CanvasGroup at or above this row's container is looked up again on each
            // change.
            CanvasGroup canvasGroup = _container.GetComponentInParent<CanvasGroup>();
            canvasGroup.interactable = value;
        }

        //=====================================================================================
        public class SettingEvent : UnityEvent<int> { }
    }
}
