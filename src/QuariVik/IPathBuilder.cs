using System.Collections.Generic;

namespace QuariVik {
    /// <summary>
    /// Builds the path of an Extrusion in place of its serialized path.
    /// </summary>
    public interface IPathBuilder {
        bool IsActive { get; }
        void BuildPath(bool closed, List<ExtrusionPathPoint> path);
    }
}
