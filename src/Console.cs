/*
 * Collects Unity log messages into a bounded list and draws them as an on-screen IMGUI console.
 * OnEnable subscribes HandleLog to Application.logMessageReceived, but only while the component
 * stays enabled; with debugModeOnly set, that follows Debug.isDebugBuild. OnDisable unsubscribes
 * again. HandleLog appends each message and trims the oldest entries beyond maxLogs. Update
 * toggles showConsoleButton on a five-finger tap or the back-quote key, and OnGUI draws nothing
 * until that flag is set. Once it is, OnGUI shows a toolbar, and when showConsole is on and logs
 * exist, a filtered scrolling list with the newest entry first.
 */
using UnityEngine;
using System.Collections.Generic;

public class Console : MonoBehaviour
{


    //This class keeps information about our logs
    //We need The message, the stack trace and type of message(error, exception, warning, assert)
    public class Log
    {
        public string logString;
        public string stackTrace;
        public LogType type;

        public Log(string logString, string stackTrace, LogType type)
        {
            this.logString = logString;
            this.stackTrace = stackTrace;
            this.type = type;
        }
    }

    //This variable is to enable and disable Debug Ui & collecting logs when isDebugBuild is true
    public bool debugModeOnly = true;

    //This Variable keeps all the logs
    public List<Log> logs;

    //Visibility of the Ui
    public bool visible;

    //Show stack traces in the log window
    public bool verboseLogs = true;

    /// <summary>
    /// Master switch for OnGUI: while false nothing at all is drawn. Update flips it, and
    /// OpenConsole and CloseConsole set it directly.
    /// </summary>
    public bool showConsoleButton;

    //Visibility of the logs inside the Ui
    public bool showLogs = true;
    /// <summary>
    /// Covers both Warning and Assert entries, which OnGUI draws in yellow.
    /// </summary>
    public bool showWarnings = true;
    /// <summary>
    /// Covers both Error and Exception entries, which OnGUI draws in red.
    /// </summary>
    public bool showErrors = true;

    //Scrolling variable for log window.
    Vector2 scroll;

    /// <summary>
    /// HandleLog keeps at most this many entries and drops the oldest first; with 0, each entry is
    /// removed right after being added.
    /// </summary>
    public int maxLogs = 100;
    /// <summary>
    /// Flipped by the wide toolbar button; it decides whether the filter buttons and the log list
    /// appear.
    /// </summary>
    public bool showConsole;
    /// <summary>
    /// Opacity of the dark panel behind the log list, edited each frame by a slider limited to
    /// 0..1.
    /// </summary>
    public float alpha = 0.5f;
    /// <summary>
    /// Applied to labels and also sizes the toolbar buttons: fontSize + 20 gives 40x40 pixels at
    /// the default of 20.
    /// </summary>
    public int fontSize = 20;

    private static Texture2D _flatTexture;
    /// <summary>
    /// Lazily created 1x1 white texture, static and so shared by every console. Unity's null check
    /// also reports a destroyed texture, so a destroyed one is rebuilt on the next read.
    /// </summary>
    private static Texture2D flatTexture {
        get {
            if (_flatTexture == null) {
                _flatTexture = new Texture2D (1, 1);
                _flatTexture.SetPixel (0, 0, Color.white);
                _flatTexture.Apply ();
            }

            return _flatTexture;
        }
    }
    private static Texture2D _flatTextureNormal;
    /// <summary>
    /// Same lazy pattern as flatTexture, but light grey (0.9); used for the normal and focused
    /// button states and for every slider thumb state.
    /// </summary>
    private static Texture2D flatTextureNormal {
        get {
            if (_flatTextureNormal == null) {
                _flatTextureNormal = new Texture2D (1, 1);
                _flatTextureNormal.SetPixel (0, 0, new Color(0.9f, 0.9f, 0.9f, 1f));
                _flatTextureNormal.Apply ();
            }

            return _flatTextureNormal;
        }
    }

