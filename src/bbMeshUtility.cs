/*
 * Geometry helpers for Unity meshes. SolveTangents fills a mesh's tangent array from its
 * positions, UVs and normals. GetDistanceFromMesh finds the point on a mesh's surface nearest to a
 * query point. The distance search visits every triangle, solves the closest-point problem in that
 * triangle's own parameter space and keeps the smallest squared distance; only after the loop does
 * it interpolate normal and UVs for the winning triangle into a MeshHitPoint. The world-space
 * overload converts the point to mesh-local space first, so every result is in local units.
 */
using UnityEngine;
using System;

public class bbMeshUtility
{

    /// <summary>
    /// Result of a closest-point query; its fields are in mesh-local space.
    /// </summary>
    [Serializable]
    public class MeshHitPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Vector3 triangleNormal;
        public Vector3 barycentricCoordinate;
        public Vector2 uv;
        public Vector2 uv2;
        /// <summary>
        /// Holds the first index into the triangles array during the search and the triangle number
        /// once the search ends.
        /// </summary>
        public int triangleIndex;
        public float distance;
        public Color colour;
    }

	/// <summary>
	/// Solves mesh tangents prior to unity 4.3
	/// </summary>
	public static void SolveTangents(Mesh mesh)
	{
		// The mesh needs uv and normals arrays with one entry per vertex, since both are indexed
		// by vertex below.
		int triangleCount = mesh.triangles.Length/3;
		int vertexCount = mesh.vertices.Length;

		Vector3[] tan1 = new Vector3[vertexCount];
		Vector3[] tan2 = new Vector3[vertexCount];
		Vector4[] tangents = new Vector4[vertexCount];

		for (long i = 0; i < triangleCount * 3; i+=3)
		{
			long i1 = mesh.triangles[i + 0];
			long i2 = mesh.triangles[i + 1];
			long i3 = mesh.triangles[i + 2];

			Vector3 p1 = mesh.vertices[i1]; 
			Vector3 p2 = mesh.vertices[i2]; 
			Vector3 p3 = mesh.vertices[i3]; 

			Vector2 w1 = mesh.uv[i1];
			Vector2 w2 = mesh.uv[i2];
			Vector2 w3 = mesh.uv[i3];

			float x1 = p2.x - p1.x; 
			float x2 = p3.x - p1.x; 
			float y1 = p2.y - p1.y;
			float y2 = p3.y - p1.y;
			float z1 = p2.z - p1.z;
			float z2 = p3.z - p1.z;

			float s1 = w2.x - w1.x; 
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y; 
			float t2 = w3.y - w1.y;

			// This solves the 2x2 system that maps UV deltas to edge deltas. sdir is the surface
			// direction along which u grows and tdir the one along which v grows. When the
			// triangle's UVs have zero area the determinant is 0 and r is infinite.
			float r = 1.0f / (s1 * t2 - s2 * t1);
			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

			// The three corners of every triangle that shares a vertex add into that vertex's
			// sums, which averages the directions across faces.
			tan1[i1] += sdir;
			tan1[i2] += sdir;
			tan1[i3] += sdir;

			tan2[i1] += tdir;
			tan2[i2] += tdir;
			tan2[i3] += tdir;
		}
		
		for (long i = 0; i < vertexCount; ++i)
		{
			Vector3 n = mesh.normals[i];
			Vector3 t = tan1[i];
		
			// Gram-Schmidt orthogonalize
			Vector3 tangent = (t - n * Vector3.Dot(n, t)).normalized;
			tangents[i] = new Vector4(tangent.x, tangent.y, tangent.z);
			
			// Calculate handedness
			tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0f) ? -1.0f : 1.0f;
		}
		
		mesh.tangents = tangents;
	}

    public static MeshHitPoint GetDistanceFromMesh(Mesh mesh, Vector3 worldPosition, Matrix4x4 localToWorldMatrix)
    {
        // The query point is mapped into the mesh's local space, so the returned distance is in
        // local units, not world units.
        return GetDistanceFromMesh(mesh, localToWorldMatrix.inverse.MultiplyPoint(worldPosition));
    }

    public static MeshHitPoint GetDistanceFromMesh(Mesh mesh, Vector3 localPosition)
    {
        // The mesh must have at least one triangle; with none, the lookups after the loop index an
        // empty array.
        int[] triangles = mesh.triangles;
        Vector3[] vertices = mesh.vertices;

        MeshHitPoint hitPoint = new MeshHitPoint();
        hitPoint.triangleIndex = 0;
        hitPoint.distance = float.PositiveInfinity;

			Vector3 kDiff; Vector3 kEdge0; Vector3 kEdge1;
			float fA00, fA01, fA11, fB0, fB1, fDet, fSqrDist;
			float fS, fT, fSqrDistance;

		for(int i = 0; i < triangles.Length; i+=3)
        {
            // A point on the triangle is V0 + s*E0 + t*E1 with s,t >= 0 and s+t <= 1. The squared
            // distance is the quadratic a00 s² + 2a01 st + a11 t² + 2b0 s + 2b1 t + c in s and t.
            kDiff = vertices[triangles[i]] - localPosition;
            kEdge0 = vertices[triangles[i+1]] - vertices[triangles[i]];
            kEdge1 = vertices[triangles[i+2]] - vertices[triangles[i]];

            fA00 = kEdge0.sqrMagnitude;
            fA01 = Vector3.Dot(kEdge0, kEdge1);
            fA11 = kEdge1.sqrMagnitude;
            fB0 = Vector3.Dot(kDiff, kEdge0);
            fB1 = Vector3.Dot(kDiff, kEdge1);
            fSqrDist = kDiff.sqrMagnitude;

            fDet = Mathf.Abs(fA00*fA11 - fA01*fA01);
            // These are the unconstrained minimizer of that quadratic, still multiplied by fDet;
            // the branches below compare them against the triangle's edges to pick a region.
            fS = fA01*fB1 - fA11*fB0;
            fT = fA01*fB0 - fA00*fB1;

            // The region is chosen from the signs of s, t and of s+t-det. Inside the triangle is
            // region 0, regions 3, 5 and 1 lie past one edge, and regions 4, 2 and 6 lie past a
            // corner. In the corner cases the minimum is clamped onto one of the two adjacent
            // edges.
            if (fS + fT <= fDet)
            {
                if (fS < 0.0f)
                {
                    if (fT < 0.0f) // region 4
                    {
                        if (fB0 < 0.0f) // min on face t=0 or s=0
                        {
                            fT = 0.0f;
                            if (-fB0 >= fA00)
                            {
                                fS = 1.0f;
                                // With s=1 and t=0 the quadratic reduces to a00 + 2b0 + c, which
                                // is the squared distance to V1.
                                fSqrDistance = fA00 + (2.0f)*fB0 + fSqrDist;
                            }
                            else
                            {
                                fS = -fB0/fA00;
                                fSqrDistance = fB0*fS + fSqrDist;
                            }
                        }
                        else // min on face t=0 or s+t=1
                        {
                            fS = 0.0f;
                            if (fB1 >= 0.0f)
                            {
                                fT = 0.0f;
                                fSqrDistance = fSqrDist;
                            }
                            else if (-fB1 >= fA11)
                            {
                                fT = 1.0f;
                                fSqrDistance = fA11 + (2.0f)*fB1 + fSqrDist;
                            }
                            else
                            {
                                fT = -fB1/fA11;
                                fSqrDistance = fB1*fT + fSqrDist;
                            }
                        }
                    }
                    else  // region 3
                    {
                        fS = 0.0f;
                        if (fB1 >= 0.0f)
                        {
                            fT = 0.0f;
                            fSqrDistance = fSqrDist;
                        }
                        else if (-fB1 >= fA11)
                        {
                            fT = 1.0f;
                            fSqrDistance = fA11 + (2.0f)*fB1 + fSqrDist;
                        }
                        else
                        {
                            fT = -fB1/fA11;
                            fSqrDistance = fB1*fT + fSqrDist;
                        }
                    }
                }
                else if (fT < 0.0f)  // region 5
                {
                    fT = 0.0f;
                    if (fB0 >= 0.0f)
                    {
                        fS = 0.0f;
                        fSqrDistance = fSqrDist;
                    }
                    else if (-fB0 >= fA00)
                    {
                        fS = 1.0f;
                        fSqrDistance = fA00 + (2.0f)*fB0 + fSqrDist;
                    }
                    else
                    {
                        fS = -fB0/fA00;
                        fSqrDistance = fB0*fS + fSqrDist;
                    }
                }
                else  // region 0
                {
                    // minimum at interior point
                    float fInvDet = 1.0f/fDet;
                    fS *= fInvDet;
                    fT *= fInvDet;
                    fSqrDistance = fS*(fA00*fS + fA01*fT + (2.0f)*fB0) +
                        fT*(fA01*fS + fA11*fT + (2.0f)*fB1) + fSqrDist;
                }
            }
            else
            {
                float fTmp0, fTmp1, fNumer, fDenom;

                if (fS < 0.0f)  // region 2
                {
                    fTmp0 = fA01 + fB0;
                    fTmp1 = fA11 + fB1;
                    if (fTmp1 > fTmp0)
                    {
                        fNumer = fTmp1 - fTmp0;
                        // This is the squared length of the edge V1-V2, which is used to clamp the
                        // minimum along the s+t=1 edge.
                        fDenom = fA00 - 2.0f*fA01 + fA11;
                        if (fNumer >= fDenom)
                        {
                            fS = 1.0f;
                            fT = 0.0f;
                            fSqrDistance = fA00 + (2.0f)*fB0 + fSqrDist;
                        }
                        else
                        {
                            fS = fNumer/fDenom;
                            fT = 1.0f - fS;
                            fSqrDistance = fS*(fA00*fS + fA01*fT + 2.0f*fB0) +
                                fT*(fA01*fS + fA11*fT + (2.0f)*fB1) + fSqrDist;
                        }
                    }
                    else
                    {
                        fS = 0.0f;
                        if (fTmp1 <= 0.0f)
                        {
                            fT = 1.0f;
                            fSqrDistance = fA11 + (2.0f)*fB1 + fSqrDist;
                        }
                        else if (fB1 >= 0.0f)
                        {
                            fT = 0.0f;
                            fSqrDistance = fSqrDist;
                        }
                        else
                        {
                            fT = -fB1/fA11;
                            fSqrDistance = fB1*fT + fSqrDist;
                        }
                    }
                }
                else if (fT < 0.0f)  // region 6
                {
                    fTmp0 = fA01 + fB1;
                    fTmp1 = fA00 + fB0;
                    if (fTmp1 > fTmp0)
                    {
                        fNumer = fTmp1 - fTmp0;
                        fDenom = fA00 - 2.0f*fA01 + fA11;
                        if (fNumer >= fDenom)
                        {
                            fT = 1.0f;
                            fS = 0.0f;
                            fSqrDistance = fA11 + (2.0f)*fB1 + fSqrDist;
                        }
                        else
                        {
                            fT = fNumer/fDenom;
                            fS = 1.0f - fT;
                            fSqrDistance = fS*(fA00*fS + fA01*fT + 2.0f*fB0) +
                                fT*(fA01*fS + fA11*fT + (2.0f)*fB1) + fSqrDist;
                        }
                    }
                    else
                    {
                        fT = 0.0f;
                        if (fTmp1 <= 0.0f)
                        {
                            fS = 1.0f;
                            fSqrDistance = fA00 + (2.0f)*fB0 + fSqrDist;
                        }
                        else if (fB0 >= 0.0f)
                        {
                            fS = 0.0f;
                            fSqrDistance = fSqrDist;
                        }
                        else
                        {
                            fS = -fB0/fA00;
                            fSqrDistance = fB0*fS + fSqrDist;
                        }
                    }
                }
                else  // region 1
                {
                    // The minimum lies beyond the s+t=1 edge, so it is projected onto that edge
                    // and clamped to its endpoints V2 (s=0) and V1 (s=1).
                    fNumer = fA11 + fB1 - fA01 - fB0;
                    if (fNumer <= 0.0f)
                    {
                        fS = 0.0f;
                        fT = 1.0f;
                        fSqrDistance = fA11 + (2.0f)*fB1 + fSqrDist;
                    }
                    else
                    {
                        fDenom = fA00 - 2.0f*fA01 + fA11;
                        if (fNumer >= fDenom)
                        {
                            fS = 1.0f;
                            fT = 0.0f;
                            fSqrDistance = fA00 + (2.0f)*fB0 + fSqrDist;
                        }
                        else
                        {
                            fS = fNumer/fDenom;
                            fT = 1.0f - fS;
                            fSqrDistance = fS*(fA00*fS + fA01*fT + 2.0f*fB0) +
                                fT*(fA01*fS + fA11*fT + (2.0f)*fB1) + fSqrDist;
                        }
                    }
                }
            }

            // Rounding can push the expanded quadratic slightly below zero when the point lies on
            // the triangle.
            if (fSqrDistance < 0f)
            {
                fSqrDistance = 0f;
            }

            // Squared distances are compared so that only one square root is needed, taken at the
            // end; ties keep the earlier triangle.
            if (fSqrDistance < hitPoint.distance)
            {
                hitPoint.distance = fSqrDistance;
                hitPoint.point = vertices[triangles[i]] + fS*kEdge0 + fT*kEdge1;
                hitPoint.barycentricCoordinate = Vector3.zero;
                hitPoint.barycentricCoordinate[1] = fS;
                hitPoint.barycentricCoordinate[2] = fT;
                // The weights are ordered V0, V1, V2, so they sum to 1 and sit alongside the
                // triangle's index order.
                hitPoint.barycentricCoordinate[0] = 1 - fS - fT;
                hitPoint.triangleIndex = i;
            }
        }
        
        Vector3[] normals = mesh.normals;
        // The three vertex normals of the nearest triangle are passed with the barycentric weights
        // to RetroMath.GetPointFromBary.
        hitPoint.normal = RetroMath.GetPointFromBary(normals[triangles[hitPoint.triangleIndex]],
                                                     normals[triangles[hitPoint.triangleIndex + 1]],
                                                     normals[triangles[hitPoint.triangleIndex + 2]],
                                                     hitPoint.barycentricCoordinate);

        Vector3 v0 = vertices[triangles[hitPoint.triangleIndex]];
        Vector3 v1 = vertices[triangles[hitPoint.triangleIndex + 1]];
        Vector3 v2 = vertices[triangles[hitPoint.triangleIndex + 2]];

        // This is the flat face normal, taken from the winding of the vertices, and it is separate
        // from the interpolated normal above.
        hitPoint.triangleNormal = Vector3.Cross(v0 - v1, v1 - v2).normalized;

        Vector2[] uv = mesh.uv;

        hitPoint.uv = uv[triangles[hitPoint.triangleIndex]] * hitPoint.barycentricCoordinate[0] +
                      uv[triangles[hitPoint.triangleIndex + 1]] * hitPoint.barycentricCoordinate[1] +
                      uv[triangles[hitPoint.triangleIndex + 2]] * hitPoint.barycentricCoordinate[2];

        Vector2[] uv2 = mesh.uv2;
        // Meshes without a second UV set leave uv2 at its default zero.
        if (uv2.Length > 0)
            hitPoint.uv2 = uv2[triangles[hitPoint.triangleIndex]] * hitPoint.barycentricCoordinate[0] +
                           uv2[triangles[hitPoint.triangleIndex + 1]] * hitPoint.barycentricCoordinate[1] +
                           uv2[triangles[hitPoint.triangleIndex + 2]] * hitPoint.barycentricCoordinate[2];
		
		// For example, an index offset of 9 becomes triangle 3.
		hitPoint.triangleIndex /= 3;
        hitPoint.distance = Mathf.Sqrt(hitPoint.distance);
        return hitPoint;
        
    }
}
