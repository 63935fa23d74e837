/*
 * Tests a KBSpline in the editor. In edit and play mode it loops a test time, and draws gizmos for
 * the sampled curve, its control points and the point at the test time. Two inspector booleans act
 * as one-shot actions that retime the spline or rebuild it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class KBSSpline : MonoBehaviour
{
    public KBSpline spline;
    public float velocity;
    public bool initializeFromVelocity = false;
	public float testTime = 0;
    public float debugScale;
    public bool debug = false;
    public bool debugFromChildren = false;
	void Update()
	{
		// The time resets only after it has passed TotalTime, so one frame may sample past the
		// end; SampleSpline clamps that to the last point.
		if( testTime > spline.TotalTime )
		{
			testTime = 0;
		}
		testTime += Time.deltaTime;
	}
	void OnDrawGizmos()
	{
        if ( debug )
        {
            // Sorts the points by time and sets TotalTime before the samples below depend on it.
            spline.Initialize();
            // Samples run from 0 up to one step short of TotalTime; a negative return means there
            // is no point to draw.
            float timeStep = spline.TotalTime / spline.curveSteps;
            Gizmos.color = new Color( 1, 1, 1, 0.5f );
            for ( int i = 0; i < spline.curveSteps; i++ )
            {
                Vector3 v;
                if ( spline.SampleSpline( i * timeStep, out v ) >= 0 )
                {
                    Gizmos.DrawWireSphere( v, debugScale );
                }
            }
            Gizmos.color = Color.red;
            for ( int i = 0; i < spline.ControlPoints.Count; i++ )
            {
                Gizmos.DrawWireSphere( spline.ControlPoints[i].position, debugScale * 2 );
            }
            Gizmos.color = Color.black;
            Vector3 point;
            if ( spline.SampleSpline( testTime, out point ) >= 0 )
            {
                Gizmos.DrawWireCube( point, Vector3.one * debugScale * 3 );
            }
        }
	}
    private void OnValidate()
    {
        if ( Application.isPlaying )
        {
            spline.Initialize();
        }
        if ( initializeFromVelocity )
        {
            spline.SetAverageVelocity( velocity );
            // Cleared right away, so the flag works as a one-shot inspector button.
            initializeFromVelocity = false;
        }
        if ( debugFromChildren )
        {
            spline.Clear();
            foreach ( Transform child in transform )
            {
                // Children are added in hierarchy order with zero tension, bias and continuity,
                // then timed by velocity.
                spline.AddKBPoint( child.position, 0, 0, 0 );
            }
            spline.SetAverageVelocity( velocity );
            debugFromChildren = false;
        }
    }
	/// <summary>
	/// Cubic Hermite blend: returns p1 at t = 0 and p2 at t = 1; at t = 0.5 the weights are 0.5,
	/// 0.125, 0.5 and -0.125.
	/// </summary>
	Vector3 Interpolate( float t, Vector3 p1, Vector3 p2, Vector3 r1, Vector3 r2 )
	{
		float t2 = t * t;
		float t3 = t2 * t;
		return p1 * ( 2 * t3 - 3 * t2 + 1 ) +
			r1 * ( t3 - 2 * t2 + t ) +
			p2 * ( -2 * t3 + 3 * t2 ) +
			r2 * ( t3 - t2 );
	}
}
