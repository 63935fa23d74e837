/*
 * A UI graphic that draws one flat hexagon textured from a region of a decal atlas. When a
 * CellManager exists, the hexagon is scaled to the map's on-screen size. Setting Decal or
 * IsHighway marks vertices and material dirty, so Unity rebuilds the shape through OnPopulateMesh.
 * The highway flag travels to the shader in the second UV channel as (1,1) or (0,0).
 */
namespace UnityEngine.UI.Extensions
{
	[AddComponentMenu("UI/Extensions/UIRoadRenderer")]
	public class UIRoadRenderer : MaskableGraphic
	{
		[SerializeField] private BBDecalBase m_Decal;
		[SerializeField] private bool m_IsHighway;
		/// <summary>
		/// Multiplied by 15 * 0.5 to give the corner distance before map scaling.
		/// </summary>
		[SerializeField] private float _radius = 2;
		/// <summary>
		/// Shrinks the sampled UV hexagon: 0.9 samples 90% of half the region's width.
		/// </summary>
		[SerializeField] private float _uvFudge = 0.9f;

		public override Texture mainTexture {
			// Falls back to the white texture, but OnPopulateMesh still draws nothing when the
			// decal or its data is null.
			get { return m_Decal == null || m_Decal.DecalData == null ? s_WhiteTexture : m_Decal.DecalData.atlas; }
		}

		/// <summary>
		/// Gets or sets the decal.
		/// </summary>
		public BBDecalBase Decal {
			get { return m_Decal; }
			set {
				if (m_Decal == value) {
					return;
				}

				m_Decal = value;
				SetVerticesDirty();
				SetMaterialDirty();
			}
		}

		public bool IsHighway {
			get { return m_IsHighway; }
			set {
				if (m_IsHighway == value) {
					return;
				}

				m_IsHighway = value;
				SetVerticesDirty();
				SetMaterialDirty();
			}
		}

		/// <summary>
		/// On populate mesh. Used to render the decal vertices.
		/// </summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			//cache transform
			RectTransform parent = transform.parent as RectTransform;

			//ensure texture is valid otherwise return
			var activeTexture = this.mainTexture;
			vh.Clear();
			if (activeTexture == null || m_Decal == null || m_Decal.DecalData == null) {
				Debug.LogWarning("Null decal found in road renderer", gameObject);
				return;
			}

			var color = this.color; // cache this here because its computed property
			// There are 60 degrees between neighbouring corners.
			float vertAngle = 2 * Mathf.PI / 6;

			Vector2 point;

			float sizeX = m_Decal.DecalData.region.size.x / 2 * _uvFudge;
			Vector2 uv = m_IsHighway ? Vector2.one : Vector2.zero;

			// Example: a _radius of 2 gives 2 * 15 * 0.5 = 15 local units.
			float localHeight = _radius * 15f * 0.5f;

			// Converts map units to the parent's scale. Example: 15 / 300 map height * 600 parent
			// height gives 30.
			if (SingletonBehaviour<CellManager>.HasInstance) {
				localHeight /= CellManager.Instance.WorldpaceMapDimensions.y;
				localHeight *= parent.GetLocalHeight();
			}

			// Corner 0 sits at the top (0,1) and the rest go clockwise, giving a pointy-top
			// hexagon. The UVs repeat the same shape around the atlas region's centre, using sizeX
			// on both axes.
			for (int i = 0; i < 6; i++) {
				point = new Vector2(Mathf.Sin (i * vertAngle), Mathf.Cos (i * vertAngle));
				vh.AddVert((Vector3)(point * localHeight), color, m_Decal.DecalData.region.center + (point * sizeX), uv, Vector3.back, new Vector4(1f, 0, 0, 0));
			}

			// Four triangles fanning out from corner 0 cover the whole hexagon.
			vh.AddTriangle (0, 1, 2);
			vh.AddTriangle (2, 3, 0);
			vh.AddTriangle (3, 4, 0);
			vh.AddTriangle (4, 5, 0);
		}
	}
}
