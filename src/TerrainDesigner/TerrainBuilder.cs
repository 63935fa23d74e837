/*
 * Builds a terrain heightmap on the GPU and pushes it into a Terrain, a Renderer and global shader
 * textures. The reference map is copied into a float render texture, and each enabled modifier
 * component on the same GameObject then rewrites that texture in turn. The result becomes the
 * terrain heights, the renderer's _MainTex, and a baked ambient occlusion and normal texture read
 * back to the CPU. Rebuild and OnValidate only set a dirty flag that LateUpdate consumes, while
 * UpdateBaseMap rebuilds at once. RenderTextureScope wraps one temporary render texture so a using
 * block can release it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TerrainDesigner
{
    using Modifiers;

    /// <summary>
    /// ExecuteInEditMode makes Start, LateUpdate and OnValidate run in the editor, so changing a
    /// field rebuilds the terrain without entering play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class TerrainBuilder : MonoBehaviour, ITerrainBuilder
    {
        /// <summary>
        /// World size of the terrain. x and z also place it centred on the origin, and y is the
        /// height unless UpdateBaseMap supplied a positive override.
        /// </summary>
        [SerializeField]
        private Vector3 _size = new Vector3(1200, 200, 700);

        [SerializeField]
        private Texture _referenceMap;

        [SerializeField]
        private bool _normalize = true;

        /// <summary>
        /// Blur settings handed to TerrainBlur.BlurMap for the mountain mask in
        /// CalculateAmbientOcclusion.
        /// </summary>
        [System.Serializable]
        public struct BlurOp
        {
            [Range(0, 5)]
            public int iterations;
            [Range(0,5)]
            public float blurAmount;
            [Range(0, 5)]
            public int downsize;
            public TerrainBlur.BlurMode mode;
        }

        [SerializeField]
        private BlurOp _baseMapBlur;

        /// <summary>
        /// Each value is a heightmap sample count cast straight to int for heightmapResolution, and
        /// each is a power of two plus one; for example, Medium gives 513.
        /// </summary>
        private enum MapResolution
        {
            Low = 257, Medium = 513, High = 1025, VeryHigh = 2049
        }

        [SerializeField]
        private Material _defaultMaterial;

        [SerializeField]
        private MapResolution _mapResolution = MapResolution.Medium;
        [SerializeField]
        private int _textureResolution = 1024;
        [SerializeField]
        private int _seed = 12345;

        [Header("Additional maps")]

        [SerializeField, Range(0, 1)]
        private float _aoStrength = 0.5f;
        [SerializeField, Range(0, 1)]
        private float _aoDistance = 0.5f;
        [SerializeField, Range(0, 10)]
        private int _aoIterations = 1;  
        [SerializeField, Range(0, 0.3f)]
        private float _normalStrength = 0.01f;
        [SerializeField, Range(0, 10)]
        private int _normalIterations = 1;
        /// <summary>
        /// Passed to the sharpen shader as _Min and _Max when the reference map is turned into the
        /// mountain mask.
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float _baseMapRemapMin = 0.4f;
        [SerializeField, Range(0, 1)]
        private float _baseMapRemapMax = 0.5f;

        #region ITerrainBuilder implementation

        public Vector3 Size { get { return _size; } }
        public float Height { get { return Size.y; } }
        public Texture ReferenceMap { get { return _referenceMap; } }
        public int Seed { get { return _seed; } }

        #endregion


        /// <summary>
        /// Starts true, so the first LateUpdate builds once a reference map is assigned.
        /// </summary>
        private bool _isDirty = true;
        private Renderer _renderer;
        private Terrain _terrain;

        public Terrain Terrain { get { return _terrain; } }

        /// <summary>
        /// Serialized, but its texture comes from RenderTexture.GetTemporary in SetupRenderTexture.
        /// </summary>
        [SerializeField]
        private RenderTexture _resultTexture;

        public RenderTexture ResultTexture { get { return _resultTexture; } }

        /// <summary>
        /// CPU copy of the ambient occlusion and normal pass, published as _AOTex. It is filled
        /// with white when AO iterations is zero.
        /// </summary>
        private Texture2D _normal;

        public Texture2D Normal { get { return _normal; } }



        /// <summary>
        /// Created on first use, so Shader.Find only runs when a build needs the material.
        /// </summary>
        private Material _terrainDataMaterial;
        private Material TerrainDataMaterial
        {
            get
            {
                if (_terrainDataMaterial == null)
                {
                    _terrainDataMaterial = new Material(Shader.Find("Hidden/HeightToNormal"));
                }

                return _terrainDataMaterial;
            }
        }
        private Material _sharpenBlit;
        private Material SharpenBlit
        {
            get
            {
                if (_sharpenBlit == null)
                {
                    _sharpenBlit = new Material(Shader.Find("Hidden/SharpenBlit"));
                }

                return _sharpenBlit;
            }
        }
        /// <summary>
        /// Static, so every builder shares one AlphaBlit material.
        /// </summary>
        private static Material _alphaBlit;
        public static Material AlphaBlit
        {
            get
            {
                if (_alphaBlit == null)
                {
                    _alphaBlit = new Material(Shader.Find("Hidden/AlphaBlit"));
                }

                return _alphaBlit;
            }
        }


        /// <summary>
        /// Either component may be missing; UpdateMap checks both for null and skips the steps that
        /// need them.
        /// </summary>
        private void Start()
        {
            _renderer = GetComponent<Renderer>();
            _terrain = GetComponent<Terrain>();
        }

        private void OnDisable()
        {
            TerrainBuilderModifier.SmartDestroy(_resultTexture);
            _resultTexture = null;
        }


        /// <summary>
        /// Clears the cached list; UpdateMap refills it from the components on the next build.
        /// </summary>
        public void UpdateModifiers()
        {
            _modifiers.Clear();
            Rebuild();
        }
        /// <summary>
        /// Not serialized, so it is lost on reload. When it is above zero, it replaces _size.y as
        /// the terrain height in SetTerrainData.
        /// </summary>
        [System.NonSerialized]
        private float _elevationOverride;
        /// <summary>
        /// Only marks the map dirty, so several calls in one frame lead to a single build in
        /// LateUpdate.
        /// </summary>
        public void Rebuild()
        {
            _isDirty = true;
        }

        void LateUpdate()
        {
            if (_isDirty)
            {
                UpdateMap();
            }
        }

        /// <summary>
        /// Assigns the base map and rebuilds immediately instead of waiting for LateUpdate.
        /// </summary>
        public void UpdateBaseMap(Texture baseMap, float maxElevation)
        {
            _referenceMap = baseMap;
            _elevationOverride = maxElevation;

            UpdateMap();
        }
        /// <summary>
        /// Returning before the flag is cleared keeps the map dirty, so LateUpdate tries again
        /// every frame until a reference map exists.
        /// </summary>
        private void UpdateMap()
        {
            if (_referenceMap == null)
            {
                return;
            }

            // The list is re-read from the components on every build, so added or removed
            // modifiers are picked up.
            GetModifiers(_modifiers);

            _isDirty = false;

            // Saving the random state and seeding with _seed makes the modifiers' random choices
            // repeat for the same seed.
            var oldState = Random.state;
            Random.InitState(_seed);

            SetupRenderTexture(ref _resultTexture, _textureResolution);

            // Copies the base map into the working texture. With no modifiers, this copy is the
            // only output and the terrain, renderer and extra-map steps do not run.
            Graphics.Blit(_referenceMap, _resultTexture, TerrainBuilder.AlphaBlit);

            if (_modifiers.Count == 0)
            {
                return;
            }


            // Modifiers run in component order on the same texture, so each sees the previous
            // one's output; disabled ones are skipped.
            for (int i = 0; i < _modifiers.Count; i++)
            {
                if (_modifiers[i].IsEnabled)
                {
                    _modifiers[i].ModifyTerrain(this, _resultTexture);
                }
            }

            // Heights are written before the extra maps because BuildAdditionalMaps reads
            // terrainData.size.
            if (_terrain != null)
            {
                SetTerrainData(_terrain, _resultTexture, _mapResolution);
            }

            if (_renderer != null)
            {
                SetRenderer();
            }


            if (_terrain != null)
            {
                BuildAdditionalMaps(_resultTexture);
            }

            Random.state = oldState;
        }

        private void BuildAdditionalMaps(RenderTexture resultTexture)
        {

            if (_aoIterations > 0)
            {
                CalculateAmbientOcclusion(resultTexture, _aoStrength);
            }
            else if (_normal != null)
            {
                // With AO turned off, an existing texture is filled with white so shaders sampling
                // _AOTex see no occlusion.
                Color[] colors = new Color[_normal.width * _normal.height];
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = Color.white;
                }
                _normal.SetPixels(colors);
                _normal.Apply();
            }


            RenderTexture.active = null;

            // Global names read by terrain shaders; the height scale comes from the terrain data,
            // so any elevation override is included.
            Shader.SetGlobalTexture("_AOTex", _normal);
            Shader.SetGlobalTexture("_TerrainHeightTex", resultTexture);
            Shader.SetGlobalFloat("_TerrainHeight", _terrain.terrainData.size.y);
        }

        /// <summary>
        /// Sizes are rounded to the nearest power of two, so a 1000-pixel result texture gives a
        /// 1024-pixel _normal. The texture is recreated only when that width changes.
        /// </summary>
        private void CalculateAmbientOcclusion(Texture texture, float strength = 2)
        {
            if (_normal == null || _normal.width != Mathf.ClosestPowerOfTwo(texture.width))
                _normal = new Texture2D(Mathf.ClosestPowerOfTwo(texture.width), Mathf.ClosestPowerOfTwo(texture.height), TextureFormat.ARGB32, false);

            // The mountain mask is the reference map remapped by the sharpen shader and then
            // blurred with the _baseMapBlur settings.
            var mountainMask = RenderTexture.GetTemporary(_normal.width, _normal.height);

            SharpenBlit.SetFloat("_Min", _baseMapRemapMin);
            SharpenBlit.SetFloat("_Max", _baseMapRemapMax);

            Graphics.Blit(_referenceMap, mountainMask, SharpenBlit);

            TerrainBlur.BlurMap(mountainMask, _baseMapBlur.iterations, _baseMapBlur.blurAmount, _baseMapBlur.downsize, _baseMapBlur.mode);

            // ReadPixels reads from the active render texture, so the current target is saved here
            // and restored afterwards.
            var saveRenderTexture = RenderTexture.active;

            var aoRT = RenderTexture.GetTemporary(_normal.width, _normal.height);

            TerrainDataMaterial.SetTexture("_Terrain", texture);
            TerrainDataMaterial.SetTexture("MountainMask", mountainMask);
            TerrainDataMaterial.SetFloat("_TerrainScale", _terrain.terrainData.size.y);
            TerrainDataMaterial.SetFloat("_NormalStrength", _normalStrength);
            TerrainDataMaterial.SetFloat("_AOStrength", _aoStrength);
            TerrainDataMaterial.SetFloat("_AODistance", _aoDistance);
            TerrainDataMaterial.SetFloat("_XSize", _normal.width);
            TerrainDataMaterial.SetFloat("_YSize", _normal.height);
            TerrainDataMaterial.SetFloat("_AOIterations", _aoIterations);
            TerrainDataMaterial.SetFloat("_NormalIterations", _normalIterations);

            // No source texture is given; the shader takes its inputs from the _Terrain and
            // MountainMask properties set above.
            Graphics.Blit(null, aoRT, TerrainDataMaterial);

            RenderTexture.active = aoRT;

            // Copies the GPU result into _normal, and Apply uploads it back to the GPU for
            // sampling.
            _normal.ReadPixels(new Rect(0, 0, _normal.width, _normal.height), 0, 0);
            _normal.Apply();


            // Both temporaries are released only after the readback has finished.
            RenderTexture.active = saveRenderTexture;
            RenderTexture.ReleaseTemporary(aoRT);
            RenderTexture.ReleaseTemporary(mountainMask);
        }

        /// <summary>
        /// Reuses the texture when it is already square at the requested size; otherwise it is
        /// released and a new ARGBFloat temporary is taken. For example, an existing 1024 texture
        /// with a request for 512 is released and replaced with 512x512. A non-null texture passed
        /// in must come from GetTemporary.
        /// </summary>
        public static void SetupRenderTexture(ref RenderTexture renderTexture, int mapResolution)
        {
            if (renderTexture != null)
            {
                if (renderTexture.width != mapResolution || renderTexture.height != mapResolution)
                {
                    RenderTexture.ReleaseTemporary(renderTexture);
                    renderTexture = null;
                }
            }

            if (renderTexture == null)
            {
                renderTexture = RenderTexture.GetTemporary(mapResolution, mapResolution, 0, RenderTextureFormat.ARGBFloat);
            }
        }

        void SetRenderer()
        {
            // A property block sets _MainTex on this renderer only, without changing the shared
            // material.
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            _renderer.GetPropertyBlock(block);

            block.SetTexture("_MainTex", _resultTexture);

            _renderer.SetPropertyBlock(block);
        }

        void SetTerrainData(Terrain terrain, RenderTexture buildRenderTexture, MapResolution resolution)
        {
            var data = terrain.terrainData;


            terrain.heightmapPixelError = 2.5f;

            // Creates terrain data when the terrain has none, naming it after the scene when the
            // scene is valid.
            if (data == null)
            {
                data = new TerrainData();
                data.name = gameObject.scene.IsValid() ? gameObject.scene.name : "Terrain";
                terrain.materialType = Terrain.MaterialType.BuiltInStandard;
                terrain.terrainData = data;
                data.thickness = 10;
            }

            // Resolution is set before size, and the collider gets the same data so collisions
            // match the heights.
            data.heightmapResolution = (int)resolution;
            data.size = new Vector3(_size.x, _elevationOverride > 0 ? _elevationOverride : _size.y, _size.z);

            TerrainCollider collider = GetComponent<TerrainCollider>();
            collider.terrainData = data;

            // Heights are sampled from the result texture at the heightmap resolution.
            float[,] floats = TerrainBuilderModifier.GetHeights(buildRenderTexture, data.heightmapResolution);

            float max = 0;
            for (int y = 0; y < floats.GetLength(0); y++)
            {
                for (int x = 0; x < floats.GetLength(1); x++)
                {
                    max = Mathf.Max(floats[y, x], max);
                }
            }

            // Scales by the highest sample so the peak reaches full terrain height; a max of 0.25
            // multiplies every height by 4. A max of zero skips the step and avoids dividing by
            // zero.
            if (_normalize && max > 0)
            {
                for (int y = 0; y < floats.GetLength(0); y++)
                {
                    for (int x = 0; x < floats.GetLength(1); x++)
                    {
                        floats[y, x] /= max;
                    }
                }
            }

            data.SetHeights(0, 0, floats);
            // Centres the terrain on x and z; a width of 1200 puts the corner at -600.
            terrain.transform.position = new Vector3(_size.x * -.5f, 0, _size.z * -.5f);
            terrain.materialType = Terrain.MaterialType.Custom;
        }

        /// <summary>
        /// A null material falls back to _defaultMaterial; when both are null the current template
        /// is kept.
        /// </summary>
        public void SetMaterial(Material material)
        {
            if (_terrain != null)
            {
                if (material != null || _defaultMaterial != null)
                {
                    _terrain.materialTemplate = material == null ? _defaultMaterial : material;
                }
            }
        }

        /// <summary>
        /// Inspector edits only mark the builder dirty while the component is enabled.
        /// </summary>
        void OnValidate()
        {
            if (enabled)
            {
                Rebuild();
            }
        }

        private List<ITerrainModifier> _modifiers = new List<ITerrainModifier>();

        /// <summary>
        /// GetComponents replaces the list's contents with this GameObject's modifier components.
        /// </summary>
        public void GetModifiers(List<ITerrainModifier> modifiers)
        {
            GetComponents<ITerrainModifier>(modifiers);
        }
        /// <summary>
        /// Refills the cached list and sets HideInHierarchy on each modifier. The cast requires
        /// every modifier to be a Unity object.
        /// </summary>
        public void TidyModifiers()
        {
            GetComponents(_modifiers);
            foreach (var modifier in _modifiers)
            {
                (modifier as UnityEngine.Object).hideFlags = HideFlags.HideInHierarchy;
            }
        }
    }

    /// <summary>
    /// Takes a temporary render texture in the constructor and releases it on Dispose; the implicit
    /// conversion lets the scope be passed wherever a RenderTexture is expected.
    /// </summary>
    public class RenderTextureScope : System.IDisposable
    {
        private bool disposedValue;
        private RenderTexture _renderTexture;
        public RenderTextureScope(RenderTexture exemplarTexture)
        {
            // Copies the exemplar's width, height, depth and format.
            _renderTexture = RenderTexture.GetTemporary(exemplarTexture.width, exemplarTexture.height, exemplarTexture.depth, exemplarTexture.format);
        }
        public RenderTextureScope(int width, int height)
        {
            _renderTexture = RenderTexture.GetTemporary(width, height);
        }
        public RenderTextureScope(int width, int height, int depthBuffer)
        {
            _renderTexture = RenderTexture.GetTemporary(width, height, depthBuffer);
        }
        public RenderTextureScope(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            _renderTexture = RenderTexture.GetTemporary(width, height, depthBuffer, format);
        }
        public RenderTextureScope(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            _renderTexture = RenderTexture.GetTemporary(width, height, depthBuffer, format, readWrite);
        }
        public RenderTextureScope(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            _renderTexture = RenderTexture.GetTemporary(width, height, depthBuffer, format, readWrite, antiAliasing);
        }

        public static implicit operator RenderTexture(RenderTextureScope renderTexture)
        {
            return renderTexture.texture;
        }

        public RenderTexture texture
        {
            get
            {
                return _renderTexture;
            }
        }

        /// <summary>
        /// disposedValue makes repeated Dispose calls release the texture only once, and only the
        /// disposing path releases it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_renderTexture != null)
                    {
                        RenderTexture.ReleaseTemporary(_renderTexture);
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
