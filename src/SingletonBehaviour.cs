using UnityEngine;

/// <summary>A MonoBehaviour of which one instance is registered and reachable through the static Instance.</summary>
public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
    protected static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }

            return _instance;
        }
    }

    public static bool HasInstance
    {
        get { return Instance != null; }
    }

    public virtual void Awake()
    {
        _instance = (T)this;
    }

    public virtual void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
