/*
 * Serializable data for one path point: a position, an up axis, a two-dimensional scale and a
 * color. Constructors that omit these default the up axis to world up, the scale to one and the
 * color to white.
 */
using System;
using UnityEngine;

namespace QuariVik {
    [Serializable]
    public class ExtrusionPathPoint {
        public Vector3 position;
        public Vector3 upAxis;
        public Vector2 scale = Vector3.one;
        public Color color = Color.white;

        public ExtrusionPathPoint(float x, float y, float z) {
            this.position = new Vector3(x, y, z);
            this.upAxis = Vector3.up;
            this.scale = Vector3.one;
            this.color = Color.white;
        }

        public ExtrusionPathPoint(Vector3 position) {
            this.position = position;
            this.upAxis = Vector3.up;
            this.scale = Vector3.one;
            this.color = Color.white;
        }

        /// <summary>
        /// The Vector3 scale argument is converted to the Vector2 field, so its z component is
        /// dropped.
        /// </summary>
        public ExtrusionPathPoint(Vector3 position, Vector3 scale, Vector3 upAxis, Color color) {
            this.position = position;
            this.upAxis = upAxis;
            this.scale = scale;
            this.color = color;
        }

        /// <summary>
        /// Vector3, Vector2 and Color are structs, so this copy is independent of the source point.
        /// </summary>
        public ExtrusionPathPoint(ExtrusionPathPoint point) {
            this.position = point.position;
            this.upAxis = point.upAxis;
            this.scale = point.scale;
            this.color = point.color;
        }
    }
}
