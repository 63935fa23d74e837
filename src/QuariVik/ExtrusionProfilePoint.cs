/*
 * Serializable data for one two-dimensional profile point: a position and a color that defaults to
 * white unless one is given.
 */
using System;
using UnityEngine;

namespace QuariVik {
    [Serializable]
    public class ExtrusionProfilePoint {

        public Vector2 position;
        public Color color;

        public ExtrusionProfilePoint(float x, float y) {
            this.position = new Vector2(x, y);
            this.color = Color.white;
        }

        public ExtrusionProfilePoint(Vector2 position) {
            this.position = position;
            this.color = Color.white;
        }

        public ExtrusionProfilePoint(Vector2 position, Color color) {
            this.position = position;
            this.color = color;
        }

        public ExtrusionProfilePoint(ExtrusionProfilePoint point) {
            this.position = point.position;
            this.color = point.color;
        }

        /// <summary>
        /// Snaps each coordinate to the nearest multiple of value. For example, with value 0.25, x
        /// = 0.37 gives 0.37 / 0.25 = 1.48, which rounds to 1, so x becomes 0.25.
        /// </summary>
        public void Quantize(float value) {
            this.position.x = Mathf.Round(this.position.x / value) * value;
            this.position.y = Mathf.Round(this.position.y / value) * value;
        }
    }
}
