/*
 * Sharpens the height map by passing a blurred and an unblurred copy of it through a hidden
 * unsharp shader, with the blur settings forwarded to TerrainBlur. If either material is missing
 * or blur iterations are zero, the texture is left unchanged.
 */
using UnityEngine;

namespace TerrainDesigner.Modifiers
{
	[ExecuteInEditMode]
	public class TerrainUnsharp : TerrainBuilderModifier 
	{
		private Material _unsharpMaterial;

        [SerializeField, Range(0.0f, 1.0f)]
		private float _unsharpAmount = 0.5f;

        [Header("Blur")]
        [SerializeField]
        private TerrainBlur.BlurMode _blurMode = TerrainBlur.BlurMode.Min;
        [SerializeField, Range(0, 5)]
        private int _blurIterations = 1;
        [SerializeField, Range(0, 4)]
        private int _blurDownSample = 2;
        [SerializeField]
        private float _blurOffset = 1;

        public Material UnsharpMaterial
		{
			get
			{
				// Created on first access and reused afterwards.
				if(_unsharpMaterial == null)
				{
					_unsharpMaterial = new Material( Shader.Find("Hidden/UnsharpShader"));
				}
				return _unsharpMaterial;
			}
		}

		public override void ModifyTerrain (ITerrainBuilder builder, RenderTexture targetRenderTexture)
		{
			UnsharpMap(targetRenderTexture, _blurIterations, _blurOffset, _blurDownSample, _blurMode);
		}

		private void UnsharpMap(RenderTexture targetRenderTexture, int blurIterations, float blurOffset, int downSample, TerrainBlur.BlurMode mode)
		{
			if (UnsharpMaterial != null && TerrainBlur.BlurMaterial != null && blurIterations > 0)
			{
				// This copy is the one blurred in place; the inner scope keeps the unblurred
				// target, bound as _OpTex, and the blurred copy is blitted through the material
				// into the target.
				using (RenderTextureScope originalRenderTexture = new RenderTextureScope(targetRenderTexture))
				{
					Graphics.Blit (targetRenderTexture, originalRenderTexture);

					TerrainBlur.BlurMap(originalRenderTexture, blurIterations, blurOffset, downSample, mode);

					using (RenderTextureScope blurRenderTexture = new RenderTextureScope(targetRenderTexture))
					{
						Graphics.Blit(targetRenderTexture, blurRenderTexture);

						UnsharpMaterial.SetTexture ("_OpTex", blurRenderTexture);
						UnsharpMaterial.SetFloat ("_Amount", _unsharpAmount);

						Graphics.Blit(originalRenderTexture, targetRenderTexture, UnsharpMaterial);
					}
				}
			}
		}
	}
}
