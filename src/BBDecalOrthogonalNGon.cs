/*
 * Builds a decal mesh shaped as a regular polygon prism. Target meshes feed triangles into a
 * BBDecalVertexHelper, which is culled and clipped against two depth planes plus one plane per
 * polygon side, then colored, UV-mapped, welded and written to decalMesh. The bounds property and
 * CalculateLocalDecal work out the depth span and polygon from the same Radius, Depth, Bias,
 * Sides, AngleOffset and CenterOffset values. Each property setter marks the decal dirty on a real
 * change, unless updates are script-driven.
 */
using UnityEngine;
using FastPlane = ReliefMap.FastPlane;
using System.Collections.Generic;
using Retro.Collections;
using UnityEngine.Serialization;


[AddComponentMenu("bbDecals/Decals/Orthogonal N-Gon Decal")]
public class BBDecalOrthogonalNGon : BBDecalBase
{
    /// <summary>
    /// Bias splits Depth between the two sides of the decal plane: at 0 the volume runs from local
    /// z 0 to +Depth, and at 1 it runs from -Depth to 0.
    /// </summary>
    [SerializeField, Range(0, 1)]
    private float _bias = 0;
    [SerializeField]
    private float _depth = 1f;

    [SerializeField]
    private float _radius = 1f;

    [SerializeField, Range(-180, 180)]
    private float _angleOffset = 1f;

    [SerializeField]
    private int _sides = 6;

    public float Depth 
	{
		get { return _depth; }
		// Only a real change triggers SetDirty, and never when DecalUpdateType is ByScript, so
		// with script-driven updates setting a value alone does not mark the decal for rebuild;
		// the other setters follow the same rule.
		set
		{
			float oldValue = _depth;
			_depth = value;
			
			if (_depth != oldValue && DecalUpdateType != BBDecalUpdateInterval.ByScript)
				SetDirty();
		}
	}

	public float Bias
	{
		get { return _bias; }
		set
		{
			float oldValue = _bias;
			_bias = value;
			
			if (_bias != oldValue && DecalUpdateType != BBDecalUpdateInterval.ByScript)
				SetDirty();
		}
	}

	public float Radius
	{
		get { return _radius; }
		set
		{
			float oldValue = _radius;
			_radius = value;
			
			if (_radius != oldValue && DecalUpdateType != BBDecalUpdateInterval.ByScript)
				SetDirty();
		}
	}
	public float AngleOffset
	{
		get { return _angleOffset; }
		set
		{
			float oldValue = _angleOffset;
			_angleOffset = value;
			
			if (_angleOffset != oldValue && DecalUpdateType != BBDecalUpdateInterval.ByScript)
				SetDirty();
		}
	}

	public int Sides
	{
		get { return _sides; }
		set
		{
			int oldValue = _sides;
			// The value is clamped to at least 3, and the dirty check compares the clamped value,
			// so setting 2 while Sides is already 3 changes nothing; the serialized field itself
			// is not clamped here.
			_sides = Mathf.Max(3, value);
			
			if (_sides != oldValue && DecalUpdateType != BBDecalUpdateInterval.ByScript)
				SetDirty();
		}
	}

    private void DoNothing()
    {

    }
    public override Bounds bounds
    {
        get
        {
            // Starts from a zero-size box at the transform's position, so the pivot is inside the
            // result even when CenterOffset moves the polygon away from it.
            Bounds result = new Bounds(transform.position, Vector3.zero);
            // Corners sit at half-step angles (i + 0.5), between the side-plane normals that
            // CalculateLocalDecal places at whole steps, so these points are the polygon's
            // vertices at distance Radius.
            float angle = 2 * Mathf.PI / Sides;
            float angleOffset = AngleOffset * Mathf.Deg2Rad;
            Vector3 center = CenterOffset * Radius;
            var v = Vector3.zero;
            // fw and bw are the back and front extents along local z; with Depth 2 and Bias 0.25,
            // fw is 0.5 and bw is 1.5, so each corner is enclosed at z -0.5 and z 1.5, matching
            // the two bounding planes.
            Vector3 fw = Vector3.forward * Mathf.Lerp(0, Depth, Bias);
            Vector3 bw = Vector3.forward * Mathf.Lerp(Depth, 0, Bias);

            for (var i = 0; i < Sides; i++)
            {
                v.Set(
                    Mathf.Sin(angle * (i + 0.5f) + angleOffset) * Radius,
                    Mathf.Cos(angle * (i + 0.5f) + angleOffset) * Radius,
                    0);

                v += center;
                // Corners are moved to world space before encapsulating, so the axis-aligned
                // result reflects the transform's rotation and scale.
                result.Encapsulate(transform.TransformPoint(v - fw));
                result.Encapsulate(transform.TransformPoint(v + bw));
            }

            return result;
        }
    }

    Vector3 Scale(Vector3 value)
    {
        return Vector3.Scale(new Vector3(_radius, _radius, _depth), value);
    }

    

