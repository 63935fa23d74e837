/*
 * Displaces an extrusion path's points and rescales them using layered Perlin noise sampled at
 * each point's own position. ModifyPath walks the points once: averaged unsigned noise picks a
 * scale between the min and max scales, and signed per-axis noise offsets the position. On open
 * paths, start and end multipliers weight the ends. Both noise helpers sum octaves at doubling
 * periods with halving weight. The property setters mark the mesh dirty, and enabling or disabling
 * the component marks the builder's path modifiers dirty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuariVik {
    public class PerlinNoisePathModifier : ExtrusionBehaviour, IPathModifier {

        /// <summary>
        /// Per-axis weight on the position offset; its x and y also mask the scale change.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_variation")]
        private Vector3 _affectAxes = Vector3.one;

        [SerializeField]
        private Vector3 _perlinPeriod = Vector3.one;

        [SerializeField]
        private float _multiplyStart = 1;

        [SerializeField]
        private float _multiplyEnd = 1;

        [SerializeField, MinValue(0f)]
        private float _affectPosition = 1f;

        [SerializeField, MinValue(0f)]
        private float _affectScale = 1;

        [SerializeField, MinValue(0f)]
        private float _minScale = 1;

        [SerializeField, MinValue(0f)]
        private float _maxScale = 1;

        /// <summary>
        /// A fractional count adds a partial final layer. For example, 2.5 gives layers at scale 1,
        /// 2 and 4, weighted 1, 1/2 and 0.5/4.
        /// </summary>
        [SerializeField, Range(1, 10)]
        private float _octaves = 2;

        [SerializeField]
        private float _seed = 1234;

        public Vector3 PerlinPeriod {
            get { return _perlinPeriod; }
            set { _perlinPeriod = value; Builder.DirtyMesh(); }
        }

        public float AffectPosition {
            get { return _affectPosition; }
            set { _affectPosition = value; Builder.DirtyMesh(); }
        }

        public float AffectScale {
            get { return _affectScale; }
            set { _affectScale = value; Builder.DirtyMesh(); }
        }

        public float MinScale {
            get { return _minScale; }
            set { _minScale = value; Builder.DirtyMesh(); }
        }

        public float MaxScale {
            get { return _maxScale; }
            set { _maxScale = value; Builder.DirtyMesh(); }
        }

        public float Seed {
            get { return _seed; }
            set { _seed = value; Builder.DirtyMesh(); }
        }

        protected override void OnEnable() {
            Builder.DirtyPathModifiers();
            base.OnEnable();
        }

        protected override void OnDisable() {
            Builder.DirtyPathModifiers();
            base.OnDisable();
        }

        public void ModifyPath(bool closed, List<ExtrusionPathPoint> path) {

            if(path.Count < 2) {
                return;
            }

            // A closed path's duplicated end point is dropped, and a copy of the first point is
            // re-added after modification so the loop still closes exactly. That copy is appended
            // even when no duplicate was removed.
            if(closed && path[0].position == path[path.Count - 1].position) {
                path.RemoveAt(path.Count - 1);
            }

            // Only the first two indices get the start multiplier, and only the last index gets
            // the end multiplier. For example, with 5 points, indices 0 and 1 take _multiplyStart,
            // index 4 takes _multiplyEnd, and 2 and 3 take 1. Closed paths keep 1 throughout.
            float pathCountForDivide = path.Count - 2;
            float multiplyByPoint = 1;

            for(int i = 0; i < path.Count; i++) {

                if(closed == false) {
                    multiplyByPoint = i < 2 ? _multiplyStart : i > pathCountForDivide ? _multiplyEnd : 1;
                }

                if(_minScale > 0 || _maxScale > 0) {
                    // Noise of roughly 0..1, times the multiplier, interpolates unclamped between
                    // min and max scale, so a multiplier above 1 can extrapolate past _maxScale.
                    Vector2 random = Vector2.Scale((Vector2)_affectAxes, (Vector2)(Vector3.one * Mathf.LerpUnclamped(_minScale, _maxScale, PerlinNoiseClamped(path[i].position) * multiplyByPoint)));
                    // _affectScale blends from no change (one) toward the noisy target, which then
                    // multiplies the point's existing scale.
                    path[i].scale = Vector2.Scale(path[i].scale, Vector2.LerpUnclamped(Vector2.one, random, _affectScale));

                }

                if(_affectPosition > 0) {
                    // The offset is signed noise per axis, masked by _affectAxes and faded in by
                    // _affectPosition.
                    path[i].position += Vector3.LerpUnclamped(Vector3.zero, Vector3.Scale(_affectAxes, PerlinNoise(path[i].position) * multiplyByPoint), _affectPosition);
                }
            }

            if(closed) {
                path.Add(new ExtrusionPathPoint(path[0]));
            }
        }

        /// <summary>
        /// Unlike the clamped variant, the weighted sum is divided by the final scale, so more
        /// octaves shrink the overall offset.
        /// </summary>
        private Vector3 PerlinNoise(Vector3 input) {

            float loop = _octaves;

            Vector3 noise = Vector3.zero;
            float scale = 1;

            do {
                noise += PerlinNoise(input, scale) / (scale);
                scale *= 2;
                loop--;
            }
            while(loop > 1);

            if(loop > 0) {
                noise += PerlinNoise(input, scale) * loop / (scale);
            }

            return noise / scale;
        }

        private float PerlinNoiseClamped(Vector3 input) {

            float loop = _octaves;

            float noise = 0;
            float scale = 1;

            do {
                noise += PerlinNoiseClamped(input, scale) / (scale);
                scale *= 2;
                loop--;
            }
            while(loop > 1);

            if(loop > 0) {
                noise += PerlinNoiseClamped(input, scale) * loop / (scale);
            }

            return noise;
        }

        private Vector3 PerlinNoise(Vector3 input, float scale) {

            // Each component samples 2D noise on a different coordinate pair, adding the seed to
            // one and subtracting it from the other. The result is remapped from 0..1 to -1..1.
            float x = Mathf.PerlinNoise((input.z / (_perlinPeriod.x * scale) + _seed), (input.y / (_perlinPeriod.x * scale) - _seed)) * 2 - 1;
            float y = Mathf.PerlinNoise((input.x / (_perlinPeriod.y * scale) + _seed), (input.z / (_perlinPeriod.y * scale) - _seed)) * 2 - 1;
            float z = Mathf.PerlinNoise((input.y / (_perlinPeriod.z * scale) + _seed), (input.x / (_perlinPeriod.z * scale) - _seed)) * 2 - 1;

            return new Vector3(x, y, z);
        }

        private float PerlinNoiseClamped(Vector3 input, float scale) {

            float x = Mathf.PerlinNoise((input.z / (_perlinPeriod.x * scale) + _seed), (input.y / (_perlinPeriod.x * scale) - _seed));
            float y = Mathf.PerlinNoise((input.x / (_perlinPeriod.y * scale) + _seed), (input.z / (_perlinPeriod.y * scale) - _seed));
            float z = Mathf.PerlinNoise((input.y / (_perlinPeriod.z * scale) + _seed), (input.x / (_perlinPeriod.z * scale) - _seed));

            // The three unsigned samples are averaged, keeping the result near 0..1.
            return (x + y + z) / 3;
        }
    }
}
