using System.Collections.Generic;
using UnityEngine;

/// <summary>A quad tree over the XZ plane that files segments by their end points, so that touching segments find each other.</summary>
public static class QuadTree
{
    public interface ISegment
    {
        TreeLeaf Leaf1 { get; set; }
        TreeLeaf Leaf2 { get; set; }

        Vector3 GetPoint(int key);
    }

    /// <summary>The segments with an end point in this leaf; points[i] says which end (0 or 1) of segments[i].</summary>
    public class TreeLeaf
    {
        public readonly List<ISegment> segments = new List<ISegment>();
        public readonly List<int> points = new List<int>();
    }

    // The tree is split evenly down to maxDepth, so its leaves form a grid of 2^maxDepth by 2^maxDepth cells, made when first used.
    public class Tree
    {
        private const int MaxDepthLimit = 10;

        private readonly Rect _rect;
        private readonly int _size;
        private readonly Dictionary<int, TreeLeaf> _leaves = new Dictionary<int, TreeLeaf>();

        public Tree(int maxDepth, Rect rect)
        {
            _rect = rect;
            _size = 1 << Mathf.Clamp(maxDepth, 0, MaxDepthLimit);
        }

        // The smallest depth at which the items spread over the leaves leave at most itemsPerLeaf in each.
        public static int CalculateMaxDepth(int itemCount, int itemsPerLeaf)
        {
            int depth = 0;
            long capacity = Mathf.Max(1, itemsPerLeaf);
            while (capacity < itemCount && depth < MaxDepthLimit)
            {
                capacity *= 4;
                depth++;
            }

            return depth;
        }

        public static Rect BoundsToRect(Bounds bounds)
        {
            return new Rect(bounds.min.x, bounds.min.z, bounds.size.x, bounds.size.z);
        }

        public void InsertSegment(ISegment segment)
        {
            segment.Leaf1 = AddToLeaf(segment, 0);
            segment.Leaf2 = AddToLeaf(segment, 1);
        }

        private TreeLeaf AddToLeaf(ISegment segment, int key)
        {
            TreeLeaf leaf = GetLeaf(segment.GetPoint(key));
            leaf.segments.Add(segment);
            leaf.points.Add(key);
            return leaf;
        }

        private TreeLeaf GetLeaf(Vector3 point)
        {
            int column = CellIndex(point.x, _rect.xMin, _rect.width);
            int row = CellIndex(point.z, _rect.yMin, _rect.height);
            int key = row * _size + column;
            TreeLeaf leaf;
            if (!_leaves.TryGetValue(key, out leaf))
            {
                leaf = new TreeLeaf();
                _leaves.Add(key, leaf);
            }

            return leaf;
        }

        private int CellIndex(float value, float min, float length)
        {
            if (length <= 0f)
            {
                return 0;
            }

            return Mathf.Clamp(Mathf.FloorToInt((value - min) / length * _size), 0, _size - 1);
        }
    }
}
