// Stand-in for Standard Assets' PostEffectsBase: support checks and material creation for image effects. Global namespace as in the
// older Standard Assets: src/Insurgency/ImageEffects derives from it without importing UnityStandardAssets.ImageEffects.
using UnityEngine;

public class PostEffectsBase : MonoBehaviour
{
    protected bool isSupported = true;

    public virtual bool CheckResources()
    {
        Debug.LogWarning("CheckResources () for " + ToString() + " should be overwritten.");
        return isSupported;
    }

    // Every effect is supported: nothing is rendered here.
    protected bool CheckSupport(bool needDepth)
    {
        isSupported = true;
        return isSupported;
    }

    protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
    {
        if (s == null)
        {
            Debug.Log("Missing shader in " + ToString());
            enabled = false;
            return null;
        }
        if (m2Create != null && m2Create.shader == s)
        {
            return m2Create;
        }
        return new Material(s) { hideFlags = HideFlags.DontSave };
    }

    protected void ReportAutoDisable()
    {
        Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
    }
}
