/*
 * Scatters detail instances over a target mesh and stores each one's position, normal, seed, UV,
 * second UV and alpha in the inherited instance list, in this object's local space.
 * CalculateDetailsLocal runs one of two samplers. GetMeshSamples picks triangles by area weight
 * and random barycentric points inside them. GetUVSamples picks points in UV space, optionally
 * only on texels whose alpha passes a cutoff, then finds the triangles that cover them. Both hand
 * each hit to AddSample, which applies the angle limit and forced direction. Unity's global random
 * state is saved and restored around sampling, and each sample attempt reseeds from the base seed
 * plus its index, so results repeat.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class DetailCloudMeshDistribute : DetailCloud {

	/// <summary>
	/// Mesh samples by triangle area; UV samples uniformly in texture space, so density follows the
	/// UV layout rather than surface area.
	/// </summary>
	public enum DistributionMethod { Mesh, UV }
	[InspectorNote( "Method", "" )]
	[SerializeField]
	DistributionMethod _distributionMethod = DistributionMethod.UV;
	
	/// <summary>
	/// When set, instanceCount is multiplied by the rounded value returned from weight
	/// normalisation, so a value that rounds to 0 yields no instances.
	/// </summary>
	[SerializeField]
	bool _countOverArea;
	/// <summary>
	/// In UV mode, when a point lies inside several overlapping UV triangles, set adds a sample on
	/// every one instead of one picked at random.
	/// </summary>
	[SerializeField]
	bool _useAllSampledFaces;

	/// <summary>
	/// Blend factor for AddSample's Lerp from the surface normal (0) to the forced direction (1).
	/// </summary>
	[FormerlySerializedAs( "forcedDirectionWeight" )]
	[Range( 0f, 1f )]
	[SerializeField]
	float _forcedDirectionWeight = 1f;

	[InspectorNote( "Force Direction", "" )]
	[FormerlySerializedAs( "useForcedDirection" )]
	[SerializeField]
	bool _useForcedDirection;
	/// <summary>
	/// Ignored when its squared length is approximately zero; normalised in local space before
	/// blending.
	/// </summary>
	[FormerlySerializedAs( "forcedDirection" )]
	[SerializeField]
	Vector3 _forcedDirection;

	[InspectorNote( "Angle Limits", "" )]
	[FormerlySerializedAs( "useAngleLimit" )]
	[SerializeField]
	bool _useAngleLimit;
	[FormerlySerializedAs( "angleLimitVector" )]
	[SerializeField]
	Vector3 _angleLimitVector = Vector3.up;
	[FormerlySerializedAs( "angleLimit" )]
	[Range( 10, 180 )]
	public float angleLimit = 90f;

	/// <summary>
	/// Caps how many triangles, taken from the start of the index buffer, get area weights; in Mesh
	/// mode only those can be picked, while UV mode's triangle lookup scans all of them.
	/// </summary>
	[FormerlySerializedAs( "maxTri" )]
	[SerializeField]
	int _maxTri = 100000;


	[InspectorNote( "Sample Texture", "" )]
	[SerializeField]
	Texture2D _sampleTexture;

	/// <summary>
	/// Minimum alpha for a texel (UV mode) or bilinear sample (Mesh mode) to be used.
	/// </summary>
	[SerializeField]
	[Range( 0.04f, 1f )]
	float _sampleTextureCutoff = 0.5f;

	/// <summary>
	/// CPU-readable copy built on first use; once created it is kept even if _sampleTexture
	/// changes.
	/// </summary>
	Texture2D _readableSampleTexture;

	/// <summary>
	/// Mixes the base hash with the distribution settings, each shifted by a different amount;
	/// CalculateDetailsLocal stores the result in hash after every recalculation.
	/// </summary>
	public override int GetHashCode() {
		return base.GetHashCode() ^ _useForcedDirection.GetHashCode() << 1 ^ _forcedDirection.GetHashCode() << 2 ^ _forcedDirectionWeight.GetHashCode() << 3 ^ _useAngleLimit.GetHashCode() << 4 ^ _angleLimitVector.GetHashCode() << 5 ^ angleLimit.GetHashCode() << 6 ^ _maxTri.GetHashCode() << 7 ^ _distributionMethod.GetHashCode() << 8;
	}

	/// <summary>
	/// Draws numInstances points in UV space, then maps each to the mesh triangles whose primary
	/// UVs contain it and adds a sample there; points in no UV triangle are dropped, so the final
	/// count can be lower than numInstances.
	/// </summary>
	void GetUVSamples() {
		Vector3[] verts = targetMesh.sharedMesh.vertices;
		Vector2[] uvs = targetMesh.sharedMesh.uv;
		Vector2[] uv2s = targetMesh.sharedMesh.uv2;		// LIGHT MAPps
		Vector3[] normals = targetMesh.sharedMesh.normals;
		int[] tris = targetMesh.sharedMesh.triangles;

		//all vertiecs need a uv2 value
		if( uv2s == null || uv2s.Length != verts.Length ) {
			uv2s = new Vector2[verts.Length];
			for( int i = 0; i < uv2s.Length; i++ ) {
				uv2s[i] = Vector3.zero;
			}
		}

		if( instanceData == null ) {
			instanceData = new List<DetailCloudInstanceData>();
		} else {
			instanceData.Clear();
		}

		Vector3 n;
		Vector3 bary;
		int ind;

		float angleLimitInRads = Mathf.Deg2Rad * angleLimit;
		Vector3 v1, v2;

		// store the random state
		Random.State r = Random.state;

		//store all area of triangles
		float[] triWeights = new float[Mathf.Min( _maxTri, tris.Length / 3 )];
		// Weight is the cross product length, twice the area; vertices (0,0,0), (1,0,0), (1,1,0)
		// give edges (1,0,0) and (0,1,0) and weight 1 for area 0.5.
		for( int t = 0; t < triWeights.Length; t++ ) {
			v1 = verts[tris[t * 3 + 1]] - verts[tris[t * 3]];
			v2 = verts[tris[t * 3 + 2]] - verts[tris[t * 3 + 1]];
			n = Vector3.Cross( v1, v2 );
			triWeights[t] = n.magnitude;
			n = targetMesh.transform.TransformDirection( n.normalized );
			if( _useAngleLimit && Mathf.Acos( Vector3.Dot( n, _angleLimitVector ) ) > angleLimitInRads ) {
				triWeights[t] = 0;
			}
		}

		// In this sampler the weights only feed this return value, which scales the count when
		// _countOverArea is set.
		float avg = RetroMath.NormalizeNumberWeights( ref triWeights );

		int numInstances = instanceCount;
		if( _countOverArea ) {
			numInstances *= Mathf.RoundToInt( avg );
		}

		float[] pointCutoffAlphas;
		Vector2[] sampledPoints;
		if( _sampleTexture != null ) {
			sampledPoints = new Vector2[numInstances];
			pointCutoffAlphas = new float[numInstances];

			CreateReadableSampleTexture();

			int pointCounter = 0;
			// trueSpots holds the flat row-major indices of texels whose alpha reaches the cutoff.
			Color[] pixels = _readableSampleTexture.GetPixels();
			List<int> trueSpots = new List<int>( pixels.Length );
			for( int i = 0; i < pixels.Length; i++ ) {
				if( pixels[i].a >= _sampleTextureCutoff ) {
					trueSpots.Add( i );
				}
			}

			int safetyCounter = numInstances * 5;
			int trueIndex = 0;
			int w = _readableSampleTexture.width;
			int h = _readableSampleTexture.height;
			float pixelWidth = 1f / w;
			float pixelHeight = 1f / h;
			while( pointCounter < numInstances ) {
				Random.InitState( _seed + pointCounter );
				// Each time the cycle through trueSpots restarts, the list is reordered under the
				// current seed, so when instances outnumber passing texels the texels are reused
				// in a new order.
				if( trueIndex == 0 ) {
					trueSpots.Sort( delegate(int a, int b) { return Random.Range( -1, 1 ); } );
				}

				// Remaps alpha so the cutoff becomes 0 and full alpha 1; cutoff 0.5 and alpha 0.75
				// give 0.5.
				pointCutoffAlphas[pointCounter] = Mathf.InverseLerp( _sampleTextureCutoff, 1f, pixels[trueSpots[trueIndex]].a );
				// Texel index to UV is column index % w and row index / w, each times the texel
				// size; with a 4x4 texture, index 9 gives (1, 2), which becomes (0.25, 0.5).
				// Scaling by 1 minus the texel size and then adding up to a quarter texel of
				// jitter follow.
				sampledPoints[pointCounter] = new Vector2( ( trueSpots[trueIndex] % w ) * pixelWidth, ( trueSpots[trueIndex] / w ) * pixelHeight );
				sampledPoints[pointCounter].x *= 1 - pixelWidth;
				sampledPoints[pointCounter].y *= 1 - pixelHeight;
				sampledPoints[pointCounter].x += pixelWidth * 0.5f * Random.Range( -0.5f, 0.5f );
				sampledPoints[pointCounter].y += pixelHeight * 0.5f * Random.Range( -0.5f, 0.5f );

				trueIndex = ( trueIndex + 1 ) % trueSpots.Count;
				pointCounter++;

				if( --safetyCounter < 0 ) {
					break;
				}
			}

		} else {
			sampledPoints = new Vector2[numInstances];
			pointCutoffAlphas = new float[numInstances];

			int pointCounter = 0;
			while( pointCounter < numInstances ) {
				Random.InitState( _seed + pointCounter + 1 );
				// Uniform point in the 0..1 UV square with full alpha.
				sampledPoints[pointCounter] = new Vector2( Random.value, Random.value );
				pointCutoffAlphas[pointCounter] = 1f;

				pointCounter++;
			}
		}

		List<Vector3> baryResults = new List<Vector3>( numInstances );
		List<int> indexResults = new List<int>( numInstances );

		for( int i = 0; i < numInstances; i++ ) {
			// Reseeded per point so the random face pick below repeats for the same seed.
			Random.InitState( _seed + i );
			if( GetTriangleFromUVPoint( tris, uvs, sampledPoints[i], indexResults, baryResults ) == 0 ) {
				continue;
			}

			if( _useAllSampledFaces ) {
				for( int t = 0; t < baryResults.Count; t++ ) {
					AddSample( baryResults[t], indexResults[t], pointCutoffAlphas[i], _seed + i, verts, uvs, uv2s, normals, tris );
				}
			} else {
				ind = Random.Range( 0, indexResults.Count );
				bary = baryResults[ind];
				ind = indexResults[ind];
				AddSample( bary, ind, pointCutoffAlphas[i], _seed + i, verts, uvs, uv2s, normals, tris );
			}
		}

		Random.state = r;
	}

	/// <summary>
	/// Scans every triangle, with no _maxTri cap, and returns how many contain the sample. The
	/// lists are cleared first so the caller can reuse them. They then receive index-buffer offsets
	/// (triangle number times 3) and the matching barycentric coordinates.
	/// </summary>
	int GetTriangleFromUVPoint( int[] triangles, Vector2[] uv, Vector2 sample, List<int> triangleResults, List<Vector3> baryResults ) {
		triangleResults.Clear();
		baryResults.Clear();

		Vector3 contained;

		int i;
		for( i = 0; i < triangles.Length; i += 3 ) {
			contained = GetBaryCoord( sample, uv[triangles[i]], uv[triangles[i + 1]], uv[triangles[i + 2]] );
			if( TestBary( contained ) ) {
				triangleResults.Add( i );
				baryResults.Add( contained );
			}
		}

		return triangleResults.Count;
	}



	Vector3 GetBaryCoord( Vector2 sample, Vector2 v1, Vector2 v2, Vector2 v3 ) {
		return RetroGeometryUtility.BarycentricFromPoint( sample, v1, v2, v3 );
	}

	/// <summary>
	/// Inside means the coordinates sum to about 1 and each lies in 0..1 with edges included, so a
	/// point on a shared edge matches both neighbours.
	/// </summary>
	bool TestBary( Vector3 bary ) {
		return (
			Mathf.Approximately( bary[0] + bary[1] + bary[2], 1 ) &&
			( bary[0] <= 1 && bary[0] >= 0 ) &&
			( bary[1] <= 1 && bary[1] >= 0 ) &&
			( bary[2] <= 1 && bary[2] >= 0 ) );
	}

	/// <summary>
	/// Picks a triangle by area weight and a random barycentric point in it, reseeding on each
	/// attempt. Attempts below the texture cutoff or outside the angle limit add nothing.
	/// safetyCounter allows 100 attempts per requested instance, so the list can end short.
	/// </summary>
	void GetMeshSamples() {

		// store the random state
		Random.State r = Random.state;

		// use the same seed
		Random.InitState( _seed );


		Vector3[] verts = targetMesh.sharedMesh.vertices;
		Vector2[] uvs = targetMesh.sharedMesh.uv;
		Vector2[] uv2s = targetMesh.sharedMesh.uv2;
		Vector3[] normals = targetMesh.sharedMesh.normals;
		int[] tris = targetMesh.sharedMesh.triangles;

		// all vertiecs need a uv2 value
		if( uv2s == null || uv2s.Length != verts.Length ) {
			uv2s = new Vector2[verts.Length];
			for( int i = 0; i < uv2s.Length; i++ ) {
				uv2s[i] = Vector3.zero;
			}
		}

		Vector3 n;
		Vector3 bary = Vector3.zero;
		float t1 = 0;

		if( instanceData == null ) {
			instanceData = new List<DetailCloudInstanceData>();
		} else {
			instanceData.Clear();
		}

		int tri;

		float angleLimitInRads = Mathf.Deg2Rad * angleLimit;
		int infiniteCounter = -1;
		Vector3 v1, v2;
		Vector2 sampleUV;

		//store all area of triangles
		float[] triWeights = new float[Mathf.Min( _maxTri, tris.Length / 3 )];
		infiniteCounter = 0;
		for( ; infiniteCounter < triWeights.Length; infiniteCounter++ ) {
			v1 = verts[tris[infiniteCounter * 3 + 1]] - verts[tris[infiniteCounter * 3]];
			v2 = verts[tris[infiniteCounter * 3 + 2]] - verts[tris[infiniteCounter * 3 + 1]];
			n = Vector3.Cross( v1, v2 );
			triWeights[infiniteCounter] = n.magnitude;
			n = targetMesh.transform.TransformDirection( n.normalized );
			if( _useAngleLimit && Mathf.Acos( Vector3.Dot( n, _angleLimitVector ) ) > angleLimitInRads ) {
				triWeights[infiniteCounter] = 0;
			}
		}

		float avg = RetroMath.NormalizeNumberWeights( ref triWeights );

		int numInstances = instanceCount;
		if( _countOverArea ) {
			numInstances *= Mathf.RoundToInt( avg );
		}


		int safetyCounter = numInstances * 100;

		float sampleAlpha = 1f;

		infiniteCounter = -1;
		while( instanceData.Count < numInstances && safetyCounter > 0 ) {

			infiniteCounter++;
			safetyCounter--;
			Random.InitState( _seed + infiniteCounter );
			// Three uniform values divided by their sum give weights that sum to 1; 0.5, 0.5, 1.0
			// become 0.25, 0.25, 0.5.
			bary.x = t1 = Random.value;
			t1 += bary.y = Random.value;
			t1 += bary.z = Random.value;
			bary.x /= t1;
			bary.y /= t1;
			bary.z /= t1;

			// Triangle number from the area weights, times 3 to give its first index in tris.
			tri = RetroMath.WeightedRandomNumber( triWeights ) * 3;

			sampleUV = uvs[tris[tri]] * bary.x + uvs[tris[tri + 1]] * bary.y + uvs[tris[tri + 2]] * bary.z;

			// The texture is read bilinearly at the interpolated primary UV, and the raw alpha
			// becomes the instance alpha.
			if( _sampleTexture != null ) {
				CreateReadableSampleTexture();
				Color anAlpha = _readableSampleTexture.GetPixelBilinear( sampleUV.x, sampleUV.y );
				if( anAlpha.a < _sampleTextureCutoff ) {
					continue;
				} else {
					sampleAlpha = anAlpha.a;
				}
			} else {
				sampleAlpha = 1f;
			}

			AddSample( bary, tri, sampleAlpha, _seed + infiniteCounter, verts, uvs, uv2s, normals, tris );
		}

		Random.state = r;
	}

	/// <summary>
	/// Interpolates position, both UVs and the normal with bary over the triangle starting at index
	/// tri. It converts position and normal from mesh space through world into this object's space
	/// and appends one instance unless the normal fails the angle limit.
	/// </summary>
	void AddSample( Vector3 bary, int tri, float alpha, int seed, Vector3[] verts, Vector2[] uvs, Vector2[] uv2s, Vector3[] norms, int[] tris ) {
		Vector2 uv, uv2;

		float angleLimitInRads = Mathf.Deg2Rad * angleLimit;

		Vector3 point = targetMesh.transform.TransformPoint( verts[tris[tri]] * bary.x + verts[tris[tri + 1]] * bary.y + verts[tris[tri + 2]] * bary.z );
		point = transform.InverseTransformPoint( point );

		uv = uvs[tris[tri]] * bary.x + uvs[tris[tri + 1]] * bary.y + uvs[tris[tri + 2]] * bary.z;
		uv2 = uv2s[tris[tri]] * bary.x + uv2s[tris[tri + 1]] * bary.y + uv2s[tris[tri + 2]] * bary.z;

		Vector3 norm = targetMesh.transform.TransformDirection( norms[tris[tri]] * bary.x + norms[tris[tri + 1]] * bary.y + norms[tris[tri + 2]] * bary.z );

		// skip instance if it's not within the angle limit
		if( _useAngleLimit && Mathf.Acos( Vector3.Dot( norm, _angleLimitVector ) ) > angleLimitInRads ) {
			return;
		}


		// Lerp of local vectors; at weight 0.5, normal (0,1,0) and direction (1,0,0) give
		// (0.5,0.5,0), which is not unit length.
		if( _useForcedDirection && !Mathf.Approximately( _forcedDirection.sqrMagnitude, 0 ) ) {
			norm = Vector3.Lerp( transform.InverseTransformDirection( norm ), transform.InverseTransformDirection( _forcedDirection ).normalized, _forcedDirectionWeight );
		} else {
			norm = transform.InverseTransformDirection( norm );
		}

		instanceData.Add( new DetailCloudInstanceData( point, norm, seed, uv, uv2, alpha ) );
	}

	/// <summary>
	/// Skips inactive objects and meshes with no whole triangle, falling back to a MeshFilter on
	/// this object. It then runs the selected sampler, stores the settings hash and calls
	/// buildDetailMesh if one is set.
	/// </summary>
	protected override void CalculateDetailsLocal() {


		if( !gameObject.activeInHierarchy ) {
			return;
		}
		if( targetMesh == null ) {
			targetMesh = GetComponent<MeshFilter>();
		}
		if( targetMesh == null || targetMesh.sharedMesh == null || targetMesh.sharedMesh.triangles.Length < 3 ) {
			return;
		}

		switch( _distributionMethod ) {
			case DistributionMethod.Mesh:
				GetMeshSamples();
				break;
			case DistributionMethod.UV:
				GetUVSamples();
				break;
			default:
				break;
		}

		hash = GetHashCode();
		if( buildDetailMesh != null ) buildDetailMesh();
	}

	//can't access the texture pixels directly, so this copies it to a readable format
	void CreateReadableSampleTexture() {
		if( _readableSampleTexture == null ) {
			RenderTexture temp = RenderTexture.GetTemporary( _sampleTexture.width, _sampleTexture.height );
			Graphics.Blit( _sampleTexture, temp );
			_readableSampleTexture = new Texture2D( _sampleTexture.width, _sampleTexture.height, TextureFormat.ARGB32, false );
			RenderTexture.active = temp;
			_readableSampleTexture.ReadPixels( new Rect( 0, 0, _sampleTexture.width, _sampleTexture.height ), 0, 0 );
			RenderTexture.ReleaseTemporary( temp );
		}
	}

	/// <summary>
	/// Unity calls this when the component is added or reset in the editor; it takes the first
	/// MeshFilter on this object or a parent.
	/// </summary>
	void Reset() {
		targetMesh = GetComponentInParent<MeshFilter>();
	}
}
