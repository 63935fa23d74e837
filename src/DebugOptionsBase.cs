using System.Reflection;
using UnityEngine;

/// <summary>Base of the scene's debug options component: one registered instance read through static properties of the subclass,
/// and, in debug builds, a panel (shown with the toggle key when ShouldShow allows) that flips its bool options.</summary>
public abstract class DebugOptionsBase<T> : SingletonBehaviour<T> where T : DebugOptionsBase<T>
{
    [SerializeField] private KeyCode _toggleKey = KeyCode.F11;

    private bool _isPanelOpen;

    protected abstract bool ShouldShow();

    private void Update()
    {
        if (Runtime.IsDebug && Input.GetKeyDown(_toggleKey))
        {
            _isPanelOpen = !_isPanelOpen;
        }
    }

    private void OnGUI()
    {
        if (!Runtime.IsDebug || !_isPanelOpen || !ShouldShow())
        {
            return;
        }

        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            if (field.FieldType == typeof(bool))
            {
                bool value = (bool)field.GetValue(this);
                if (GUILayout.Button(field.Name.Titelize() + (value ? ": On" : ": Off")))
                {
                    field.SetValue(this, !value);
                }
            }
        }
    }
}
