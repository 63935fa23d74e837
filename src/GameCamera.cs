/*
 * Central camera singleton. Awake gathers the camera components and registers with Initializer at
 * the GameCamera order slot. Initialize moves to the registered focus object, or else jumps to the
 * human player's headquarters. It then marks the camera initialized, so later SetFocus calls move
 * at once. Every move runs as a coroutine that clears the follow target and either jumps or pans
 * until snapping stops. SetBlur fades a child blur effect in or out, first stopping any fade
 * already running.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

[RequireComponent(typeof(Camera), typeof(StrategyCamera), typeof(FogOfWar))]
[RequireComponent(typeof(FollowCamera))]
public class GameCamera : SingletonBehaviour<GameCamera>, IInitializable
{
    public Camera MainCamera
    {
        get { return _mainCamera; }
    }

    public FogOfWar FogOfWar
    {
        get { return _fogOfWar; }
    }

    public float ProportionZoomed
    {
        get { return _strategyCamera.ProportionZoomed; }
    }

    public StrategyCamera StrategyCamera
    {
        get { return _strategyCamera; }
    }

    public Insurgency.ImageEffects.HighlightWorld HighlightWorld
    {
        get { return _highlightWorld; }
    }

    public override void Awake()
    {
        base.Awake();

        // _initialized gates SetFocus: until Initialize runs, a focus is only stored.
        _initialized = false;

        _mainCamera = GetComponent<Camera>();
        _strategyCamera = GetComponent<StrategyCamera>();
        _followCamera = GetComponentInChildren<FollowCamera>(true);
        _fogOfWar = GetComponent<FogOfWar>();
        _highlightWorld = GetComponent<Insurgency.ImageEffects.HighlightWorld>();
        _blur = GetComponentInChildren<UnityStandardAssets.ImageEffects.BlurOptimized>(true);
        // The blur starts off, matching _blurEnabled's default of false.
        _blur.enabled = false;

        Initializer.Register(this, InitializerOrder.GameCamera);
    }

    public void Initialize()
    {
        // A focus registered before initialization is applied here. With neither a focus nor a
        // headquarters, the camera stays where it is.
        if (_focusGameCamera != null)
            GoTo(_focusGameCamera.transform.position, _focusGameCamera.InstantFocus);
        else
        {
            Headquarters headquarters = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetStructureBehaviour<Headquarters>();

            if (headquarters != null)
                GoTo(headquarters.transform.position, true);
        }

        _initialized = true;
    }

    public Coroutine GoTo(Vector3 position, bool instant = false)
    {
        return StartCoroutine(MoveCameraRoutine(position, instant));
    }

    IEnumerator MoveCameraRoutine(Vector3 position, bool instant)
    {
        _followCamera.ClearTarget();

        if (instant)
            _strategyCamera.JumpTo(position);
        else
        {
            _strategyCamera.PanTo(position);

            // For a pan, the coroutine ends only when the strategy camera stops snapping, so a
            // caller yielding GoTo's result waits for arrival. A jump ends at once.
            while (_strategyCamera.IsSnapping)
                yield return null;
        }
    }

    public void EnableMovement()
    {
        _strategyCamera.enabled = true;
    }

    public void DisableMovement()
    {
        _strategyCamera.enabled = false;
    }

    public void SetBlur(bool enableBlur)
    {
        // Only a change of state does anything, and repeated calls with the same value are
        // ignored. Because both branches stop a running fade before starting one, two fades never
        // write blurSize at once.
        if (_blurEnabled && !enableBlur)
        {
            _blurEnabled = false;

            if (_blurCoroutine != null)
                StopCoroutine(_blurCoroutine);

            _blurCoroutine = StartCoroutine(FadeOutBlur());
        }
        else if (!_blurEnabled && enableBlur)
        {
            _blurEnabled = true;

            if (_blurCoroutine != null)
                StopCoroutine(_blurCoroutine);

            _blurCoroutine = StartCoroutine(FadeInBlur());
        }
    }

    IEnumerator FadeInBlur()
    {
        // Starting from the current blurSize lets an interrupted fade carry on smoothly. For
        // example, if it was stopped at 2.0, a fade-in goes from 2.0 to 4.0 over 0.1 s.
        Duration duration = new Duration(0.1f);
        _blur.enabled = true;

        float start = _blur.blurSize;

        while (!duration.HasElapsed)
        {
            _blur.blurSize = Mathf.Lerp(start, 4.0f, duration.ProportionElapsed);
            yield return null;
        }

        _blur.blurSize = 4.0f;
        _blurCoroutine = null;
    }

    IEnumerator FadeOutBlur()
    {
        Duration duration = new Duration(0.1f);
        // The effect stays enabled while fading out and is disabled only once blurSize reaches 0.
        _blur.enabled = true;

        float start = _blur.blurSize;

        while (!duration.HasElapsed)
        {
            _blur.blurSize = Mathf.Lerp(start, 0.0f, duration.ProportionElapsed);
            yield return null;
        }

        _blur.blurSize = 0.0f;
        _blur.enabled = false;
        _blurCoroutine = null;
    }

    public void SetFocus(FocusGameCamera focusGameCamera)
    {
        _focusGameCamera = focusGameCamera;

        // Before Initialize the focus is only stored and is applied there; after it, the camera
        // moves immediately.
        if (_initialized && _focusGameCamera != null)
            GoTo(_focusGameCamera.transform.position, _focusGameCamera.InstantFocus);
    }

    private Camera _mainCamera;
    private StrategyCamera _strategyCamera;
    private Insurgency.ImageEffects.HighlightWorld _highlightWorld;
    private FogOfWar _fogOfWar;
    private UnityStandardAssets.ImageEffects.BlurOptimized _blur;
    private FollowCamera _followCamera;
    private bool _blurEnabled;
    private FocusGameCamera _focusGameCamera;
    private bool _initialized;
    private Coroutine _blurCoroutine;
}
