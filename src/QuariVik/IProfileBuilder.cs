using System.Collections.Generic;

namespace QuariVik {
    /// <summary>
    /// Builds the profile of an Extrusion in place of its serialized profile.
    /// </summary>
    public interface IProfileBuilder {
        bool IsActive { get; }
        void BuildProfile(bool closed, List<ExtrusionProfilePoint> profile);
    }
}
