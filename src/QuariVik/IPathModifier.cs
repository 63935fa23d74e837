using System.Collections.Generic;

namespace QuariVik {
    /// <summary>
    /// Changes the path of an Extrusion after it is built.
    /// </summary>
    public interface IPathModifier {
        bool IsActive { get; }
        void ModifyPath(bool closed, List<ExtrusionPathPoint> path);
    }
}
