/*
 * Maps an hour of day from 0 to 24 onto the EnvironmentController on the same object, the rotation
 * of the sun pivot and a reflection probe. Update compares the time and storm flag with the values
 * last applied, so inspector edits and calls to SetCurrentTime or SetStorm take effect on the next
 * frame. The probe is then re-rendered once in LateUpdate.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TimeOfDay : MonoBehaviour, IInitializable
{
    #region Fields
    [SerializeField] private AnimationCurve _sunAngleCurve;
    [SerializeField] private bool _useSunAngleCurve;
    [SerializeField, Range(0f, 24f)] private float _currentTime = 12f;
    [SerializeField] private bool _stormImminent;
    [SerializeField] private Gradient _sunTintColor;
    [SerializeField] private Color _stormLightColor = Color.white;
    [SerializeField] private AnimationCurve _intensity;
    [SerializeField] private Gradient _ambientColor;
    [SerializeField] private Color _stormAmbientColor = Color.white;
    [SerializeField] private AnimationCurve _ambientIntensity;
    [SerializeField] private ReflectionProbe _probe;
    [SerializeField] private Transform _sunBase;
    private EnvironmentController _controller;
    private float _lastTimeOfDay;
    private bool _lastStormImminent;
    private bool _doProbes;
    private bool _probeDirty;
    #endregion

    #region Properties
    public float CurrentTime { get { return _currentTime; } }
    #endregion

    #region Methods
    private void Awake()
    {
        Initializer.Register(this, InitializerOrder.GameCamera);
        _controller = GetComponent<EnvironmentController>();

        if (_probe == null)
            _probe = FindObjectOfType<ReflectionProbe>();

        // Probe rendering is on only if a probe was assigned or found and is enabled at Awake;
        // enabling it later is not seen.
        _doProbes = (_probe != null && _probe.enabled);
    }

    public void Initialize()
    {
        _probeDirty = _doProbes;
    }

    public void SetCurrentTime(float time)
    {
        // Wraps into 0 to 24, e.g. 25 becomes 1 and -1 becomes 23.
        _currentTime = Mathf.Repeat(time, 24f);
    }

    public void SetStorm(bool isImminent)
    {
        _stormImminent = isImminent;
    }

    public void UpdateTimeOfDay()
    {
        // Gradients take normalized time (18h gives 0.75), while the curves below take raw hours;
        // storm colors multiply the result.
        _controller.ambientColor = _ambientColor.Evaluate(_currentTime / 24f) * (_stormImminent ? _stormAmbientColor : Color.white);
        _controller.sunTintColor = _sunTintColor.Evaluate(_currentTime / 24f) * (_stormImminent ? _stormLightColor : Color.white);
        _controller.intensity = _intensity.Evaluate(_currentTime);
        _controller.ambientIntensity = _ambientIntensity.Evaluate(_currentTime);
        _controller.UpdateEnvironment();

        if (_useSunAngleCurve) 
            _sunBase.localEulerAngles = Vector3.forward * _sunAngleCurve.Evaluate(_currentTime);
        else
            _sunBase.localEulerAngles = Vector3.forward * (_currentTime - 12f) * 15f; // Scrub through 360 degree rotation of the sun.

        if(_doProbes)
            _probeDirty = true;
        
        _lastTimeOfDay = _currentTime;
        _lastStormImminent = _stormImminent;
    }

    private void Update()
    {
        // Allow changes in editor mode:
        if (_lastTimeOfDay != _currentTime || _lastStormImminent != _stormImminent)
            UpdateTimeOfDay();
    }

    private void LateUpdate()
    {
        if(_probeDirty && _doProbes)
        {
            _probe.RenderProbe();
            _probeDirty = false;
        }
    }
    #endregion
}