    private static GUISkin _skin;
    /// <summary>
    /// Built from a copy of the current GUI.skin via Instantiate, so these edits never change the
    /// skin being copied. Its first read happens inside OnGUI, where GUI.skin is available.
    /// </summary>
    private static GUISkin skin {
        get {
            if (_skin == null) {
                _skin = Instantiate (GUI.skin);

                _skin.button.active.background = flatTexture;
                _skin.button.active.textColor = Color.black;
                _skin.button.hover.background = flatTexture;
                _skin.button.hover.textColor = Color.black;
                _skin.button.focused.background = flatTextureNormal;
                _skin.button.focused.textColor = Color.black;
                _skin.button.normal.background = flatTextureNormal;
                _skin.button.normal.textColor = Color.black;

                // Fixed 40-pixel sizes make the alpha slider, its thumb and the scroll view's
                // vertical scrollbar and buttons larger than the copied skin's defaults.
                _skin.horizontalSlider.fixedHeight = 40;

                _skin.horizontalSliderThumb.fixedHeight = 40;
                _skin.horizontalSliderThumb.fixedWidth = 40;
                _skin.horizontalSliderThumb.active.background = flatTextureNormal;
                _skin.horizontalSliderThumb.active.textColor = Color.black;
                _skin.horizontalSliderThumb.hover.background = flatTextureNormal;
                _skin.horizontalSliderThumb.hover.textColor = Color.black;
                _skin.horizontalSliderThumb.focused.background = flatTextureNormal;
                _skin.horizontalSliderThumb.focused.textColor = Color.black;
                _skin.horizontalSliderThumb.normal.background = flatTextureNormal;

                _skin.verticalScrollbar.fixedWidth = 40;
                _skin.verticalScrollbarThumb.fixedWidth = 40;
                _skin.verticalScrollbarDownButton.fixedWidth = 40;
                _skin.verticalScrollbarUpButton.fixedWidth = 40;
            }

            return _skin;
        }
    }

    private float lastTime;

    void OnEnable()
    {
        // Setting enabled to false here, in a release build, is seen by the check below, so no
        // handler is subscribed in that case.
        if (debugModeOnly)
            this.enabled = Debug.isDebugBuild;

        if (enabled)
            Application.logMessageReceived += HandleLog;
    }
    void OnDisable()
    {
        // Removing a delegate that was never added to a C# event does nothing, so this is harmless
        // when OnEnable skipped subscribing.
        Application.logMessageReceived -= HandleLog;
    }

    /// <summary>
    /// Records a log from the log callback.
    /// </summary>
    /// <param name="logString">Message.</param>
    /// <param name="stackTrace">Trace of where the message came from.</param>
    /// <param name="type">Type of message (error, exception, warning, assert).</param>
    void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (!enabled)
            return;

        // Creates the list on the first message if the serialized field is still null.
        if (logs == null)
            logs = new List<Log>();

        // Messages containing this text, in any letter case, are dropped before they reach the
        // list.
        if (logString.ToLower().Contains ("skipping profile frame."))
            return;

        logs.Add(new Log(logString, stackTrace, type));

