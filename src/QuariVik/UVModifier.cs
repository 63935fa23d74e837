/*
 * Builds a UV set for a mesh after it has been built, as an IPostMeshBuild. It takes two chosen
 * components of each vertex position, divides them by the scale, rotates them about Z and adds the
 * offset. The result goes into one of UV channels 1 to 4. If the flag is set, it also replaces
 * every tangent with a fixed value.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuariVik {
	/**
	 * This script provides post-build mesh modification for mesh builders by writing UV
	 * channels on a mesh after it has been built. This is useful for remapping UVs after a
	 * mesh has been created.
	 **/
	public class UVModifier : MonoBehaviour, IPostMeshBuild {

		//-------------------------------------------------------
		// Properties.
		//-------------------------------------------------------
		[SerializeField]
		private Axis _uDirection;

		/// <summary>
		/// Angle in degrees about Z, applied to the scaled coordinates before the offset is added.
		/// </summary>
		[SerializeField]
		[Range(-180.0f, 180.0f)]
		private float _rotation;

		/// <summary>
		/// When set, every tangent becomes (1,0,0,1), whatever the mesh geometry.
		/// </summary>
		[SerializeField]
		private bool _setTangents;

		[SerializeField]
		private Axis _vDirection = Axis.Y;

		/// <summary>
		/// Values 1 to 4 match the switch below. Any other value logs an error and leaves the mesh
		/// UVs unchanged, though tangents are still written.
		/// </summary>
		[SerializeField]
		[Range(1, 4)]
		private int _uvChannel = 2;

		[SerializeField]
		private Vector2 _scale = Vector2.one;

		[SerializeField]
		private Vector2 _offset = Vector2.zero;

		//-------------------------------------------------------
		// Ctor.
		//-------------------------------------------------------
		public UVModifier() {

		}

		//-------------------------------------------------------
		// Getters/Setters.
		//-------------------------------------------------------
		public Vector2 Scale {
			get {
				return _scale;
			}
			set {
				_scale = value;
			}
		}

		//-------------------------------------------------------
		// Virtual Methods
		//-------------------------------------------------------

		#region Overrides
		void OnEnable() {
		}

		/**
		 * Write the UV channels to a mesh.
		 **/
		public void OnPostMeshBuild(Mesh mesh) {
			Vector3[] vertexList = mesh.vertices;
			Vector2[] uvList = new Vector2[vertexList.Length];
			// The Axis values are used as Vector3 component indices, so they must be 0 to 2.
			int uindex = (int)_uDirection;
			int vindex = (int)_vDirection;
			Quaternion rotation = Quaternion.Euler(0, 0, _rotation);
			for (int i = 0; i < vertexList.Length; i++) {
				// For example, vertex (2,4,0) with U on X, V on Y, scale (2,2), rotation 0 and
				// offset (0.5,0) gives (1,2)+(0.5,0) = (1.5,2). A zero scale component yields
				// infinite or NaN UVs.
				uvList[i] = (Vector2)(rotation * new Vector2(vertexList[i][uindex] / _scale.x, vertexList[i][vindex] / _scale.y)) + _offset;
			}
			switch (_uvChannel) {
				case 1:
					mesh.uv = uvList;
					break;
				case 2:
					mesh.uv2 = uvList;
					break;
				case 3:
					mesh.uv3 = uvList;
					break;
				case 4:
					mesh.uv4 = uvList;
					break;
				default:
					Debug.LogError("UV Channel out of range");
					break;
			}
			if (_setTangents) {
				Vector4[] tangents = new Vector4[vertexList.Length];
				for (int i = 0; i < tangents.Length; i++) {
					tangents[i] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
				}
				mesh.tangents = tangents;
			}
		}
		#endregion
	}
}
