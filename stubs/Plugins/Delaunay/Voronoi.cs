// Stand-in for as3delaunay's Delaunay.Voronoi: the Delaunay triangulation of the sites (Bowyer-Watson) and Kruskal spanning trees over its edges.
using System;
using System.Collections.Generic;
using Delaunay.Geo;
using UnityEngine;

namespace Delaunay
{
    public sealed class Voronoi
    {
        private sealed class Triangle
        {
            public readonly int a, b, c;
            public readonly double cx, cy, r2;

            public Triangle(int a, int b, int c, double[] x, double[] y)
            {
                this.a = a;
                this.b = b;
                this.c = c;
                double d = 2 * (x[a] * (y[b] - y[c]) + x[b] * (y[c] - y[a]) + x[c] * (y[a] - y[b]));
                if (Math.Abs(d) < 1e-12)
                {
                    cx = (x[a] + x[b] + x[c]) / 3;
                    cy = (y[a] + y[b] + y[c]) / 3;
                    r2 = double.MaxValue;
                    return;
                }
                double sa = x[a] * x[a] + y[a] * y[a], sb = x[b] * x[b] + y[b] * y[b], sc = x[c] * x[c] + y[c] * y[c];
                cx = (sa * (y[b] - y[c]) + sb * (y[c] - y[a]) + sc * (y[a] - y[b])) / d;
                cy = (sa * (x[c] - x[b]) + sb * (x[a] - x[c]) + sc * (x[b] - x[a])) / d;
                r2 = (x[a] - cx) * (x[a] - cx) + (y[a] - cy) * (y[a] - cy);
            }
        }

        private readonly List<Vector2> _sites = new List<Vector2>();
        private readonly List<(int a, int b)> _edges = new List<(int, int)>();

        public Voronoi(List<Vector2> points, List<uint> colors, Rect plotBounds)
        {
            foreach (Vector2 p in points)
            {
                if (!_sites.Contains(p))
                {
                    _sites.Add(p);
                }
            }
            Triangulate();
        }

        public List<LineSegment> SpanningTree(KruskalType type = KruskalType.MINIMUM) => SpanningTree(null, type);

        // Kruskal over the Delaunay edges; an edge for which `exclude` answers true is left out.
        public List<LineSegment> SpanningTree(Func<LineSegment, bool> exclude, KruskalType type)
        {
            var candidates = new List<(LineSegment segment, int a, int b, float length)>();
            foreach (var (a, b) in _edges)
            {
                var segment = new LineSegment(_sites[a], _sites[b]);
                if (exclude == null || !exclude(segment))
                {
                    candidates.Add((segment, a, b, Vector2.Distance(_sites[a], _sites[b])));
                }
            }
            candidates.Sort((l, r) => type == KruskalType.MINIMUM ? l.length.CompareTo(r.length) : r.length.CompareTo(l.length));

            int[] parent = new int[_sites.Count];
            for (int i = 0; i < parent.Length; i++)
            {
                parent[i] = i;
            }
            int Find(int i)
            {
                while (parent[i] != i)
                {
                    i = parent[i] = parent[parent[i]];
                }
                return i;
            }

            var tree = new List<LineSegment>();
            foreach (var edge in candidates)
            {
                int ra = Find(edge.a), rb = Find(edge.b);
                if (ra != rb)
                {
                    parent[ra] = rb;
                    tree.Add(edge.segment);
                }
            }
            return tree;
        }

        private void Triangulate()
        {
            int n = _sites.Count;
            if (n < 2)
            {
                return;
            }

            // sites first, then three far-away vertices of a triangle enclosing them all
            double[] x = new double[n + 3], y = new double[n + 3];
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                x[i] = _sites[i].x;
                y[i] = _sites[i].y;
                minX = Math.Min(minX, x[i]);
                minY = Math.Min(minY, y[i]);
                maxX = Math.Max(maxX, x[i]);
                maxY = Math.Max(maxY, y[i]);
            }
            double size = Math.Max(maxX - minX, maxY - minY) + 1, midX = (minX + maxX) / 2, midY = (minY + maxY) / 2;
            x[n] = midX - 1000 * size; y[n] = midY - 1000 * size;
            x[n + 1] = midX + 1000 * size; y[n + 1] = midY - 1000 * size;
            x[n + 2] = midX; y[n + 2] = midY + 1000 * size;

            var triangles = new List<Triangle> { new Triangle(n, n + 1, n + 2, x, y) };
            var boundary = new List<(int, int)>();
            for (int i = 0; i < n; i++)
            {
                // remove the triangles whose circumcircle holds the site and fill the hole with a fan around it
                boundary.Clear();
                for (int t = triangles.Count - 1; t >= 0; t--)
                {
                    Triangle tri = triangles[t];
                    double dx = x[i] - tri.cx, dy = y[i] - tri.cy;
                    if (dx * dx + dy * dy < tri.r2)
                    {
                        ToggleEdge(boundary, tri.a, tri.b);
                        ToggleEdge(boundary, tri.b, tri.c);
                        ToggleEdge(boundary, tri.c, tri.a);
                        triangles.RemoveAt(t);
                    }
                }
                foreach (var (a, b) in boundary)
                {
                    triangles.Add(new Triangle(a, b, i, x, y));
                }
            }

            var seen = new HashSet<(int, int)>();
            foreach (Triangle tri in triangles)
            {
                AddEdge(seen, tri.a, tri.b, n);
                AddEdge(seen, tri.b, tri.c, n);
                AddEdge(seen, tri.c, tri.a, n);
            }
        }

        // an edge shared by two removed triangles is inside the hole, so it cancels out
        private static void ToggleEdge(List<(int, int)> edges, int a, int b)
        {
            int index = edges.FindIndex(e => (e.Item1 == a && e.Item2 == b) || (e.Item1 == b && e.Item2 == a));
            if (index >= 0)
            {
                edges.RemoveAt(index);
            }
            else
            {
                edges.Add((a, b));
            }
        }

        private void AddEdge(HashSet<(int, int)> seen, int a, int b, int siteCount)
        {
            if (a < siteCount && b < siteCount && seen.Add((Math.Min(a, b), Math.Max(a, b))))
            {
                _edges.Add((Math.Min(a, b), Math.Max(a, b)));
            }
        }
    }
}
