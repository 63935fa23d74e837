/*
 * Defines a timed spline through control points that each carry tension, bias, continuity and
 * speed. The points are sorted by time, and the chord lengths between neighbours are cached. To
 * sample, the spline finds the segment whose times enclose the query, builds Hermite tangents from
 * the neighbouring points and blends. A dirty flag, or a length cache that no longer matches the
 * point count, makes SampleSpline call Initialize first. SetAverageVelocity derives each point's
 * time from the chord lengths.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class KBSPoint
{
    public Vector3 position;    
    public float time;
    [Range( -1, 1 )]
    public float tension;
    [Range( -1, 1 )]
    public float bias;
    [Range( -1, 1 )]
    public float continuity;
    /// <summary>
    /// Divides the chord length leading into this point in SetAverageVelocity, so a larger value
    /// gives that segment less time.
    /// </summary>
    public float speed = 1;
}
[System.Serializable]
public class KBSpline
{
    [SerializeField]
    private List<KBSPoint> controlPoints;
    public bool closed;
    public int curveSteps = 20;
    public List<Vector3> points;
    /// <summary>
    /// Set by the ControlPoints setter and AddKBPoint, and cleared only in SampleSpline; editing
    /// the returned list in place does not set it.
    /// </summary>
    private bool _dirty = true;
    private float _totalLength;
    private float[] _lengths;
    private float _totalTime;
    public List<KBSPoint> ControlPoints
    {
        // Returns the live list, not a copy.
        get { return controlPoints; }
        set
        {
            controlPoints = value;
            _dirty = true;
        }
    }

    public float TotalLength
    {
        get { return _totalLength; }
    }
    public float TotalTime
    {
        // Stays 0 until Initialize has run.
        get { return _totalTime; }
    }
    public void AddKBPoint( Vector3 pos, float tension, float bias, float continuity )
    {
        if (controlPoints == null)
        {
            controlPoints = new List<KBSPoint>();
        }
        KBSPoint kbsPoint = new KBSPoint();
        kbsPoint.position = pos;
        kbsPoint.tension = tension;
        kbsPoint.bias = bias;
        kbsPoint.continuity = continuity;
        controlPoints.Add( kbsPoint );
        _dirty = true;
    }
    /// <summary>
    /// For example, points at x = 0, 10 and 30 with speed 1 and velocity 5 give times 0, 2 and 6.
    /// Velocity 0 gives infinite times through float division rather than an exception.
    /// </summary>
    public void SetAverageVelocity(float velocity)
    {
        if ( controlPoints != null && controlPoints.Count > 0 )
        {
            float time = 0;
            controlPoints[0].time = 0;
            // Lengths follow the current list order; Initialize then re-sorts by the new times.
            CalculateLengths();
            for( int i = 0; i < _lengths.Length; i++ )
            {
                time += _lengths[i] / controlPoints[i + 1].speed;
                controlPoints[i + 1].time = time / velocity;
            }
            Initialize();
        }
    }
    public void Initialize()
    {
        if( controlPoints != null && controlPoints.Count > 0)
        {
            // List.Sort is not stable, so points with equal times may swap places.
            controlPoints.Sort( ( a, b ) =>
            {
                return a.time.CompareTo( b.time );
            } );
            CalculateLengths();
            // After sorting, the last time is the largest, and it becomes the spline's duration.
            _totalTime = controlPoints[controlPoints.Count - 1].time;
        }
    }
    public void Clear()
    {
        controlPoints.Clear();
        _lengths = new float[0];
        _totalLength = 0;
    }
    void CalculateLengths()
    {
        _totalLength = 0;
        if ( controlPoints != null && controlPoints.Count > 0)
        {
            // n points give n - 1 straight-line chord lengths, not arc lengths along the curve.
            _lengths = new float[controlPoints.Count - 1];
        }
        else
        {
            _lengths = new float[0];
            return;
        }
        for ( int i = 1; i < controlPoints.Count; i++ )
        {
            _lengths[i-1] = ( controlPoints[i].position - controlPoints[i - 1].position ).magnitude;
            _totalLength += _lengths[ i - 1 ];
        }
    }
    public int SampleSpline(float time, out Vector3 result)
    {
        if ( controlPoints == null || controlPoints.Count == 0 )
        {
            result = Vector3.zero;
            return -1;
        }
        if( _dirty || _lengths == null || _lengths.Length != ( controlPoints.Count - 1 ) )
        {
            Initialize();
            _dirty = false;
        }
        // Returns the index of the segment used, or the clamped endpoint's index. The low clamp
        // tests 0 rather than the first point's time.
        if ( time >= controlPoints[controlPoints.Count - 1].time )
        {
            result = controlPoints[controlPoints.Count - 1].position;
            return controlPoints.Count - 1;
        }
        if ( time <= 0 )
        {
            result = controlPoints[ 0 ].position;
            return 0;
        }
        int n = controlPoints.Count;
        // For the last index i = n - 1 of a closed spline, the early return guarantees time <
        // controlPoints[i].time, so the check stops before indexing i + 1.
        int c = controlPoints.Count - ( closed ? 0 : 1 );
        int last = c - 1;
        for( int i = 0; i < c; i++ )
        {
            if ( i > last || time < controlPoints[i].time || time > controlPoints[i + 1].time ) continue;
            int ip = i - 1;
            if ( ip < 0 )
            {
                // At the open start the previous point falls back to point i itself.
                ip = closed ? n - 1 : i;
            }
            var pm = controlPoints[ ip ];
            ip = i + 1;
            if ( ip > n-1 )
            {
                ip = closed ? 0 : i;
            }
            var pp = controlPoints[ ip ];
            ip++;
            if ( ip > n - 1 )
            {
                // At the open end the point after next falls back to point i, not to pp.
                ip = closed ? 0 : i;
            }
            var pp2 = controlPoints[ ip ];
            float tension = controlPoints[i].tension;
            float continuity = controlPoints[i].continuity;
            float bias = controlPoints[i].bias;
            // Tangent leaving point i, built from its own parameters; with all of them zero it is
            // half of next minus previous (for points at x = 0, 10 and 30 with i = 1, this gives
            // 15), and tension 1 makes it zero.
            Vector3 tm = 0.5f * ( 1 - tension ) *
                ( ( 1 + bias ) * ( 1 - continuity ) * ( controlPoints[i].position - pm.position ) +
                ( 1 - bias ) * ( 1 + continuity ) * ( pp.position - controlPoints[i].position ) );

            tension = pp.tension;
            continuity = pp.continuity;
            bias = pp.bias;
            // Tangent arriving at point i + 1, built from that point's parameters.
            Vector3 tp = 0.5f * ( 1 - tension ) *
                ( ( 1 + bias ) * ( 1 + continuity ) * ( pp.position - controlPoints[i].position ) +
                ( 1 - bias ) * ( 1 - continuity ) * ( pp2.position - pp.position ) );
            // Maps the time into 0..1 across the segment; equal endpoint times give 0.
            float value = Mathf.InverseLerp( controlPoints[i].time, controlPoints[i + 1].time, time );
            result = Interpolate( value, controlPoints[i].position, pp.position, tm, tp );
            return i;
        }
        // Reached when the time lies before the first point's time, for example sampling at 1 when
        // the first point is timed at 2.
        result = Vector3.zero;
        return -1;
    }
    Vector3 Interpolate( float t, Vector3 p1, Vector3 p2, Vector3 r1, Vector3 r2 )
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return p1 * ( 2 * t3 - 3 * t2 + 1 ) +
            r1 * ( t3 - 2 * t2 + t ) +
            p2 * ( -2 * t3 + 3 * t2 ) +
            r2 * ( t3 - t2 );
    }
    public void DrawGizmos( int curveSteps )
    {
        // Reads TotalTime before any sampling, so the spline needs to have been initialized or
        // every sample lands on the first point.
        float timeStep = TotalTime / curveSteps;
        Gizmos.color = new Color( 1, 1, 1, 0.5f );
        for ( int i = 0; i < curveSteps; i++ )
        {
            Vector3 v;
            if ( SampleSpline( i * timeStep, out v ) >= 0 )
            {
                Gizmos.DrawWireSphere( v, 1 );
            }
        }
        if( ControlPoints != null )
        {
            Gizmos.color = Color.red;
            for( int i = 0; i < ControlPoints.Count; i++ )
            {
                Gizmos.DrawWireSphere( ControlPoints[i].position, 2 );
            }
        }
    }
}
