// Stand-in for as3delaunay's Delaunay.KruskalType: which spanning tree Voronoi.SpanningTree builds.
namespace Delaunay
{
    public enum KruskalType
    {
        MINIMUM,
        MAXIMUM
    }
}
