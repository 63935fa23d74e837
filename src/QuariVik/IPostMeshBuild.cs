using UnityEngine;
using UnityEngine.EventSystems;

namespace QuariVik {
    /// <summary>
    /// Told (through ExecuteEvents) when a mesh builder on the same object has built its mesh.
    /// </summary>
    public interface IPostMeshBuild : IEventSystemHandler {
        void OnPostMeshBuild(Mesh mesh);
    }
}