        // With maxLogs 100, the 101st entry makes Count 101, so RemoveRange(0, 1) drops the single
        // oldest entry.
        if (logs.Count > maxLogs)
            logs.RemoveRange(0, logs.Count - maxLogs);

    }

    void OnGUI()
    {
        if (!enabled)
            return;

        if (!showConsoleButton)
            return;

        // Reassigned on every OnGUI call, so a fontSize change in the inspector takes effect on
        // the next frame.
        skin.label.fontSize = fontSize;
        GUI.skin = skin;

        // Toolbar row as wide as the screen; every button until EndHorizontal is laid out in it.
        GUILayout.BeginHorizontal (string.Empty, GUILayout.Width (Screen.width));

        float buttonWidth = fontSize + 20;
        float buttonHeight = fontSize + 20;

        if (GUILayout.Button ("Show Console", GUILayout.ExpandWidth(true), GUILayout.Height(buttonHeight))) {
            showConsole = !showConsole;
        }

        if (showConsole) {
            // GUI.backgroundColor tints each button drawn after it: the filter's own color while
            // it is on, grey while it is off.
            GUI.backgroundColor = showLogs ? Color.white : Color.grey;
            if (GUILayout.Button ("L", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
                showLogs = !showLogs;
            }
            GUI.backgroundColor = showWarnings ? Color.yellow : Color.grey;
            if (GUILayout.Button ("W", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
                showWarnings = !showWarnings;
            }
            GUI.backgroundColor = showErrors ? Color.red : Color.grey;
            if (GUILayout.Button ("E", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
                showErrors = !showErrors;
            }

            GUI.backgroundColor = verboseLogs ? Color.white : Color.grey;
            if (GUILayout.Button ("Trc", GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight))) {
                verboseLogs = !verboseLogs;
            }

            // Reset to white so the Clear button does not inherit the tint of the Trc button.
            GUI.backgroundColor = Color.white;
            // Clear is fontSize wider than the other buttons, e.g. 60 pixels at fontSize 20.
            if (GUILayout.Button ("Clear", GUILayout.Width(buttonWidth + fontSize), GUILayout.Height(buttonHeight))) {
                if (logs != null)
                    logs.Clear ();
            }
        }
        GUILayout.EndHorizontal ();

        // The slider and list appear only while showConsole is on and at least one entry exists,
        // so Clear hides them.
        if (logs != null && logs.Count > 0 && showConsole) {
            alpha = GUILayout.HorizontalSlider (alpha, 0f, 1f);

            // Black with the slider's alpha, this tints the flat texture of the "button" style
            // used by the vertical group below, giving a panel whose opacity follows the slider.
            GUI.backgroundColor = new Color(0, 0, 0, alpha);
            GUILayout.BeginVertical("button");

            scroll = GUILayout.BeginScrollView(scroll);

            // Walks from the end of the list, so the newest message appears at the top.
            for (int i = logs.Count - 1; i >= 0; i--)
            {
                // Each entry falls into one of three groups: Error and Exception, Assert and
                // Warning, or everything else. A group whose filter is off is skipped; otherwise
                // GUI.color is set to that group's color.
                if (logs[i].type == LogType.Error ||
                    logs[i].type == LogType.Exception)
                {
                    if (!showErrors)
                        continue;
                    GUI.color = Color.red;

                }
                else if (logs[i].type == LogType.Assert ||
                         logs[i].type == LogType.Warning)
                {
                    if (!showWarnings)
                        continue;
                    GUI.color = Color.yellow;
                }
                else
                {
                    if (!showLogs)
                        continue;
                    GUI.color = Color.white;
                }

                if (verboseLogs) {
                    // Verbose form, e.g. "<b>WARNING</b> : msg", followed by the stack trace in
                    // italics on the next line.
                    GUILayout.Label(string.Format("<b>{0}</b> : {1}\n<i>{2}</i>", logs[i].type.ToString().ToUpper(), logs[i].logString, logs[i].stackTrace));
                } else {
                    GUILayout.Label(string.Format("<b>{0}</b> : {1}", logs[i].type.ToString().ToUpper(), logs[i].logString));
                }

                GUILayout.Space(0f);
            }
            GUILayout.EndScrollView();

            GUILayout.EndVertical();
        }

    }

    /// <summary>
    /// Returns true only when exactly count touches are present and at least one began this frame.
    /// A held five-finger touch therefore toggles once, on the frame the last finger lands, not
    /// every frame.
    /// </summary>
    bool AnyTouchesDown(int count) {
        if (Input.touchCount == count) {
            for (int i = 0; i < Input.touchCount; i++) {
                if (Input.GetTouch (i).phase == TouchPhase.Began) {
                    return true;
                }
            }
        }

        return false;
    }

    void CloseConsole() {
        showConsoleButton = false;
    }

    void OpenConsole() {
        showConsoleButton = true;
    }

    void Update() {
        // Either trigger flips showConsoleButton, so the same gesture or key both opens and closes
        // the console.
        if (AnyTouchesDown (5) || Input.GetKeyDown (KeyCode.BackQuote)) {
            showConsoleButton = !showConsoleButton;
        }
    }
}
