/*
 * Post effect that passes the camera image through a material made from _stencilShader, using a
 * chosen layer number. Every frame, OnRenderImage calls CheckResources, which checks support and
 * prepares the material. If that fails, it logs a warning and copies the source to the destination
 * unchanged. Otherwise it sets the shader's _Layer value and blits with pass 0.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;


namespace Insurgency.ImageEffects
{
    [ExecuteInEditMode]
    [AddComponentMenu("Insurgency/Image Effects/Outline")]
    public class PreviewStencilBuffer : PostEffectsBase
    {
        [Header("References")]

        [SerializeField]
        private Shader _stencilShader;

        /// <summary>
        /// Sent to the shader as the float property _Layer; limited to 0..255 in the inspector.
        /// </summary>
        [Range(0, 255), SerializeField]
        private int _layer;

        [Header("Debug")]

        [Range(0f, 1f), SerializeField]
        protected float _debugVisibility;

        private Material stencilMaterial;


        override public bool CheckResources()
        {
            CheckSupport(true);

            stencilMaterial = CheckShaderAndCreateMaterial(_stencilShader, stencilMaterial);

            // Reports that the effect is being turned off when the platform lacks support, and the
            // method then returns false.
            if (!isSupported)
                ReportAutoDisable();

            return isSupported;
        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (!CheckResources())
            {
                Debug.LogWarning("Outline is broken!");
                Graphics.Blit(source, destination);
                return;
            }

            stencilMaterial.SetFloat("_Layer", _layer);
            Graphics.Blit(source, destination, stencilMaterial, 0);
        }
    }
}
