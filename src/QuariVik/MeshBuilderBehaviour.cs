/*
 * Abstract base for components that own a Mesh built by BuildMesh. ValidateMesh supplies a mesh
 * named from Type and the instance ID, and OnMeshBuilt notifies listeners.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuariVik {
    [AddComponentMenu("")]
    public abstract class MeshBuilderBehaviour : MonoBehaviour {

        [SerializeField]
        protected Mesh _mesh;

        public Mesh Mesh { get { return _mesh; } }

        public abstract string Type { get; }

        public abstract void BuildMesh();

        protected void OnMeshBuilt(Mesh mesh) {
            // Only IPostMeshBuild handlers on this GameObject receive the call, and they get no
            // event data.
            ExecuteEvents.Execute<IPostMeshBuild>(this.gameObject, null, delegate(IPostMeshBuild x, BaseEventData y) { x.OnPostMeshBuild(mesh); });
        }

        protected bool ValidateMesh() {
            string name = string.Format("{0}.{1}", this.Type, GetInstanceID().ToString());
            // A mesh named with a different instance ID, as after copying this component, is
            // replaced rather than shared.
            if(_mesh == null || _mesh.name != name) {
                _mesh = new Mesh();
                _mesh.name = name;
            }
            return _mesh != null;
        }
    }
}
