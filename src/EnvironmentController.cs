/*
 * Sets the sun light and scene ambient lighting from public colors and intensities each frame and
 * on outside calls to UpdateEnvironment. A cached delegate, rebuilt only when
 * RenderSettings.ambientMode changes, picks the skybox routine or, for any other mode, the
 * flat-color routine.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class EnvironmentController : MonoBehaviour
{
    #region Fields
    public Light sun;
    public Color ambientColor;
    public Color sunTintColor = Color.white;
    public float intensity = 1f;
    public float ambientIntensity = 1f;
    private UnityEngine.Events.UnityAction _update;
    private AmbientMode _lastMode;
    #endregion

    #region Methods
    private void Start()
    {
        _lastMode = AmbientMode.Custom;
        UpdateEnvironment();
    }

    private void Update()
    {
        UpdateEnvironment();
    }

    public void UpdateEnvironment()
    {
        // A null delegate forces a selection even when the mode still equals the Custom value set
        // in Start.
        if (_lastMode != RenderSettings.ambientMode || _update == null)
        {
            switch(RenderSettings.ambientMode)
            {
                case AmbientMode.Skybox:
                    _update = UpdateEnvironmentSky;
                    break;
                default:
                    _update = UpdateEnvironmentFlat;
                    break;
            }

            _lastMode = RenderSettings.ambientMode;
        }

        _update.Invoke();
    }

    private void UpdateEnvironmentFlat()
    {
        if (sun != null)
        {
            // E.g. ambient gray 0.2, ambientIntensity 1, intensity 2: white minus 0.1 gives 0.9
            // gray, which is then multiplied by the tint.
            sun.color = (Color.white - ambientColor * ambientIntensity / intensity) * sunTintColor;
            sun.intensity = intensity;
        }

        RenderSettings.ambientSkyColor = ambientColor;
        RenderSettings.ambientEquatorColor = ambientColor;
        RenderSettings.ambientIntensity = ambientIntensity;
    }

    private void UpdateEnvironmentSky()
    {
        if (sun != null)
        {
            // E.g. ambientIntensity 0.5 over intensity 1 gives half the tint.
            sun.color = ambientIntensity / intensity * sunTintColor;
            sun.intensity = intensity;
        }

        RenderSettings.ambientIntensity = ambientIntensity;
    }
    #endregion
}
