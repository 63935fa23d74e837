using System.Collections.Generic;

namespace QuariVik {
    /// <summary>
    /// Changes the profile of an Extrusion after it is built.
    /// </summary>
    public interface IProfileModifier {
        bool IsActive { get; }
        void ModifyProfile(bool closed, List<ExtrusionProfilePoint> profile);
    }
}
