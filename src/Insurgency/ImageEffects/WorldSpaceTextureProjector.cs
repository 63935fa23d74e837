/*
 * Runs a full-screen post effect: each frame it builds the four rays from the camera to its
 * far-plane corners and passes them to a material, along with the camera position, a texture, a
 * scale and a debug value. It then renders the source image through that material on one screen
 * quad. If CheckResources fails, the frame is copied through unchanged. Subclasses can change
 * state in OnPreRenderImage, which runs before any shader value is set.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Insurgency.ImageEffects
{
    [AddComponentMenu("Insurgency/Image Effects/World Space Image Projector")]
    public class WorldSpaceTextureProjector : PostEffectsBase
    {
        [Header("References")]
        [SerializeField]
        [FormerlySerializedAs("_fogShader")]
        Shader _projectorShader;
        [SerializeField]
        [FormerlySerializedAs("_fogTexture")]
        Texture _projectorTexture;
        [Header("Debug")]
        [Range(0, 1)]
        [SerializeField]
        protected float _debugVisibility = 0f;
        [Tooltip("Full size of terrain")]
        [FormerlySerializedAs("terrainSize")]
        [SerializeField]
        protected float _terrainSize = 1000f;
        /// <summary>
        /// On every check this is passed back into CheckShaderAndCreateMaterial with the shader,
        /// and replaced by what that call returns.
        /// </summary>
        protected Material projectorMaterial;
        /// <summary>
        /// Runs on every rendered frame, so support and the material are checked again each time.
        /// </summary>
        public override bool CheckResources()
        {
            CheckSupport(true);

            projectorMaterial = CheckShaderAndCreateMaterial(_projectorShader, projectorMaterial);

            if (!isSupported)
                ReportAutoDisable();
            return isSupported;
        }
        /// <summary>
        /// The new texture is only bound at the next OnRenderImage.
        /// </summary>
        public void SetWorldTexture( Texture texture )
        {
            _projectorTexture = texture;
        }
        protected virtual void OnPreRenderImage()
        {
        }
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // On failure the warning repeats every frame, and a plain blit keeps the image on
            // screen.
            if (CheckResources() == false)
            {
                Debug.LogWarning("World projector is broken!");
                Graphics.Blit(source, destination);
                return;
            }

            OnPreRenderImage();

            // Needs a Camera on the same GameObject; without one, cam is null and the next line
            // throws.
            Camera cam = GetComponent<Camera>();
            Transform camtr = cam.transform;
            float camNear = cam.nearClipPlane;
            float camFar = cam.farClipPlane;
            float camFov = cam.fieldOfView;
            float camAspect = cam.aspect;

            Matrix4x4 frustumCorners = Matrix4x4.identity;

            float fovWHalf = camFov * 0.5f;

            // fieldOfView is vertical, so the half-width at the near plane is the half-height
            // times the aspect.
            var toRight = camtr.right * camNear * Mathf.Tan( fovWHalf * Mathf.Deg2Rad ) * camAspect;
            var toTop = camtr.up * camNear * Mathf.Tan( fovWHalf * Mathf.Deg2Rad );

            var topLeft = (camtr.forward * camNear - toRight + toTop);
            // This is the distance from the camera to a far-plane corner; for example, a 60° FOV,
            // aspect 1, near 0.3 and far 1000 give about 0.387 * 1000 / 0.3 ≈ 1291.
            float camScale = topLeft.magnitude * camFar / camNear;

            // The frustum is symmetric, so all four corners share this length and each direction
            // only needs normalizing and rescaling.
            topLeft.Normalize();
            topLeft *= camScale;

            var topRight = (camtr.forward * camNear + toRight + toTop);
            topRight.Normalize();
            topRight *= camScale;

            var bottomRight = (camtr.forward * camNear + toRight - toTop);
            bottomRight.Normalize();
            bottomRight *= camScale;

            var bottomLeft = (camtr.forward * camNear - toRight - toTop);
            bottomLeft.Normalize();
            bottomLeft *= camScale;

            // Rows 0 to 3 hold top-left, top-right, bottom-right and bottom-left, in that order.
            frustumCorners.SetRow( 0, topLeft );
            frustumCorners.SetRow( 1, topRight );
            frustumCorners.SetRow( 2, bottomRight );
            frustumCorners.SetRow( 3, bottomLeft );

            var camPos = camtr.position;
            projectorMaterial.SetFloat( "_Ref", _debugVisibility );
            projectorMaterial.SetFloat( "_Scale", _terrainSize );
            projectorMaterial.SetMatrix( "_FrustumCornersWS", frustumCorners );
            projectorMaterial.SetTexture( "_FogTex", _projectorTexture );
            projectorMaterial.SetVector( "_CameraWS", camPos );

            CustomGraphicsBlit(source, destination, projectorMaterial, 0);
        }

        /// <summary>
        /// Each vertex's z is the row of _FrustumCornersWS that holds the ray for that screen
        /// corner (bottom-left 3, bottom-right 2, top-right 1, top-left 0), not a depth.
        /// </summary>
        static void CustomGraphicsBlit(RenderTexture source, RenderTexture dest, Material fxMaterial, int passNr)
        {
            RenderTexture.active = dest;

            fxMaterial.SetTexture("_MainTex", source);

            GL.PushMatrix();
            // The orthographic matrix maps 0..1 onto the whole target, so the quad covers the
            // screen.
            GL.LoadOrtho();

            // SetPass must come before GL.Begin so the quad is drawn with this pass.
            fxMaterial.SetPass(passNr);

            GL.Begin(GL.QUADS);

            GL.MultiTexCoord2(0, 0.0f, 0.0f);
            GL.Vertex3(0.0f, 0.0f, 3.0f);

            GL.MultiTexCoord2(0, 1.0f, 0.0f);
            GL.Vertex3(1.0f, 0.0f, 2.0f);

            GL.MultiTexCoord2(0, 1.0f, 1.0f);
            GL.Vertex3(1.0f, 1.0f, 1.0f);

            GL.MultiTexCoord2(0, 0.0f, 1.0f);
            GL.Vertex3(0.0f, 1.0f, 0.0f);

            GL.End();
            GL.PopMatrix();
        }
    }
}
