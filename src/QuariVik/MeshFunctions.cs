using System.Collections.Generic;
using UnityEngine;

namespace QuariVik {
    /// <summary>
    /// Mesh building helpers.
    /// </summary>
    public static class MeshFunctions {

        /// <summary>
        /// Fills a polygon with a triangle fan around the vertex ctr. The polygon's vertices are the indices
        /// start, start + stride, ... below start + span. Faces is cleared first.
        /// </summary>
        public static void Triangles(Vector3[] vertices, int start, int span, int stride, int ctr, List<int> faces) {
            faces.Clear();
            int end = Mathf.Min(start + span, vertices.Length);
            for(int i = start; i + stride < end; i += stride) {
                int next = i + stride;
                if(i == ctr || next == ctr)
                    continue;
                faces.Add(ctr);
                faces.Add(i);
                faces.Add(next);
            }
        }
    }
}
