/*
 * Captures a savable component's class name and enabled state for serialization; the constructor
 * leaves both payload strings unset.
 */
using System;

[Serializable]
public class SaveData {

#region Variables
    public string name;
    public bool enabled;
    public string saveData;
    public string customData;
#endregion

    public SaveData(ISavable savable) {
        var monoBehaviour = savable as UnityEngine.MonoBehaviour;
        enabled = monoBehaviour.enabled;
        name = savable.SaveClassName;
    }
}
