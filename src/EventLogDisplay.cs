using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The HUD's event log: the latest messages, newest last, each fading out after a while; clicking one with a position moves the camera there.</summary>
public class EventLogDisplay : MonoBehaviour
{
    private class Message
    {
        public string text;
        public Vector3? position;
        public float time;
    }

    [SerializeField]
    private RectTransform _container;
    [SerializeField]
    private Button _messagePrefab;
    [SerializeField]
    private int _maxMessages = 5;
    [SerializeField]
    private float _messageDuration = 8.0f;

    private List<Message> _messages = new List<Message>();
    private ChildPool<Button> _messageButtons;

    public void AddMessage(string message)
    {
        Add(message, null);
    }

    public void AddMessage(string message, Vector3 position)
    {
        Add(message, position);
    }

    public void AddMessage(string title, string detail)
    {
        Add(title + "\n" + detail, null);
    }

    public void AddMessage(string title, string detail, Vector3 position)
    {
        Add(title + "\n" + detail, position);
    }

    public void Clear()
    {
        _messages.Clear();
        Refresh();
    }

    private void Add(string text, Vector3? position)
    {
        _messages.Add(new Message { text = text, position = position, time = Time.realtimeSinceStartup });
        if (_messages.Count > _maxMessages)
        {
            _messages.RemoveAt(0);
        }
        Refresh();
    }

    private void Update()
    {
        if (_messages.Count > 0 && Time.realtimeSinceStartup - _messages[0].time > _messageDuration)
        {
            _messages.RemoveAt(0);
            Refresh();
        }
    }

    private void Refresh()
    {
        if (_messageButtons == null)
        {
            _messageButtons = new ChildPool<Button>(_container, _messagePrefab.gameObject, 0);
            _messagePrefab.gameObject.SetActive(false);
        }

        _messageButtons.SetElementCount(_messages.Count);
        for (int i = 0; i < _messages.Count; i++)
        {
            Message message = _messages[i];
            Button button = _messageButtons[i];
            button.GetComponentInChildren<Text>(true).text = message.text;
            button.interactable = message.position.HasValue;
            button.onClick.RemoveAllListeners();
            if (message.position.HasValue)
            {
                button.onClick.AddListener(() => GameCamera.Instance.GoTo(message.position.Value, false));
            }
        }
    }
}
