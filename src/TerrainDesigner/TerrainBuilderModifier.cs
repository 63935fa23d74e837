/*
 * Provides the base for components that alter terrain through an ITerrainBuilder found on the same
 * GameObject. Enabling or disabling a modifier asks that builder to update its modifiers.
 * Subclasses implement ModifyTerrain to write into a render texture. The static helpers move a
 * square height array into a render texture and back, and SmartDestroy frees the temporary
 * textures in both play and edit mode.
 */
namespace TerrainDesigner
{
    using UnityEngine;

    [System.Serializable]
    public abstract class TerrainBuilderModifier : MonoBehaviour, ITerrainModifier
    {
        private ITerrainBuilder _builder;
        /// <summary>
        /// Looked up lazily and cached, so the first access runs GetComponent and later accesses
        /// reuse the result.
        /// </summary>
        public ITerrainBuilder Builder { get { if (this._builder == null) { this._builder = this.GetComponent<ITerrainBuilder>(); } return this._builder; } }

        /// <summary>
        /// Uses activeSelf, so only this GameObject's own active flag is checked, together with the
        /// component's enabled flag.
        /// </summary>
        public bool IsEnabled { get { return gameObject.activeSelf && enabled; } }
        protected virtual void OnEnable()
        {
            this.Builder.UpdateModifiers();
        }

        protected virtual void OnDisable()
        {
            this.Builder.UpdateModifiers();
        }

        protected virtual void OnValidate()
        {

        }

        public abstract void ModifyTerrain(ITerrainBuilder builder, RenderTexture targetRenderTexture);

        public static void SetHeights(RenderTexture targetRenderTexture, int resolution, float[,] heights)
        {   
            Texture2D tempTexture = new Texture2D(resolution, resolution, TextureFormat.RGBAHalf, false);
            Color[] colorMap = new Color[resolution * resolution];

            for (int i = 0; i < colorMap.Length; i++)
            {
                // The flat index is split into row and column, so with resolution 4, i = 6 fills
                // from heights[1, 2].
                colorMap[i].b = colorMap[i].g = colorMap[i].r = Mathf.Abs(heights[i / resolution, i % resolution]);
            }

            tempTexture.SetPixels(colorMap);
            tempTexture.Apply();

            Graphics.Blit(tempTexture, targetRenderTexture);

            SmartDestroy(tempTexture);
        }

        public static float[,] GetHeights(RenderTexture targetRenderTexture, int resolution)
        {
            float[,] heights = new float[resolution, resolution];

            using (var scope = new RenderTextureScope(resolution, resolution, 0, RenderTextureFormat.ARGBHalf))
            {
                Graphics.Blit(targetRenderTexture, scope);

                Texture2D tempTexture = new Texture2D(resolution, resolution, TextureFormat.RGBAHalf, false);

                // Read our render texture into our temp texture2d
                RenderTexture.active = scope;
                tempTexture.ReadPixels(new Rect(0, 0, resolution, resolution), 0, 0);
                tempTexture.Apply();

                // Generate our height map and get our colors.
                Color[] colorMap = tempTexture.GetPixels();

                for (int i = 0; i < colorMap.Length; i++)
                {
                    // Only the red channel is read back, matching the red channel that SetHeights
                    // fills.
                    heights[i / resolution, i % resolution] = colorMap[i].r;
                }

                SmartDestroy(tempTexture);
            }

            return heights;
        }

        public static void SmartDestroy(Object obj)
        {
            // Destroy is deferred and meant for play mode. In edit mode DestroyImmediate is used
            // instead.
            if (Application.isPlaying)
            {
                Destroy(obj);
            }
            else
            {
                DestroyImmediate(obj);
            }
        }
    }
}
