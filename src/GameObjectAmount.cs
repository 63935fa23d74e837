using System;
using UnityEngine;

/// <summary>A prefab and how many of it (e.g. the units a garrison starts with).</summary>
[Serializable]
public class GameObjectAmount
{
    [SerializeField]
    private GameObject _gameObject;
    [SerializeField]
    private int _amount = 1;

    public GameObject GameObject { get { return _gameObject; } }
    public int Amount { get { return _amount; } }
}
