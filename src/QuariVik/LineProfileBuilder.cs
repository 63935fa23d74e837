using System.Collections.Generic;
using UnityEngine;

namespace QuariVik {
    /// <summary>
    /// Builds a flat, straight profile of the given width, centered on the path.
    /// </summary>
    public class LineProfileBuilder : ExtrusionBehaviour, IProfileBuilder {

        [SerializeField, MinValue(0f)]
        private float _width = 1f;

        public float Width {
            get { return _width; }
            set { _width = value; Builder.DirtyMesh(); }
        }

        public void BuildProfile(bool closed, List<ExtrusionProfilePoint> profile) {
            profile.Add(new ExtrusionProfilePoint(-_width * 0.5f, 0f));
            profile.Add(new ExtrusionProfilePoint(_width * 0.5f, 0f));
        }
    }
}
