using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Short texts that rise and fade over a cell (e.g. goods used or gained at the turn's end).</summary>
public class FeedbackIconDisplay : MonoBehaviour
{
    private class Feedback
    {
        public Text text;
        public Vector3 position;
        public float startTime;
    }

    [SerializeField]
    private Text _feedbackPrefab;
    [SerializeField]
    private float _duration = 1.5f;
    [SerializeField]
    private float _riseHeight = 5.0f;

    private List<Feedback> _feedbacks = new List<Feedback>();

    public void ShowFeedback(string text, Cell cell)
    {
        Feedback feedback = new Feedback { text = Instantiate(_feedbackPrefab, transform), position = cell.Position, startTime = Time.realtimeSinceStartup };
        feedback.text.gameObject.SetActive(true);
        feedback.text.text = text;
        _feedbacks.Add(feedback);
        Place(feedback, 0.0f);
    }

    private void Update()
    {
        for (int i = _feedbacks.Count - 1; i >= 0; i--)
        {
            float t = (Time.realtimeSinceStartup - _feedbacks[i].startTime) / _duration;
            if (t >= 1.0f)
            {
                Destroy(_feedbacks[i].text.gameObject);
                _feedbacks.RemoveAt(i);
            }
            else
            {
                Place(_feedbacks[i], t);
            }
        }
    }

    private void Place(Feedback feedback, float t)
    {
        RectTransform rectTransform = feedback.text.rectTransform;
        Vector2 viewportPosition = GameCamera.Instance.MainCamera.WorldToViewportPoint(feedback.position + Vector3.up * (_riseHeight * t));
        rectTransform.anchorMin = viewportPosition;
        rectTransform.anchorMax = viewportPosition;
        rectTransform.anchoredPosition = Vector2.zero;

        Color color = feedback.text.color;
        color.a = 1.0f - t;
        feedback.text.color = color;
    }
}
