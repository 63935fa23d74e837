/*
 * Runs IInitializable objects once each, grouped by InitializerOrder and kept in registration
 * order within a group. Register inserts entries into one list, and Initialize drains that list
 * from the front. After the first Initialize, a later Register in play mode creates a
 * _StartInitializer GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Initializer
{
    private static bool _isStarted = false;

    private static bool _isInitializing = false;

    /// <summary>
    /// _insertIndex[k] marks the end of group k in _initializables, which is the count of entries
    /// in groups 0 through k, and enum values serve as the indexes.
    /// </summary>
    private static int[] _insertIndex = new int[Enum.GetValues(typeof(InitializerOrder)).Length];

    private static List<IInitializable> _initializables = new List<IInitializable>();

    private static StartInitializer _startInitializer;

    public static bool IsStarted
    {
        get { return _isStarted; }
    }

    public static bool IsInitializing
    {
        get { return _isInitializing; }
    }

    public static void Reset()
    {
        _isStarted = false;
        _isInitializing = false;

        for (int i = 0; i < _insertIndex.Length; i++)
        {
            _insertIndex[i] = 0;
        }

        _initializables.Clear();
    }

    public static void Register(IInitializable initializable, InitializerOrder order = InitializerOrder.Default)
    {
        if (_initializables.Contains(initializable))
        {
            return;
        }

        _isInitializing = true;

        int index = _insertIndex[(int)order];

        // Example with two orders: registering A with order 1 on an empty list inserts it at 0 and
        // sets the points to [0,1]. Registering B with order 0 then inserts at 0, giving [B, A]
        // and points [1,2].
        _initializables.Insert(index, initializable);

        for (int i = (int)order; i < _insertIndex.Length; i++)
        {
            _insertIndex[i]++;
        }

        QueueInitializeOnStart();
    }

    public static void Deregister(IInitializable initializable)
    {
        int index = _initializables.IndexOf(initializable);

        if (index < 0)
        {
            return;
        }

        _initializables.Remove(initializable);

        for (int i = 0; i < _insertIndex.Length; i++)
        {
            // Only points past the removed slot shift back, because entries before it did not
            // move.
            if (_insertIndex[i] > 0 && _insertIndex[i] > index)
            {
                _insertIndex[i]--;
            }
        }
    }

    public static void QueueInitializeOnStart()
    {
        // Initialize clears _startInitializer, so at most one such object is created per pending
        // batch.
        if (_isStarted && _startInitializer == null && Application.isPlaying)
        {
            GameObject initializerObject = new GameObject("_StartInitializer");

            _startInitializer = initializerObject.AddComponent<StartInitializer>();
        }
    }

    public static void Initialize()
    {
        _startInitializer = null;

        while (_initializables.Count > 0)
        {
            IInitializable initializable = _initializables[0];

            // Removing the entry before calling it lets its Initialize register new objects, which
            // this same loop then runs.
            Deregister(initializable);

            if (initializable != null)
            {
                initializable.Initialize();
            }
        }

        _isStarted = true;
    }
}
