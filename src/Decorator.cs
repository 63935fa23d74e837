/*
 * Base for objects attached to a grid cell. On spawn each finds the cell under its position
 * through DecoratorManager and registers there, and on recycle it unregisters. A static list
 * tracks enabled instances so RemoveAllFromCell can recycle every one belonging to a given cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Decorator: MonoBehaviour, ISpawnable
{
    [Tooltip("The group of this road type.")]
    [SerializeField]
    [BitFlags]
    private int _group = 1;
    private DecoratorCell _cell;
	private static List<Decorator> _decorators = new List<Decorator>();

    public int Group { get { return _group; } }
    public DecoratorCell Cell { get { return _cell; } }
    /// <summary>
    /// Before OnSpawn has assigned a cell, this yields the default coordinate.
    /// </summary>
    public HexCoordinate Coordinate { get { return Cell == null ? default(HexCoordinate) : Cell.Coordinate; } }

    abstract public void UpdateDecorator();

    public static void RemoveAllFromCell(DecoratorCell cell)
    {
        for (int i = 0; i < _decorators.Count; i++)
        {
            if (_decorators[i].Cell == cell)
                ObjectFactory.Recycle(_decorators[i].gameObject);
        }
    }

    public virtual void OnRecycle ()
    {
        _cell.UnregisterDecorator(this);
    }

    public virtual void OnSpawn ()
    {
        // Requires a DecoratorManager instance and the transform already placed, since the cell is
        // picked from the current position.
        _cell = SingletonBehaviour<DecoratorManager>.Instance.GetCellAtPosition(transform.position);
        _cell.RegisterDecorator(this);
    }

    private void OnEnable ()
    {
        // Unity's overloaded equality makes destroyed objects compare equal to null, so stale
        // entries are pruned here.
        _decorators.RemoveAll(s => s == null);
        if (!_decorators.Contains(this))
            _decorators.Add(this);
    }

    private void OnDisable ()
    {
        _decorators.RemoveAll(s => s == null || s == this);
        if (SingletonBehaviour<DecoratorManager>.HasInstance)
            SingletonBehaviour<DecoratorManager>.Instance.Remove(this);
    }

    public virtual void OnAddedToMyCell(Decorator decorator)
    {
    }
}
