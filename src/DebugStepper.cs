/*
 * Replays a list of line segments one at a time as debug lines, at a fixed rate, and loops back to
 * the start when the list runs out. Callers Clear the list and then AddStep their segments; Update
 * draws the next segment once enough time has built up. Context menu entries add a test circle,
 * log the step count, or rewind to the start.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugStepper : SingletonBehaviour<DebugStepper>
{
    int _stepIndex;
    float _stepTime;
    List<Step> _steps = new List<Step>();

    [SerializeField] int _stepsPerSecond = 2;
    [SerializeField] bool _play = true;

    public class Step
    {
        public Vector3 posA;
        public Vector3 posB;
        public Color color;

        public Step(Vector3 posA, Vector3 posB, Color color)
        {
            this.posA = posA;
            this.posB = posB;
            this.color = color;
        }
    }

    public void Clear()
    {
        _stepIndex = 0;
        _steps.Clear();
    }

    public void AddStep(Vector3 posA, Vector3 posB, Color color)
    {
        _steps.Add(new Step(posA, posB, color));
    }

    [ContextMenu("Test")]
    void Test()
    {
        Clear();

        const int total = 50;
        const int size = 50;
        float angle = 0;
        // Dividing by total - 1 makes each step 2π/49, so the 50 steps cover a little more than a
        // full turn and the last segment overlaps the first.
        float stepSize = 2 * Mathf.PI / (total - 1);
        for (int i = 0; i < total; ++i)
        {
            AddStep(new Vector3(size * Mathf.Cos(angle), size * Mathf.Sin(angle), 0), new Vector3(size * Mathf.Cos(angle + stepSize), size * Mathf.Sin(angle + stepSize), 0), Color.blue);
            angle += stepSize;
        }
    }

    [ContextMenu("Report")]
    void Report()
    {
        Debug.Log(_steps.Count + " steps in DebugStepper");
    }

    [ContextMenu("Restart")]
    void Restart()
    {
        _stepIndex = 0;
    }

    void Update()
    {
        if (!_play || _steps.Count < 1)
        {
            return;
        }

        _stepTime += Time.deltaTime;
        // At the default 2 steps per second the interval is 0.5 s.
        if (_stepTime < (1.0f / _stepsPerSecond))
        {
            return;
        }
        // The interval is subtracted rather than the timer being reset, so leftover time carries
        // over and timing does not drift. At most one step is drawn per frame, so a long frame is
        // worked off over the frames that follow.
        _stepTime -= 1.0f / _stepsPerSecond;

        // The wrap is checked before drawing, which also handles the index left equal to Count
        // after the last step was drawn.
        if (_stepIndex >= _steps.Count)
        {
            _stepIndex = 0;
        }

        for (int i = 0; i < 10; i++)
        {
            // Each line lasts five step intervals, e.g. 2.5 s at 2 steps per second, so about five
            // recent segments stay visible as a trail.
            Debug.DrawLine(_steps[_stepIndex].posA, _steps[_stepIndex].posB, _steps[_stepIndex].color, (5.0f / _stepsPerSecond));
        }

        ++_stepIndex;
    }
}
