/*
 * Runs the entry splash. It first checks the Steam launch, then fades a notice text in and out and
 * fades the black overlay away. Next it loads the start scene additively and makes it active, then
 * waits up to five seconds or until the player presses something. Finally it fades the whole UI
 * group out and unloads its own scene. Update sets the skip flag that the last wait reads, and a
 * failed check stops the sequence after the failure scene is loaded.
 */
using UnityEngine;
using Steamworks;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using Retro;
using UnityEngine.SceneManagement;
using System.IO;

public class EntrySceneManager : SingletonBehaviour<EntrySceneManager>
{
    [SerializeField]
    private SceneReference _startScene;

    [SerializeField]
    private Text _text;

    [SerializeField]
    private Text _respectText;

    [SerializeField]
    private Image _fadeOverlay;

    [SerializeField]
    private CanvasGroup _group;

    [SerializeField]
    private float _fadeTime;

    [SerializeField]
    private AnimationCurve _fadeAlpha;

    /// <summary>
    /// Set by Update on any press; Start resets it after validation, so presses made before the
    /// splash begins are ignored.
    /// </summary>
    private bool _skip;

    /// <summary>
    /// Outside the editor, if steam_appid.txt exists in the working directory, the failure scene is
    /// loaded whether or not the delete works. A successful delete loads it directly. A throwing
    /// delete is logged, and the second existence check then logs an error and loads it.
    /// </summary>
    void DeleteSteamAppID()
    {
        if (Application.isEditor)
            return;

        if (File.Exists("steam_appid.txt"))
        {
            try
            {
                File.Delete("steam_appid.txt");
                Debug.Log("Deleted steam_appid.txt ...");
                SceneManager.LoadScene("DRMFailed");
            }
            catch (System.Exception exception)
            {
                Debug.Log(exception.Message);
            }

            if (File.Exists("steam_appid.txt"))
            {
                Debug.LogError("Cannot delete steam_appid.txt. Quitting ...");
                SceneManager.LoadScene("DRMFailed");
            }
        }
    }

    /// <summary>
    /// Waits half a second, then asks Steamworks whether the process must be relaunched through
    /// Steam. A true answer loads the failure scene and passes false to the callback; otherwise the
    /// callback gets true.
    /// </summary>
    IEnumerator ValidateSoftware(string companyName, string productName, UnityAction<bool> callback)
    {
        DeleteSteamAppID();

        yield return new WaitForSeconds(0.5f);

        if (SteamAPI.RestartAppIfNecessary(new AppId_t(0u)))
        {
            SceneManager.LoadScene("DRMFailed");
            Debug.Log("Invalid steam execution");
            callback(false);
            yield break;
        }

        Debug.Log("Steam execution");
        callback(true);
        yield break;
    }

    IEnumerator Start()
    {
        _fadeOverlay.color = Color.black;
        _text.enabled = false;
        _respectText.enabled = false;

        // startDelay ends up as the seconds validation took, which is then used in the first
        // tween's wait.
        float startDelay = Time.realtimeSinceStartup;
        bool result = false;

        yield return StartCoroutine(ValidateSoftware("Torletro", Application.productName.Replace("'", string.Empty).Replace(" ", string.Empty), (bool b) => result = b));

        // A false result leaves the overlay black and the texts hidden, because the failure scene
        // has already been requested.
        if (!result) yield break;

        startDelay = Time.realtimeSinceStartup - startDelay;

        _skip = false;
        Color fadeTarget = Color.white;
        Color fadeColor = Color.clear;

        _fadeOverlay.color = Color.black;
        _text.enabled = false;
        _respectText.enabled = true;

        _respectText.color = fadeColor;

        // The notice fades from clear to white over 0.5 s on the _fadeAlpha curve, holds for 3 s,
        // then fades back to clear over 0.5 s. Yielding TheCoroutine keeps Start paused until the
        // whole chain ends.
        yield return RetroTween.Single(this, "fade")
            .Wait(Mathf.Min(0.0f, 0.5f - startDelay))
            .Tween(new RetroTweenProcess((t) => { _respectText.color = Color.Lerp(fadeColor, fadeTarget, t); }), 0.5f)
                .Ease(_fadeAlpha)
            .Then()
            .Wait(3.0f)
            .Tween(new RetroTweenProcess((t) => { _respectText.color = Color.Lerp(fadeTarget, fadeColor, t); }), 0.5f)
                .Ease(_fadeAlpha)
            .Then()
            .Execute()
                .TheCoroutine;

        _respectText.enabled = false;


        // Preload Scene
        fadeTarget = Color.black;
        // The colour locals are reused, so the overlay tween below runs from black to clear and
        // reveals the scene beneath it.
        fadeColor = Color.clear;

        yield return new WaitForSeconds(0.5f);

        // The skip deadline is fixed before the overlay fade and the scene load, so both of those
        // count against the five seconds.
        float realTime = Time.realtimeSinceStartup + 5.0f;

        // Show Text
        yield return RetroTween.Single(this, "fade")
            .Tween(new RetroTweenProcess((t) => { _fadeOverlay.color = Color.Lerp(fadeTarget, fadeColor, t); }), _fadeTime)
                .Ease(_fadeAlpha)
            .Then()
            .Execute()
                .TheCoroutine;

        // _text is visible only while the start scene loads.
        _text.enabled = true;
        
        AsyncOperation operation = _startScene.LoadAsync(LoadSceneMode.Additive);

        while (!operation.isDone)
            yield return null;

        _startScene.SetAsActiveScene();

        _text.enabled = false;

        // Polling every 0.25 s means a press is noticed up to a quarter second late. The loop also
        // ends at the deadline with no input.
        while (!_skip && Time.realtimeSinceStartup < realTime)
        {
            yield return new WaitForSeconds(0.25f);
        }

        // Hide Text
        yield return RetroTween.Single(this, "fade")
            .Tween(new RetroTweenProcess((t) => { _group.alpha = Mathf.Lerp(1.0f, 0.0f, t); }), _fadeTime)
                .Ease(_fadeAlpha)
            .Then()
            .Execute()
                .TheCoroutine;        

        // The scene is unloaded by name, leaving the start scene set active earlier.
        SceneManager.UnloadSceneAsync(gameObject.scene.name);
    }

    private void Update()
    {
        // Any of the three mouse buttons or any key press ends the wait early.
        if (Input.GetMouseButtonDown(0) ||
            Input.GetMouseButtonDown(1) ||
            Input.GetMouseButtonDown(2) ||
            Input.anyKeyDown)
            _skip = true;
    }
}
