/*
 * Renders an overhead relief map of the active terrain into a square texture and hands it to every
 * intel map listener under the UI manager. The component registers with the initializer to run
 * before the scenario, and Initialize calls RenderAndApplyMap, which calls RenderMap and then
 * passes the texture and an aspect ratio to the listeners. RenderMap points the attached
 * orthographic camera down over the map bounds and renders a photo pass. It then publishes global
 * shader values, renders again with the terrain shader, and reads the result into a reused
 * Texture2D. That texture is destroyed when the component is disabled.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Insurgency
{
    [ExecuteInEditMode]
    public class Contours : MonoBehaviour, IInitializable
    {
        #region Fields
        [SerializeField] private Rect _bounds;
        [SerializeField] private bool _autoBounds;

        [Header("Contour Tracing")]
        [SerializeField] private Color _reliefLineColor;
        [FormerlySerializedAs("_worldDistance")]
        [SerializeField, Range(0f, 10f)] private float _contourLineInterval;
        [FormerlySerializedAs("_width")]
        [SerializeField, Range(0.01f, 5f)] private float _contourLineWidth;


        [SerializeField] private Color _groundHeightColor;
        [SerializeField] private Color _lowHeightColor;
        [SerializeField] private Color _highHeightColor;
        [SerializeField, Range(0f, 1f)] private float _terrainPhotoAmount = 0.5f;
        [SerializeField, Range(1f, 5f)] private float _terrainPhotoShift = 1f;
        [SerializeField, Range(0f, 50f)] private float _varianceAmount = 0.1f;
        [SerializeField, Range(1f, 10f)] private float _varianceMapScale = 2f;
        /// <summary>
        /// Rebuilt on each render, with x set to 0 and y set to the terrain data height.
        /// </summary>
        private Vector4 _heightRange;
        [Header("Rendering")]
        [SerializeField, Range(0f, 10f)] private float _groundBlendDistanceMin = 1f;
        [SerializeField, Range(0f, 10f)] private float _groundBlendDistanceMax = 10f;
        /// <summary>
        /// The negative near plane lets the orthographic camera capture geometry above its own
        /// position as well as below it.
        /// </summary>
        private const float _nearClip = -500f;
        private const float _farClip = 100f;

        [SerializeField] private Texture2D _varianceMap;
        [SerializeField] private Texture2D _reliefTerrainRamp;
        [SerializeField] private Texture2D _reliefTerrainBump;


        /// <summary>
        /// Reused across renders while its size matches _resolution, and destroyed in OnDisable.
        /// </summary>
        private Texture2D _resultTexture;
        [SerializeField] private int _resolution = 2048;
        [SerializeField, Range(-2f, 1f)] private float _mipBias = -1f;

        [Header("Shaders")]
        [SerializeField] private Shader _terrainShader;

        [Header("Debugging")]
        [SerializeField] private Renderer _debugSurface;
        #endregion

        #region Properties
        public Texture2D ResultTexture { get { return _resultTexture; } }
        #endregion

        #region Methods
        private void Awake()
        {
            Initializer.Register(this, InitializerOrder.BeforeScenario);
        }

        public void Initialize()
        {
            RenderAndApplyMap();
        }

        private void OnDisable()
        {
            // The field is not cleared here, but a destroyed Unity object compares equal to null,
            // so the next RenderMap allocates a new texture.
            if (_resultTexture != null)
                _resultTexture.SmartDestroy();
        }

        public void RenderAndApplyMap()
        {
            // Without a UI manager there are no listeners to feed, so nothing is rendered.
            if (!SingletonBehaviour<UIManager>.HasInstance)
                return;

            if (!gameObject.scene.IsValid())
                return;
            
            IIntelMapListener[] listeners = SingletonBehaviour<UIManager>.Instance.GetComponentsInChildren<IIntelMapListener>(true);
            Texture2D map = RenderMap();
            // The buffer's x and z widen the map and its y and w heighten it. For example,
            // dimensions 100 by 50 with a buffer of 5 on every side give 110 / 60, about 1.83.
            float aspect = (SingletonBehaviour<CellManager>.Instance.WorldpaceMapDimensions.x + IntelMap.Buffer.x + IntelMap.Buffer.z) / (SingletonBehaviour<CellManager>.Instance.WorldpaceMapDimensions.y + IntelMap.Buffer.y + IntelMap.Buffer.w);
            for (int i = 0; i < listeners.Length; i++)
                listeners[i].SetIntelMapTexture(map, aspect);
        }

        public Texture2D RenderMap()
        {
            if (!gameObject.scene.IsValid())
            {
                // Drops the cached reference without destroying it and signals failure with null.
                _resultTexture = null;
                return null;
            }

            Terrain t = Terrain.activeTerrain;
            // Returns null without rendering, and RenderAndApplyMap then hands that null to the
            // listeners.
            if (t == null || t.terrainData == null)
                return null;

            Rect bounds = _bounds;

            if (_autoBounds)
            {
                // Falls back to a scene search when no singleton is registered, for example in
                // edit mode.
                Scenario s = SingletonBehaviour<Scenario>.HasInstance ? SingletonBehaviour<Scenario>.Instance : FindObjectOfType<Scenario>();

                if (s != null)
                {
                    // Grid counts are scaled to world units and the rectangle is centred on the
                    // scenario's XZ position. For example, a 10 by 8 grid gives a size of about
                    // 129.9 by 90, with the corner offset by half of that from the centre.
                    Vector2 size = new Vector2(s.GridWidth * 12.990379f, s.GridHeight * 11.25f);
                    Vector2 position = SingletonBehaviour<Scenario>.Instance.transform.position.ToVector2XZ() - size * 0.5f;
                    bounds = new Rect(position, size).Expanded(IntelMap.Buffer);
                }
            }

            // Reallocates only when the texture is missing or the resolution setting has changed.
            if (_resultTexture == null || _resultTexture.width != _resolution || _resultTexture.height != _resolution)
                _resultTexture = new Texture2D(_resolution, _resolution);

            Camera cam = GetComponent<Camera>();
            Vector3 boundsCenter = bounds.center.ToVector3XZ();
            // Orthographic size is half the vertical extent, and the aspect stretches it to the
            // bounds width. For example, 200 by 100 bounds give a size of 50 and an aspect of 2.
            cam.orthographicSize = bounds.size.y * 0.5f;
            cam.nearClipPlane = _nearClip;
            cam.farClipPlane = _farClip;
            cam.aspect = bounds.size.x / bounds.size.y;

            // This transform's own position offsets the camera, so its height sets the viewing
            // altitude above the bounds centre.
            cam.transform.position = base.transform.position + boundsCenter;
            cam.transform.forward = Vector3.down;

            RenderTexture result = RenderTexture.GetTemporary(_resolution, _resolution, 32, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Default);
            RenderTexture photo = RenderTexture.GetTemporary(_resolution, _resolution, 32, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Default);
            result.DiscardContents(true, true);
            photo.DiscardContents(true, true);

            TimeOfDay time = FindObjectOfType<TimeOfDay>();
            float previousTime = 0f;

            // The scene's time is saved and overridden so the photo pass always uses the same
            // lighting, then restored right after the render.
            if (time != null)
            {
                previousTime = time.CurrentTime;
                time.SetCurrentTime(6.5f);
                time.UpdateTimeOfDay();
            }

            cam.targetTexture = photo;
            cam.depthTextureMode = DepthTextureMode.Depth;
            cam.Render();

            if (time != null)
            {
                time.SetCurrentTime(previousTime);
                time.UpdateTimeOfDay();
            }

            // All of these globals must be set before RenderWithShader below, because the terrain
            // shader reads them during that pass.
            Shader.SetGlobalTexture("ReliefTerrainPhoto", photo);
            Shader.SetGlobalFloat("ReliefTerrainPhotoAmount", _terrainPhotoAmount);
            Shader.SetGlobalFloat("ReliefTerrainPhotoShift", _terrainPhotoShift);

            _heightRange = new Vector4(0f, t.terrainData.size.y);
            Shader.SetGlobalVector("ReliefRange", _heightRange);
            Shader.SetGlobalColor("ReliefHighColor", _lowHeightColor);
            Shader.SetGlobalColor("ReliefLowColor", _highHeightColor);
            Shader.SetGlobalColor("ReliefGroundColor", _groundHeightColor);

            Shader.SetGlobalTexture("ReliefTerrainRamp", _reliefTerrainRamp);
            Shader.SetGlobalTexture("ReliefTerrainBump", _reliefTerrainBump);

            Shader.SetGlobalVector("ReliefGroundBlendDistance", new Vector4(_groundBlendDistanceMin, _groundBlendDistanceMax));

            Shader.SetGlobalFloat("ReliefDistance", _contourLineInterval);

            Shader.SetGlobalTexture("ReliefVarianceTex", _varianceMap);
            Shader.SetGlobalVector("ReliefVarianceAmount", new Vector4(_varianceAmount, _varianceMapScale));
            Shader.SetGlobalFloat("ReliefWidth", _contourLineWidth);
            Shader.SetGlobalColor("ReliefLineColor", _reliefLineColor);
            // Packs the centre into x and y and the size into z and w.
            Shader.SetGlobalVector("ReliefBounds", new Vector4(bounds.center.x, bounds.center.y, bounds.width, bounds.height));

            cam.targetTexture = result;
            cam.depthTextureMode = DepthTextureMode.Depth;
            cam.RenderWithShader(_terrainShader, null);
            cam.targetTexture = null;

            // The float result is blitted into an 8-bit target before ReadPixels copies it into
            // the Texture2D.
            RenderTexture output = RenderTexture.GetTemporary(_resolution, _resolution, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            output.DiscardContents();
            Graphics.Blit(result, output);

            RenderTexture tempActive = RenderTexture.active;
            // ReadPixels reads from the active render texture, so output is made active
            // temporarily and the previous target is restored afterwards.
            RenderTexture.active = output;
            _resultTexture.ReadPixels(new Rect(0f, 0f, _resolution, _resolution), 0, 0);
            _resultTexture.Apply();
            RenderTexture.active = tempActive;

            // All three temporaries go back to the pool, and the returned Texture2D keeps its own
            // copy of the pixels.
            RenderTexture.ReleaseTemporary(result);
            RenderTexture.ReleaseTemporary(photo);
            RenderTexture.ReleaseTemporary(output);

            if (_debugSurface != null)
            {
                // A property block shows the result on the debug surface without modifying its
                // shared material.
                MaterialPropertyBlock b = new MaterialPropertyBlock();
                _debugSurface.GetPropertyBlock(b);
                b.SetTexture("_MainTex", _resultTexture);
                _debugSurface.SetPropertyBlock(b);
            }

            return _resultTexture;
        }
        #endregion
    }
}
