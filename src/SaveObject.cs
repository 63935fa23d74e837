/*
 * Records one scene object's name, prefab, active flag and save index, plus its transform when it
 * has a prefab, together with the SaveData entries attached by AddData and looked up by name
 * through GetData.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class SaveObject {
    public string name;
    // Only used to instantiate prefab if it's missing
    public string prefab;

    public bool active;

    public int index;

    // If object uses prefab, save position and rotation
    public Vector3 p;
    public Vector3 r;
    public Vector3 s;

    public List<SaveData> saveData = new List<SaveData>();

    public SaveObject(SaveTarget target) {
        name = target.name;
        prefab = target.prefab;
        active = target.gameObject.activeSelf;
        index = target.SaveIndex;
        var transform = target.transform;
        // Objects without a prefab keep zero vectors for position, rotation and scale.
        if (HasPrefab && transform!=null) {
            p = Round(transform.position);
            r = Round(transform.eulerAngles);
            s = Round(transform.localScale);
            
        }
    }

    private static Vector3 Round(Vector3 vector) {
        // Every saved position, rotation and scale passes through this with a step of 0.1.
        return RetroMath.QuantizeRound(vector, .1f);
    }

    public void AddData(List<SaveData> data) {
        saveData.AddRange(data);
    }
    
    public virtual bool HasPrefab {
        // An empty prefab string still counts as having a prefab; only null does not.
        get { return prefab != null;}
    }

    public bool GetData(string dataName, out SaveData saveData) {
        if (this.saveData == null) {
            saveData = null;
        }
        else {
            // Takes the first entry whose name matches; a null list or no match gives null and
            // false.
            saveData = this.saveData.Find(d => d.name == dataName);
        }
        
        return saveData != null;
    }
}