    public override void CalculateLocalDecal()
    {
        float cosAngle = Mathf.Cos(maxAngle * Mathf.Deg2Rad);

        // Returns true when the face normal's dot product with local forward falls below
        // cos(maxAngle); CullTriangles receives it together with the planes.
        BBFaceFilter faceNormalFilter = delegate(Vector3 normal, Vector3 center)
        {
            return Vector3.Dot(Vector3.forward, normal) < cosAngle;
        };

        BBDecalVertexHelper decalMeshBuilder = new BBDecalVertexHelper(this);

        for (var i = 0; i < targetMeshes.Count; i++)
        {
            // GetMesh takes the builder by ref, so a target may replace it, which is why it is
            // null-checked below.
            targetMeshes[i].GetMesh(this, ref decalMeshBuilder);
        }

        if (decalMeshBuilder != null)
        {
            Vector2 center = CenterOffset;

            List<FastPlane> frustumPlanes = ListPool<FastPlane>.Get();

            // bounding planes
            frustumPlanes.Add(new FastPlane(Vector3.forward, Vector3.forward * Mathf.Lerp(_depth, 0, Bias)));
            // The back plane sits at z = -Lerp(0, Depth, Bias) and the front plane at Lerp(Depth,
            // 0, Bias), the same span the bounds property encloses.
            frustumPlanes.Add(new FastPlane(Vector3.back, Vector3.forward * Mathf.Lerp(0, -_depth, Bias)));

            Vector3 v = Vector3.zero;
            float angle = 2 * Mathf.PI / _sides;
            float angleOffset = _angleOffset * Mathf.Deg2Rad;
            
            // side planes
            float length = _radius * Mathf.Cos(Mathf.PI / _sides);
            // Each side plane's normal points at angle i·2π/sides, through an edge midpoint, and
            // the plane lies at the apothem Radius·cos(π/sides) from the shifted center; with 6
            // sides and Radius 1 that is about 0.866.
            for (var i = 0; i < _sides; i++)
            {
                v.Set(Mathf.Sin(angle * i + angleOffset), Mathf.Cos(angle * i + angleOffset), 0);
                frustumPlanes.Add(new FastPlane(v, v * length + (Vector3)center * _radius));
            }

            // Triangles are culled, then clipped against the same planes, then optimized; colors
            // and UVs come afterwards, so they are computed on the final clipped vertices.
            decalMeshBuilder.CullTriangles(frustumPlanes, faceNormalFilter);
            decalMeshBuilder.ClipTriangles(frustumPlanes);
            decalMeshBuilder.Optimize();

            decalMeshBuilder.Colorize(Colorize, colourOperation);
            decalMeshBuilder.GenerateUVs(0, GenerateUVs, uvOperations[0]);
            decalMeshBuilder.GenerateUVs(1, GenerateUVs, uvOperations[1]);

			decalMeshBuilder.WeldAndOffset();
			decalMeshBuilder.SolveTangents();

            // The pooled list is taken only inside this branch, and it is released only after the
            // builder has finished using it.
            ListPool<FastPlane>.Release(frustumPlanes);

            VerifyComponents(true);

            decalMeshBuilder.FillMesh(decalMesh);
            decalMeshBuilder.Dispose();
        }

        // Assigned even when the builder was null, in which case decalMesh keeps whatever it held
        // before.
        meshFilter.sharedMesh = decalMesh;
    }

    Color Colorize(Vector3 localVertexPosition, Vector3 localVertexNoemal)
    {
        Color result = colour;
        if (fadeAtMaxAngle > 0)
        {
            // factor is maxAngle as a fraction of π, so the ratio below is the normal's angle from
            // -forward divided by maxAngle; maxAngle 60, a normal 30° off and fadeAtMaxAngle 2
            // give an alpha of 1 - 0.5² = 0.75.
            float factor = maxAngle * Mathf.Deg2Rad / Mathf.PI;
            result.a = 1 - Mathf.Pow(Mathf.Acos(Vector3.Dot(localVertexNoemal, -Vector3.forward)) / Mathf.PI / factor,
                                     fadeAtMaxAngle);
        }

        return result;
    }

    Vector2 GenerateUVs(int channel, Vector3 localVertexPosition)
    {
        Vector2 result = Vector2.zero;
        if (uvOperations[channel] == BBDecalUVOperation.Generated)
        {
            // Local x and y in [-Radius, Radius] map to [0, 1], so x = Radius gives 1 and x =
            // -Radius gives 0; the channel's UV transform is then applied.
            result = GetUVTransform(channel).TransformUV(new Vector2(localVertexPosition.x / _radius * 0.5f + 0.5f, localVertexPosition.y / _radius * 0.5f + 0.5f));

            // Generated also passes the result through DecalData when it is present;
            // GeneratedUntransformed skips that step, and any other operation leaves the UV at
            // zero.
            if (DecalData != null)
                result = DecalData.TransformPoint(result);
        }

        if (uvOperations[channel] == BBDecalUVOperation.GeneratedUntransformed)
        {
            result = GetUVTransform(channel).TransformUV(new Vector2(localVertexPosition.x / _radius * 0.5f + 0.5f, localVertexPosition.y / _radius * 0.5f + 0.5f));
        }
        return result;
    }


    public void AlignAndRecalculate()
    {
        if (decalMesh == null)
        {
            CalculateLocalDecal();
        }

        // Repeats up to 20 times: it turns forward opposite to the average world-space normal of
        // the current decal mesh, keeps transform.up as the up hint, then rebuilds, so each pass
        // aligns to the surface the previous pass captured.
        for (var i = 0; i < 20; i++)
        {
            if (decalMesh == null)
                return;

            Vector3[] normals = decalMesh.normals;

            Vector3 v2 = Vector3.zero;
            for (var k = 0; k < normals.Length; k++)
            {
                v2 += transform.TransformDirection(normals[k]);
            }
            // Dividing by the negative count both averages and flips the sum, so LookRotation
            // faces into the surface.
            v2 /= -normals.Length;

            transform.rotation = Quaternion.LookRotation(v2, transform.up);

            CalculateLocalDecal();
        }
    }
}
