using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>The ping of a mine sweep: grows out to the sweep radius, then reveals the mines and fades out.</summary>
public class MineSweeperEffect : MonoBehaviour
{
    [SerializeField] private float _secondsPerCell = 0.25f;
    [SerializeField] private float _fadeTime = 0.5f;

    private readonly UnityEvent _onRevealMines = new UnityEvent();
    private int _radius = 1;
    private bool _isPinging;

    public UnityEvent OnRevealMines
    {
        get { return _onRevealMines; }
    }

    public bool IsPinging
    {
        get { return _isPinging; }
    }

    public void SetRadius(int radius)
    {
        _radius = radius;
    }

    private void OnEnable()
    {
        _isPinging = true;
        StartCoroutine(PingRoutine());
    }

    private IEnumerator PingRoutine()
    {
        // starts a frame after spawning, once the radius is set and the spawner listens
        transform.localScale = Vector3.zero;
        yield return null;

        Vector3 fullScale = Vector3.one * _radius;
        float duration = Mathf.Max(_radius, 1) * _secondsPerCell;
        for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
        {
            transform.localScale = fullScale * (elapsed / duration);
            yield return null;
        }

        transform.localScale = fullScale;
        _onRevealMines.Invoke();

        yield return new WaitForSeconds(_fadeTime);
        _isPinging = false;
    }
}
