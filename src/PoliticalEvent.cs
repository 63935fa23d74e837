/*
 * Holds the inspector-set content of one political news item and exposes it as INewspaperData.
 * Execute first notifies every IScenarioEventExecuteListener on the same GameObject, then queues
 * this item in the UI manager's newspaper dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PoliticalEvent : MonoBehaviour, INewspaperData
{
    [SerializeField]
    private PoliticalEventType _politicalEventType;

    [SerializeField]
    private Sprite _image;

    [SerializeField] private string[] _bullets;

    [SerializeField]
    private string _headline = "AMAZING NEWS!";

    [SerializeField] [TextArea]
    private string _body = "If you read this then you'll understand why it's so amazing.";
    
    public PoliticalEventType PoliticalEventType => _politicalEventType;

    public Sprite Image => _image;

    public string Headline => _headline;

    public string Body => _body;

    /// <summary>
    /// Read-only wrapper over the serialized array, not a copy.
    /// </summary>
    public IList<string> Bullets => Array.AsReadOnly(_bullets);

    public void Execute()
    {
        IScenarioEventExecuteListener[] listeners = GetComponents<IScenarioEventExecuteListener>();
        for (int i = 0; i < listeners.Length; i++)
            listeners[i].OnMyScenarioEventExecute();

        SingletonBehaviour<UIManager>.Instance.NewspaperDialog.Add(this);
    }
}
