using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Fades the renderers below it in or out; they are bound on first use and rebound after ClearBindings.</summary>
public class OpacityAnimator : MonoBehaviour, IVisibilityAnimator
{
    [SerializeField] private float _fadeTime = 0.5f;

    private readonly List<Renderer> _bindings = new List<Renderer>();
    private float _opacity = 1f;
    private Coroutine _fadeRoutine;

    public bool IsRunning
    {
        get { return _fadeRoutine != null; }
    }

    public void ClearBindings()
    {
        _bindings.Clear();
    }

    public void SetVisibility(bool visible, bool immediate)
    {
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }

        float target = visible ? 1f : 0f;
        if (immediate || !enabled || !gameObject.activeInHierarchy)
        {
            ApplyOpacity(target);
        }
        else
        {
            _fadeRoutine = StartCoroutine(FadeRoutine(target));
        }
    }

    private IEnumerator FadeRoutine(float target)
    {
        float start = _opacity;
        for (float elapsed = 0f; elapsed < _fadeTime; elapsed += Time.deltaTime)
        {
            ApplyOpacity(Mathf.Lerp(start, target, elapsed / _fadeTime));
            yield return null;
        }

        ApplyOpacity(target);
        _fadeRoutine = null;
    }

    private void ApplyOpacity(float opacity)
    {
        _opacity = opacity;
        if (_bindings.Count == 0)
        {
            GetComponentsInChildren(true, _bindings);
        }

        for (int i = 0; i < _bindings.Count; i++)
        {
            if (_bindings[i] != null)
            {
                _bindings[i].material.color = _bindings[i].material.color.WithAlpha(opacity);
            }
        }
    }
}
