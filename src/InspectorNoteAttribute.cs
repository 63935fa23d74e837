using UnityEngine;

/// <summary>Draws a heading and a note above a field in the inspector.</summary>
public class InspectorNoteAttribute : PropertyAttribute
{
    public readonly string header;
    public readonly string note;

    public InspectorNoteAttribute(string header, string note)
    {
        this.header = header;
        this.note = note;
    }
}
