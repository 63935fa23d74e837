using System;
using UnityEngine;

/// <summary>A dialog named by its type name, looked up in DialogManager (see DialogManager._initialDialog).</summary>
[Serializable]
public struct DialogReference
{
    [SerializeField]
    private string _typeName;

    public string TypeName
    {
        get { return _typeName; }
    }

    public Dialog Dialog
    {
        get { return string.IsNullOrEmpty(_typeName) ? null : SingletonBehaviour<DialogManager>.Instance.GetDialog(this); }
    }
}
