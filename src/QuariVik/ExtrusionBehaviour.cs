/*
 * Base component for modifiers that sit beside an Extrusion on the same GameObject; enabling or
 * disabling one, in edit mode as well, marks that Extrusion's mesh dirty.
 */
using UnityEngine;
using UnityEngine.Events;

namespace QuariVik {
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class ExtrusionBehaviour : MonoBehaviour {

		private Extrusion _builder;

		public Extrusion Builder {
			get {
				if(_builder == null)
					_builder = GetComponent<Extrusion>();
				return _builder;
			}
		}

		public virtual bool IsActive { get { return enabled; } }

		protected virtual void OnEnable() {
			Builder.DirtyMesh();
		}

		protected virtual void OnDisable() {
			Builder.DirtyMesh();
		}

	}
}
