/*
 * Scatters detail instances over a target mesh by casting parallel rays from random points on the
 * near face of a box, sized by size and oriented by this transform, against a temporary
 * MeshCollider copy of the mesh. Each hit becomes an instance with a local-space position, a
 * normal optionally blended with nearby extra rays, and the mesh UVs at that point. Per-instance
 * seeds from _seed make results repeatable.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class DetailCloudRayCast : DetailCloud {

	[Range( 0f, 1f )]
	public float smoothRadius;
	public Vector3 size = Vector3.one;

	[Range( 0, 10 )]
	public int smoothIterations = 4;

	protected override void CalculateDetailsLocal() {

		// store the random state
		Random.State r = Random.state;

		// use the same seed
		Random.InitState( _seed );

		if( targetMesh == null ) {
			return;
		}

		// A throwaway collider that matches the target's transform, so raycasts hit the mesh where
		// it sits in the world.
		GameObject tempCastObject = new GameObject( "TempCastObject" );
		MeshCollider castMesh = tempCastObject.AddComponent<MeshCollider>();
		tempCastObject.transform.parent = targetMesh.transform.parent;
		tempCastObject.transform.position = targetMesh.transform.position;
		tempCastObject.transform.localScale = targetMesh.transform.localScale;
		tempCastObject.transform.rotation = targetMesh.transform.rotation;

		castMesh.sharedMesh = null;
		castMesh.sharedMesh = targetMesh.sharedMesh;

		Transform t = transform;

		Ray r_cast = new Ray( Vector3.zero, t.forward );
		RaycastHit hit;

		// Holds at most one hit per smoothing iteration, so rayCount can never run past its
		// length.
		RaycastHit[] rayResults = new RaycastHit[smoothIterations];
		int rayCount = 0;

		//reset the instance containers
		if( instanceData == null ) {
			instanceData = new List<DetailCloudInstanceData>();
		} else {
			instanceData.Clear();
		}


		Vector3 startSpot;
		Vector3 norm;

		Vector3 hSize = size * 0.5f;


		if( castMesh == null ) { Random.state = r; return; }

		for( int i = 0; i < instanceCount; i++ ) {

			rayCount = 0;

			// Seeding per index keeps each instance's spot independent of how many instances came
			// before.
			Random.InitState( _seed + i );
			// Origins lie on the box's -z face; a ray of length size.z spans its depth.
			startSpot = new Vector3( Random.Range( -hSize.x, hSize.x ), Random.Range( -hSize.y, hSize.y ), -hSize.z );
			r_cast.origin = t.TransformPoint( startSpot );
			if( !castMesh.Raycast( r_cast, out hit, size.z ) ) {
				continue;
			}

			bbMeshUtility.MeshHitPoint mHit = bbMeshUtility.GetDistanceFromMesh( targetMesh.sharedMesh, hit.point, castMesh.transform.localToWorldMatrix );

			//smooth the result with extra rays thrown out in a random area
			if( smoothRadius > 0 && smoothIterations > 1 ) {
				for( int j = 0; j < smoothIterations; j++ ) {
					Random.InitState( _seed + i + j );
					r_cast.origin = t.TransformPoint( startSpot + (Vector3)( Random.insideUnitCircle * smoothRadius ) );
					if( castMesh.Raycast( r_cast, out rayResults[rayCount], size.z ) ) {
						rayCount++;
					}
				}
			}

			norm = hit.normal;
			if( rayCount > 0 ) {
				for( int j = 0; j < rayCount; j++ ) {
					norm += rayResults[j].normal;
				}
				norm /= rayCount;
			}


			Random.InitState( _seed + i );

			instanceData.Add( new DetailCloudInstanceData( t.InverseTransformPoint( hit.point ), t.InverseTransformDirection( norm ), _seed + i, mHit.uv, mHit.uv2, 1f ) );

		}


		// Destroy cannot be used outside play mode, hence DestroyImmediate in the editor.
		if( Application.isPlaying ) {
			Destroy( tempCastObject );
		} else {
			DestroyImmediate( tempCastObject );
		}

		hash = GetHashCode();
		if( buildDetailMesh != null ) {
			buildDetailMesh();
		}
		// Restores the caller's random sequence.
		Random.state = r;
	}
}
