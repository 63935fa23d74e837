/*
 * Inspector property attribute that carries an insert-item string, which is empty when the
 * parameterless constructor is used.
 */
using UnityEngine;

public class ObjectiveKeyAttribute : PropertyAttribute
{
    private string _insertItem;
    
    public ObjectiveKeyAttribute()
    {
        _insertItem = string.Empty;
    }

    public ObjectiveKeyAttribute(string insertItem)
    {
        _insertItem = insertItem;
    }

    public string InsertItem => _insertItem;
}
