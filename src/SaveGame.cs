/*
 * Holds one serializable save snapshot: the scene it was created for, a skirmish key taken from
 * the game manager, a campaign set afterwards through SetCampaign, and the saved objects appended
 * by AddObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveGame {
    #region Variables

    [SerializeField]
    string _scene;

    [SerializeField]
    string _skirmishKey;

    [SerializeField]
    string _campaign;

    [SerializeField]
    List<SaveObject> _objects = new List<SaveObject>();

    #endregion

    public SaveGame(string scene) {
        _scene = scene;
        // Without a live manager holding skirmish data, the key is an empty string rather than
        // null.
        if (GameManager.HasInstance && GameManager.Instance.HasSkirmishData) {
            _skirmishKey = GameManager.Instance.SkirmishData.ToKeyCode();
        }
        else {
            _skirmishKey = string.Empty;
        }
    }

    public string Scene { get { return _scene; } }
    public string SkirmishKey { get { return _skirmishKey; } }
    public string Campaign { get { return _campaign; } }
    public List<SaveObject> Objects { get { return _objects; } }

    public void SetCampaign(string campaign) {
        _campaign = campaign;
    }

    public void AddObject(SaveObject saveObject) {
        _objects.Add(saveObject);
    }
}
