using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Manage GameObject Prototypes allows you to Spawn and Recycle GameObjects as needed and manage pooling and/or memory usage
/// </summary>
[AddComponentMenu("RetroFactories/Object Factory")]
public class ObjectFactory : MonoBehaviour
{
    #region Nested Types

    /// <summary>
    /// Object Factory Prototype
    /// Contains The Object Factory Instances to clone
    /// </summary>
    [Serializable]
    public class ObjectFactoryPrototype
    {
        /// <summary>
        /// GameObject used for our prototype
        /// </summary>
        public GameObject gameObject;

        /// <summary>
        /// How many to spawn and stash when we launch the level
        /// </summary>
        public int prespawn;

        /// <summary>
        /// Behaviour of the prototype upon prespawning
        /// </summary>
        public ObjectFactoryPrespawnType prespawnType;

        /// <summary>
        /// Determine whether this is a prefab or a prototype
        /// </summary>
        public bool isPrefab => !gameObject.scene.IsValid();

        /// <summary>
        /// Used to create a container object to organize this type of Object Factory Instance
        /// </summary>
        public Transform Container { get; set; }

        /// <summary>
        /// Reference to the Object Factory parent
        /// </summary>
        public ObjectFactory objectFactory;

        /// <summary>
        /// Category index of this prototype.
        /// It an index into ObjectFactory._categories list
        /// </summary>
        public int category;

        /// <summary>
        /// Gets the name of this prototype GameObject
        /// </summary>
        public string name => gameObject != null ? gameObject.name : string.Empty;

        /// <summary>
        /// Maximum cloned instances allowed.
        /// </summary>
        public int maxCount;

        /// <summary>
        /// Defines behaviour of this prototype when it reaches the max instance count
        /// </summary>
        public MaxCountBehaviour maxCountBehaviour;

        /// <summary>
        /// Defines what to do when recycling instances of the prototype
        /// </summary>
        public RecycleBehaviour recycleBehaviour;

        /// <summary>
        /// Time of last spawn
        /// </summary>
        [NonSerialized] public float lastSpawn;

        #region Constructors

        /// <summary>
        /// Initialize with the provided GameObject
        /// </summary>
        /// <param name="newGameObject"></param>
        public ObjectFactoryPrototype(GameObject newGameObject)
        {
            gameObject = newGameObject;
        }

        /// <summary>
        /// Initialize with the provided GameObject and Category index
        /// </summary>
        /// <param name="newGameObject"></param>
        /// <param name="newCategory"></param>
        public ObjectFactoryPrototype(GameObject newGameObject, int newCategory)
        {
            gameObject = newGameObject;
            category = newCategory;
        }

        #endregion

        /// <summary>
        /// Gets the index into the pool for the provided prototype instance
        /// </summary>
        /// <param name="prototype"></param>
        /// <returns></returns>
        public int GetIndex(ObjectFactoryInstance prototype)
        {
            List<ObjectFactoryInstance> objects;
            if (Pool.TryGetValue(name, out objects))
                return objects.FindIndex(i => i == prototype);

            return -1;
        }
    }

    /// <summary>
    /// Max Count Behaviour defines behaviour when more instances are requested than what's allowed
    /// </summary>
    public enum MaxCountBehaviour
    {
        /// <summary>
        /// Ignore max count limit and allow the instance to be spawned
        /// </summary>
        IgnoreMaxCount,

        /// <summary>
        /// Recycle the instance that was spawned first
        /// </summary>
        RecycleOldest,

        /// <summary>
        /// Recycle the instance that was most recently spawned
        /// </summary>
        RecycleYoungest,

        /// <summary>
        /// Stop spawning and return and empty object
        /// </summary>
        StopSpawning,

        /// <summary>
        /// Only one instance of this object is allowed
        /// </summary>
        Singleton = 1000,
    }

    public enum RecycleBehaviour
    {
        Pool,
        Destroy,
    }

    /// <summary>
    /// An Object Proxy defines a veil over the list of objects.
    /// A proxy allows you to assign different variants of an object (i.e. coin touch effects)
    /// </summary>
    [Serializable]
    public class ObjectProxy
    {
        [Serializable]
        public class ObjectProxyItem
        {
            /// <summary>
            /// Object prototype name
            /// </summary>
            [ObjectFactoryPrototypeAttribute]
            public string prototypeName;

            /// <summary>
            /// Proxy Item weight used for calculating randum factor
            /// </summary>
            [Range(0, 1)]
            public float weight = 1f;
        }

        /// <summary>
        /// Proxy Object name
        /// </summary>
        public string name;

        /// <summary>
        /// List of object prototypes that this proxy is served by
        /// </summary>
        public List<ObjectProxyItem> factoryPrototypes;

        float[] weights;

        /// <summary>
        /// Get a random proxy wrapped object prototype
        /// </summary>
        /// <returns></returns>
        public string GetPrototype(int variant)
        {
            if (variant < 0)
            {
                if (weights == null || weights.Length != factoryPrototypes.Count)
                {
                    weights = factoryPrototypes.ConvertAll(p => p.weight).ToArray();
                }

                return factoryPrototypes[RetroMath.WeightedRandomNumber(weights)].prototypeName;
            }

            return factoryPrototypes[variant % factoryPrototypes.Count].prototypeName;
        }
    }

    #endregion

    #region Static
    /// <summary>
    /// List of all Object Factories
    /// </summary>
    public static List<ObjectFactory> objectFactories;

    static bool appClosing = false;

    /// <summary>
    /// Registered object proxies
    /// </summary>
    static List<ObjectProxy> proxies;

    /// <summary>
    /// Gets whether the application is closing
    /// </summary>
    public static bool AppClosing => appClosing;

    /// <summary>
    /// Gets whether the Object Factories are debugging
    /// </summary>
    public static bool IsDebug => objectFactories != null && objectFactories.Count > 0 && objectFactories[0]._debug;

    /// <summary>
    /// Adds an object factory to the static registry
    /// </summary>
    /// <param name="objectFactory"></param>
    public static void AddFactory(ObjectFactory objectFactory)
    {
        if (objectFactories == null)
            objectFactories = new List<ObjectFactory>();

        if (objectFactory != null && !objectFactories.Contains(objectFactory))
        {
            objectFactories.Add(objectFactory);
            Dirty();
        }
    }

    /// <summary>
    /// Removes an object factory from the static registry
    /// </summary>
    /// <param name="objectFactory"></param>
    public static void RemoveFactory(ObjectFactory objectFactory)
    {
        if (objectFactories != null)
        {
            objectFactories.RemoveAll(o => o == objectFactory);
            Dirty();
        }
    }

    static Dictionary<string, ObjectFactoryPrototype> _prototypes;

    /// <summary>
    /// Gets a collection of all Object Factory Prototypes
    /// </summary>
    public static Dictionary<string, ObjectFactoryPrototype> Prototypes
    {
        get
        {
            if (_prototypes == null)
            {
                _prototypes = new Dictionary<string, ObjectFactoryPrototype>();
                if (objectFactories == null)
                    objectFactories = new List<ObjectFactory>();

                objectFactories.RemoveAll(o => o == null);

                for (int i = 0; i < objectFactories.Count; i++)
                {
                    foreach (var kvp in objectFactories[i].prototypes)
                    {
                        if (_prototypes.ContainsKey(kvp.Key))
                        {
                            Debug.LogWarning(string.Format("Duplicate prototype found {0}", kvp.Key));
                        }
                        else
                        {
                            kvp.Value.objectFactory = objectFactories[i];
                            _prototypes.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }

            return _prototypes;
        }
    }

    static Dictionary<string, List<ObjectFactoryInstance>> _pool;

    /// <summary>
    /// Gets a collection of pooled object instances
    /// </summary>
    public static Dictionary<string, List<ObjectFactoryInstance>> Pool
    {
        get
        {
            if (_pool == null)
            {
                _pool = new Dictionary<string, List<ObjectFactoryInstance>>();
                objectFactories.RemoveAll(o => o == null);

                for (int i = 0; i < objectFactories.Count; i++)
                {
                    foreach (var kvp in objectFactories[i].pool)
                    {
                        if (_pool.ContainsKey(kvp.Key))
                        {
                            Debug.LogWarning(string.Format("Duplicate prototype found {0}", kvp.Key));
                        }
                        else
                        {
                            _pool.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }

            return _pool;
        }
    }
    #endregion

    [FormerlySerializedAs("factoryPrototypes")] [SerializeField] List<ObjectFactoryPrototype> _factoryPrototypes;
    [FormerlySerializedAs("categories")] [SerializeField] List<string> _categories;
    [FormerlySerializedAs("objectProxies")] [SerializeField] List<ObjectProxy> _objectProxies;
    [FormerlySerializedAs("debug")] [SerializeField] bool _debug;
    [SerializeField] bool _requireObjectFactoryInstances;

    /// <summary>
    /// Gets a collection of factory prototypes
    /// </summary>
    public ReadOnlyCollection<ObjectFactoryPrototype> FactoryPrototypes => new ReadOnlyCollection<ObjectFactoryPrototype>(_factoryPrototypes);

    /// <summary>
    /// Gets a collection of category names
    /// </summary>
    public ReadOnlyCollection<string> Categories => new ReadOnlyCollection<string>(_categories);

    /// <summary>
    /// Used to gather prototype information from the inspector
    /// Allows you to define the categories of the different prototypes 
    /// </summary>
    Dictionary<string, ObjectFactoryPrototype> prototypes;

    /// <summary>
    /// The list of all instantiated instances of this prototype
    /// </summary>
    Dictionary<string, List<ObjectFactoryInstance>> pool;

    /// <summary>
    /// Gets whether the Object Factory is debugging
    /// </summary>
    public bool IsDebugging => _debug;

    /// <summary>
    /// Gets whether Object Factory Instances are required
    /// </summary>
    public bool RequireObjectFactoryInstances => _requireObjectFactoryInstances;

    /// <summary>
    /// Returns whether this is destroyed (for lazy static reference)
    /// </summary>
    public bool Destroyed { get; set; }

    /// <summary>
    /// Dirty shared lists
    /// </summary>
    public static void Dirty()
    {
        _pool = null;
        _prototypes = null;
    }

    public static ObjectFactory GetResourceFactory()
    {
        object resourcesObject = Resources.Load("ObjectFactory", typeof(ObjectFactory)); // resource placed under Project/Resources/ObjectFactory
        var objectFactoryInstance = resourcesObject as ObjectFactory;
        return objectFactoryInstance;
    }

    /// <summary>
    /// Called before certain things will happen to make sure the ObjectFactory is accesable
    /// </summary>
    /// <returns></returns>
    public static bool Validate()
    {
        if (appClosing)
            return false;

        // Make sure we have an Object Factory
        if (objectFactories != null && objectFactories.Count > 0)
            return true;

        var objectFactoryInstance = GetResourceFactory();
        if (objectFactoryInstance == null)
        {
            // Finally create a new one
            var objectFactory = new GameObject("ObjectFactory (Dynamic)");
            objectFactoryInstance = objectFactory.AddComponent<ObjectFactory>();
            ObjectFactory.AddFactory(objectFactoryInstance);
        }
        else
        {
            // Instantiate the factory placed in Resources
            ObjectFactory.AddFactory(Instantiate(objectFactoryInstance));
        }

        if (objectFactories == null || objectFactories.Count == 0)
            return false;

        return true;
    }

    /// <summary>
    /// Gets all the prototype names of the objects in the specified category 
    /// </summary>
    /// <param name="categoryName"></param>
    /// <returns></returns>
    public static List<string> GetCategoryObjectNames(string categoryName)
    {
        var result = new List<string>();
        var categoryIndex = -1;

        foreach (var objectFactory in objectFactories)
        {
            categoryIndex = objectFactory._categories.FindIndex(category => category == categoryName);

            foreach (var kvp in objectFactory.prototypes)
            {
                var prototype = kvp.Value;
                if (prototype.category == categoryIndex)
                {
                    result.Add(kvp.Key);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Gets all the object prototypes in the specified category
    /// </summary>
    /// <param name="categoryName"></param>
    /// <returns></returns>
    public static List<GameObject> GetCategoryObjects(string categoryName)
    {
        var result = new List<GameObject>();
        var categoryIndex = -1;

        foreach (var objectFactory in objectFactories)
        {
            categoryIndex = objectFactory._categories.FindIndex(category => category == categoryName);

            foreach (var kvp in objectFactory.prototypes)
            {
                var prototype = kvp.Value;
                if (prototype.category == categoryIndex)
                {
                    result.Add(prototype.gameObject);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Gets all the component prototypes in the specified category
    /// </summary>
    /// <typeparam name="T">Component type</typeparam>
    /// <param name="categoryName"></param>
    /// <returns></returns>
    public static List<T> GetCategoryObjects<T>(string categoryName) where T : Component
    {
        var result = new List<T>();
        var categoryIndex = -1;
        T prototype;

        foreach (var objectFactory in objectFactories)
        {
            categoryIndex = objectFactory._categories.FindIndex(category => category == categoryName);

            foreach (var kvp in objectFactory.prototypes)
            {
                var prototypeObject = kvp.Value;
                if (prototypeObject.gameObject != null && prototypeObject.category == categoryIndex)
                {
                    prototype = prototypeObject.gameObject.GetComponent<T>();
                    if (prototype != null)
                        result.Add(prototype);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Determines whether the provided game object has an object factory instance
    /// </summary>
    /// <param name="testObject"></param>
    /// <returns></returns>
    public static bool IsInstance(GameObject testObject)
    {
        return testObject.GetComponentInChildren<ObjectFactoryInstance>() != null;
    }

    /// <summary>
    /// Used to sort spawned instances based on age (ascending).
    /// Used primarily when a max count is in place
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static int SortByAge(ObjectFactoryInstance a, ObjectFactoryInstance b)
    {
        return a.timeOfBirth.CompareTo(b.timeOfBirth);
    }

    /// <summary>
    /// Spawns a single object of the given prototype at the prescribed position
    /// </summary>
    /// <param name="prototypeName"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    static ObjectFactoryInstance ColdSpawn(string prototypeName, Vector3 position)
    {
        var prototypes = Prototypes;
        if (!prototypes.ContainsKey(prototypeName))
            return null;

        var prototype = prototypes[prototypeName];
        var prototypeObject = GameObject.Instantiate(prototype.gameObject, position, prototype.gameObject.transform.rotation, prototype.Container);

        // Initialize Instance
        var objectInstance = ObjectFactoryInstance.GetOrAdd(prototypeObject);
        objectInstance.Pool();
        objectInstance.SetPrototype(prototype);

        // Add To Pool
        prototypeObject.transform.SetParent(prototype.Container);

        if (prototype.objectFactory.pool == null)
            prototype.objectFactory.pool = new Dictionary<string, List<ObjectFactoryInstance>>();

        if (!prototype.objectFactory.pool.ContainsKey(prototypeName))
            prototype.objectFactory.pool.Add(prototypeName, new List<ObjectFactoryInstance>());

        prototype.objectFactory.pool[prototypeName].Add(objectInstance);
        Dirty();

        return objectInstance;
    }

    /// <summary>
    /// Spawns a single object of the given prototype at the prescribed position
    /// </summary>
    /// <param name="prototypeName"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    static ObjectFactoryInstance SpawnBase(ObjectFactoryPrototype prototype, Vector3 position)
    {
        // Make sure we have an Object Factory
        if (!Validate() && prototype == null)
            return null;

        var pool = Pool;
        ObjectFactoryInstance objectInstance = null;

        if (!pool.ContainsKey(prototype.name))
        {
            pool.Add(prototype.name, new List<ObjectFactoryInstance>());
        }

        // Handle Max Count Behaviour
        if (prototype.maxCountBehaviour == MaxCountBehaviour.Singleton)
        {
            objectInstance = pool[prototype.name].Find(s => s != null && s.state == ObjectFactoryInstanceState.Spawned);
            if (objectInstance != null)
                return objectInstance;
        }

        objectInstance = pool[prototype.name].Find(s => s != null && s.state == ObjectFactoryInstanceState.Pooled);

        // No instance pooled
        if (objectInstance == null)
        {
            var instanceOverMaxCount = prototype.maxCount <= pool[prototype.name].Count;

            // Make sure we don't exceed itemCount
            if (!instanceOverMaxCount || prototype.maxCountBehaviour == MaxCountBehaviour.IgnoreMaxCount)
            {
                // Instantiate New Prefab
                objectInstance = ColdSpawn(prototype.name, position);
            }
            else if (instanceOverMaxCount)
            {
                if (prototype.maxCountBehaviour == MaxCountBehaviour.StopSpawning)
                    return null;
                
                // Allocate By Age
                pool[prototype.name].Sort(SortByAge);

                if (prototype.maxCountBehaviour == MaxCountBehaviour.RecycleOldest)
                    objectInstance = pool[prototype.name][0];
                else if (prototype.maxCountBehaviour == MaxCountBehaviour.RecycleYoungest)
                    objectInstance = pool[prototype.name][pool[prototype.name].Count - 1];

                // Move the recycled instance into the requested position
                if (objectInstance != null)
                    objectInstance.transform.position = position;
            }
        }
        else
        {
            // Move the instance into it's position (this should always happen synchronously)
            objectInstance.transform.position = position;
        }

        if (objectInstance == null)
            return null;

        // Deactivate GameObject
        objectInstance.gameObject.SetActive(false);
        objectInstance.transform.SetParent(prototype.Container);

        return objectInstance;
    }

    /// <summary>
    /// Spawns a single object of the given prototype at the prescribed position
    /// </summary>
    /// <param name="prototypeGameObject"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    static ObjectFactoryInstance SpawnBase(GameObject prototypeGameObject, Vector3 position)
    {
        if (prototypeGameObject == null)
            return null;

        var prototypes = Prototypes;
        ObjectFactoryPrototype prototype = null;
        if (prototypes != null)
        {
            foreach (var kvp in prototypes)
            {
                if (kvp.Value.gameObject == prototypeGameObject)
                {
                    return SpawnBase(kvp.Value, position);
                }
            }
        }

        if (!Validate())
            return null;

        if (!objectFactories[0].prototypes.TryGetValue(prototypeGameObject.name, out prototype))
        {
            prototype = new ObjectFactoryPrototype(prototypeGameObject);

            objectFactories[0].prototypes.Add(prototypeGameObject.name, prototype);

            if (objectFactories[0]._factoryPrototypes == null)
                objectFactories[0]._factoryPrototypes = new List<ObjectFactoryPrototype>();

            objectFactories[0]._factoryPrototypes.Add(prototype);
            Dirty();
        }

        return SpawnBase(prototype, position);
    }

    /// <summary>
    /// Spawns a single object of the given prototype at the prescribed position
    /// </summary>
    /// <param name="prototypeName"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    static ObjectFactoryInstance SpawnBase(string prototypeName, Vector3 position, int proxyVariant = -1)
    {
        if (proxies != null)
        {
            var proxy = proxies.Find(p => p.name == prototypeName);
            if (proxy != null)
            {
                return SpawnBase(proxy.GetPrototype(proxyVariant), position);
            }
        }

        // A hard reference might have already been saved, in which case it's one directly to the object itself
        if (!Validate() || ((!Pool.ContainsKey(prototypeName) && !Prototypes.ContainsKey(prototypeName)) || string.IsNullOrEmpty(prototypeName)))
            return null;


        var prototype = Prototypes[prototypeName];

        return SpawnBase(prototype, position);
    }

    /// <summary>
    /// Spawns a single object of the given prototype at the prescribed position
    /// </summary>
    /// <returns>object instance of the spawned object</returns>
    public static ObjectFactorySpawnHandler Prefetch(string prototypeName, Vector3 position, int variant = -1)
    {
        var objectInstance = SpawnBase(prototypeName, position, variant);
        if(objectInstance == null)
            return new ObjectFactorySpawnHandler(prototypeName, null);
        
        // Match the scale settings
        objectInstance.transform.localScale = objectInstance.prototype.gameObject.transform.localScale;

        // Fetch it
        objectInstance.Fetch();

        return new ObjectFactorySpawnHandler(prototypeName, objectInstance);
    }

    /// <summary>
    /// Spawns a single object of the given prototype at the prescribed position
    /// </summary>
    /// <returns>object instance of the spawned object</returns>
    public static ObjectFactorySpawnHandler Prefetch(string prototypeName, int variant)
    {
        return Prefetch(prototypeName, Vector3.zero, variant);
    }

    /// <summary>
    /// Spawns a single object of the given prototype at the prescribed position
    /// </summary>
    /// <returns>object instance of the spawned object</returns>
    public static ObjectFactorySpawnHandler Prefetch(string prototypeName)
    {
        return Prefetch(prototypeName, Vector3.zero);
    }

    /// <summary>
    /// Spawns a single object of the given prototype at the prescribed position
    /// </summary>
    /// <returns>object instance of the spawned object</returns>
    public static ObjectFactorySpawnHandler Prefetch(GameObject prototypeGameObject)
    {
        if (prototypeGameObject == null)
            return new ObjectFactorySpawnHandler("<< Object Factory Spawn with Null GameObject >>", null);

        var objectInstance = SpawnBase(prototypeGameObject, Vector3.zero);
        if (objectInstance == null)
            return new ObjectFactorySpawnHandler(prototypeGameObject.name, null);

        // Match the scale settings
        objectInstance.transform.localScale = objectInstance.prototype.gameObject.transform.localScale;

        // Fetch it
        objectInstance.Fetch();

        return new ObjectFactorySpawnHandler(prototypeGameObject.name, objectInstance);
    }

    /// <summary>
    /// Spawns a single object of the given prototype at the prescribed position
    /// </summary>
    /// <returns>object instance of the spawned object</returns>
    public static ObjectFactorySpawnHandler Prefetch(Component prototypeComponent)
    {
        if (prototypeComponent == null)
            return new ObjectFactorySpawnHandler("<< Object Factory Spawn with Null Component >>", null);

        return Prefetch(prototypeComponent.gameObject);
    }

    /// <summary>
    /// Manage an externally created instance
    /// </summary>
    public static bool Manage(ObjectFactoryInstance factoryInstance)
    {
        if (!Validate())
            return false;

        var objectFactory = objectFactories.Find(f => f.gameObject.scene.IsValid());
        ObjectFactoryPrototype prototype = null;
        if (objectFactory != null && objectFactory.prototypes.TryGetValue(factoryInstance.PrototypeName, out prototype))
        {
            factoryInstance.SetPrototype(prototype);
            List<ObjectFactoryInstance> list = null;

            if(!objectFactory.pool.TryGetValue(factoryInstance.PrototypeName, out list))
            {
                list = new List<ObjectFactoryInstance>();
                objectFactory.pool.Add(factoryInstance.PrototypeName, list);
            }

            list.Add(factoryInstance);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the game object prototype for the game object with the prescribed name
    /// </summary>
    /// <param name="prototypeName"></param>
    /// <returns></returns>
    public static GameObject GetPrototype(string prototypeName)
    {
        var prototypes = Prototypes;

        if (prototypes != null && prototypes.ContainsKey(prototypeName))
        {
            return prototypes[prototypeName].gameObject;
        }

        return null;
    }

    /// <summary>
    /// Recycle all instances of the prototype with the prescribed name
    /// </summary>
    /// <param name="prototypeName"></param>
    public static int RecycleAll(string prototypeName)
    {
        var pool = Pool;

        if (pool == null)
            return 0;

        int count = 0;
        if (pool.ContainsKey(prototypeName))
        {
            // NOTE: Recycle automatically kicks out instances from the pool, so we don't have to remove them manually..
            foreach (var item in pool[prototypeName])
            {
                Recycle(item.gameObject);
                count++;
            }

            return pool[prototypeName].Count;
        }
        else
        {
            Debug.LogWarning(string.Format("'{0}' doesn't exist", prototypeName));
        }

        return 0;
    }

    /// <summary>
    /// Recycle all instances of the prototypes inside the provided category index
    /// </summary>
    /// <param name="categoryName"></param>
    public static int RecycleAllInCategory(string categoryName)
    {
        if (objectFactories == null)
            return -1;

        var removedObjects = new List<ObjectFactoryInstance>();
        var categoryFound = false;
        for (int i = 0; i < objectFactories.Count; i++)
        {
            if (objectFactories[i].pool == null)
                continue;

            var categoryIndex = objectFactories[i]._categories.FindIndex(s => s == categoryName);
            if (categoryIndex < 0) // Make sure the category is valid
                continue;

            categoryFound = true;

            // NOTE: Recycle automatically kicks out instances from the pool, so we don't have to remove them manually..
            foreach (var kvp in objectFactories[i].pool)
            {
                removedObjects.AddRange(kvp.Value.FindAll(s => s.category == categoryIndex));
            }

            removedObjects.RemoveAll(categoryInstance => categoryInstance == null);

            foreach (var item in removedObjects)
            {
                Recycle(item.gameObject);
            }
        }

        // Validate Category
        if (!categoryFound)
        {
            Debug.LogWarning(string.Format("Category '{0}' does not exist", categoryName));
            return 0;
        }

        Dirty();

        return removedObjects.Count;
    }

    /// <summary>
    /// Recycle all instances in the object factory
    /// </summary>
    public static void RecycleAll()
    {
        var pool = Pool;
        if (pool == null)
            return;

        foreach (var kvp in pool)
        {
            kvp.Value.RemoveAll(f => f == null);
            foreach (var item in kvp.Value)
            {
                Recycle(item.gameObject);
            }
        }
    }

    /// <summary>
    /// Removes the provided game object from the timed recycler
    /// </summary>
    /// <param name="recycleObject"></param>
    public static void RemoveFromTimedRecycler(GameObject recycleObject)
    {
        if (timedRecyclers != null && timedRecyclers.ContainsKey(recycleObject))
            timedRecyclers.Remove(recycleObject);
    }

    /// <summary>
    /// Recycles the provided game object instance back to the pool
    /// </summary>
    /// <param name="recycleObject"></param>
    public static void Recycle(GameObject recycleObject)
    {
        if (recycleObject == null)
            return;

        ObjectFactoryInstance[] instances = recycleObject.GetComponentsInChildren<ObjectFactoryInstance>(true);
        if (instances.Length > 0)
        {
            for (int i = 0; i < instances.Length; i++)
            {
                if (instances[i].state == ObjectFactoryInstanceState.Spawned || instances[i].state == ObjectFactoryInstanceState.None)
                    instances[i].Recycle();
            }
        }
        else
        {
            // This isn't an instance, so we're going to assume it's junk and just throw it away
            GameObject.Destroy(recycleObject);
        }
    }

    /// <summary>
    /// Recycles the provided game object instance back to the pool with a provided delay
    /// </summary>
    /// <param name="recycleObject"></param>
    public static void Recycle(GameObject recycleObject, float time)
    {
        Validate();

        if (time > 0 && recycleObject != null)
        {
            objectFactories[0].TimedRecycle(recycleObject, time);
        }
        else
        {
            Recycle(recycleObject);
        }
    }

    // Track Recyclers
    static int timedRecycleLicense;
    static Dictionary<GameObject, int> timedRecyclers;

    /// <summary>
    /// Cancel a timed recycle by providing the game object
    /// </summary>
    [Obsolete("Use CancelTimedRecycle() instead.")]
    public static void CancelRecycle(GameObject recycleObject)
    {
        CancelTimedRecycle(recycleObject);
    }

    /// <summary>
    /// Cancels a timed recycle by providing the game object
    /// </summary>
    /// <param name="recycleObject"></param>
    public static void CancelTimedRecycle(GameObject recycleObject)
    {
        if (timedRecyclers != null && timedRecyclers.ContainsKey(recycleObject))
            timedRecyclers.Remove(recycleObject);
    }

    /// <summary>
    /// Recycles all of the game object instances back to the pool
    /// </summary>
    /// <param name="recycleObjects"></param>
    public static void Recycle(GameObject[] recycleObjects)
    {
        for (int i = 0; i < recycleObjects.Length; i++)
        {
            Recycle(recycleObjects[i]);
        }
    }

    /// <summary>
    /// Recycles all of the game object instances back to the pool
    /// </summary>
    /// <param name="recycleObjects"></param>
    public static void Recycle(List<GameObject> recycleObjects)
    {
        for (int i = 0; i < recycleObjects.Count; i++)
        {
            Recycle(recycleObjects[i]);
        }
    }

    /// <summary>
    /// Remove the item from the Object Factory Pool
    /// </summary>
    /// <param name="factoryInstance"></param>
    public static void Depool(ObjectFactoryInstance factoryInstance)
    {
        if (factoryInstance == null || factoryInstance.prototype == null || factoryInstance.objectFactory == null)
            return;

        var pool = factoryInstance.objectFactory.pool;
        if (pool != null && pool.ContainsKey(factoryInstance.prototype.name) && pool[factoryInstance.prototype.name] != null)
        {
            factoryInstance.objectFactory.pool[factoryInstance.prototype.name].Remove(factoryInstance);
        }
    }

    #region IOC
    void OnApplicationQuit()
    {
        Destroyed = true;
        appClosing = true;
    }

    void OnDisable()
    {
        RemoveFactory(this);
    }

    void OnEnable()
    {
        AddFactory(this);
        ObjectFactory.Dirty();
    }

    void OnDestroy()
    {
        Destroyed = true;
        Dirty();
    }

    void Awake()
    {
        Destroyed = false;

        AddFactory(this);

        if (prototypes == null)
            prototypes = new Dictionary<string, ObjectFactoryPrototype>();

        if (_factoryPrototypes == null)
            _factoryPrototypes = new List<ObjectFactoryPrototype>();

        var tempHelperObject = new GameObject("TEMP", typeof(ObjectFactorySpawnHelper));
        var factorySpawnHelper = tempHelperObject.GetComponent<ObjectFactorySpawnHelper>();
        ObjectFactorySpawnHelper refObject = null;

        foreach (var item in _factoryPrototypes)
        {
            if (item.gameObject == null || prototypes.ContainsKey(item.gameObject.name))
                continue;

            prototypes.Add(item.gameObject.name, item);
            refObject = GameObject.Instantiate(factorySpawnHelper, transform);
            refObject.name = string.Format("Container: {0}", item.gameObject.name);
            refObject.prototype = item.gameObject.name;
            item.Container = refObject.transform;
        }

        GameObject.Destroy(tempHelperObject);

        if (pool == null)
        {
            pool = new Dictionary<string, List<ObjectFactoryInstance>>();
        }

        ObjectFactoryPrototype objectPrototype;
        ObjectFactoryInstance objectInstance;
        foreach (var kvp in prototypes)
        {
            if (pool.ContainsKey(kvp.Key)) continue;

            objectPrototype = kvp.Value;
            pool.Add(kvp.Key, new List<ObjectFactoryInstance>());

            for (int i = 0; i < objectPrototype.prespawn; i++)
            {
                objectInstance = ColdSpawn(objectPrototype.gameObject.name, Vector3.zero);
                if (objectPrototype.prespawnType != ObjectFactoryPrespawnType.Stash)
                {
                    objectInstance.gameObject.SetActive(true);
                    if (objectPrototype.prespawnType == ObjectFactoryPrespawnType.Initialize)
                    {
                        if (initializedPrespawns == null)
                            initializedPrespawns = new List<ObjectFactoryInstance>();

                        initializedPrespawns.Add(objectInstance);
                    }
                }
            }

            objectPrototype.gameObject.SetActive(objectPrototype.isPrefab);
        }

        if (proxies == null)
            proxies = new List<ObjectProxy>();

        if (_objectProxies == null)
            _objectProxies = new List<ObjectProxy>();

        // Remove bad prototypes
        foreach (var objectProxy in _objectProxies)
        {
            objectProxy.factoryPrototypes.RemoveAll(p => !prototypes.ContainsKey(p.prototypeName));
        }

        proxies.AddRange(_objectProxies);

        // Remove bad proxies
        proxies.RemoveAll(proxy => proxy.factoryPrototypes.Count == 0);

        Dirty();
    }

    List<ObjectFactoryInstance> initializedPrespawns;
    IEnumerator Start()
    {
        if (initializedPrespawns != null && initializedPrespawns.Count > 0)
        {
            yield return null;
            for (int i = 0; i < initializedPrespawns.Count; i++)
            {
                initializedPrespawns[i].Recycle();
            }

            initializedPrespawns = null;
        }
    }

    /// <summary>
    /// Recycles the provided game object instance back to the pool with a provided delay
    /// </summary>
    /// <param name="recycleObject"></param>
    /// <param name="time"></param>
    void TimedRecycle(GameObject recycleObject, float time)
    {
        StartCoroutine(TimedRecycleCoroutine(recycleObject, time));
    }

    /// <summary>
    /// Recycles the provided game object instance back to the pool with a provided delay
    /// </summary>
    /// <param name="recycleObject"></param>
    /// <param name="time"></param>
    /// <returns></returns>
    IEnumerator TimedRecycleCoroutine(GameObject recycleObject, float time)
    {
        if (timedRecyclers == null)
            timedRecyclers = new Dictionary<GameObject, int>();

        // Add only how many max instances we allow
        int recycleLicense = timedRecycleLicense++;

        if (timedRecyclers.ContainsKey(recycleObject))
        {
            timedRecyclers[recycleObject] = recycleLicense;
        }
        else
        {
            timedRecyclers.Add(recycleObject, recycleLicense);
        }

        yield return new WaitForSeconds(time);

        if (timedRecyclers.ContainsKey(recycleObject) && timedRecyclers[recycleObject] == recycleLicense)
        {
            Recycle(recycleObject);
        }
    }
    #endregion

    #region IF
    /// <summary>
    /// Adds an item to our available prototypes
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="category"></param>
    public void AddPrototype(GameObject gameObject, int category)
    {
        _factoryPrototypes.Add(new ObjectFactoryPrototype(gameObject, category));
    }

    /// <summary>
    /// Determines if an object prototype is registered
    /// </summary>
    /// <param name="gameObject"></param>
    /// <returns></returns>
    public bool HasPrototype(GameObject gameObject)
    {
        return _factoryPrototypes != null && _factoryPrototypes.Find(p => p.gameObject == gameObject) != null;
    }

    /// <summary>
    /// Determines if an object prototype is registered
    /// </summary>
    /// <param name="prototypeName"></param>
    /// <returns></returns>
    public bool HasPrototype(string prototypeName)
    {
        return _factoryPrototypes != null && _factoryPrototypes.Find(p => p.gameObject.name == prototypeName) != null;
    }

    /// <summary>
    /// Gets the game object of the registered object prototype (by name)
    /// </summary>
    /// <param name="prototypeName"></param>
    /// <returns></returns>
    public GameObject FindPrototype(string prototypeName)
    {
        if (_factoryPrototypes != null)
        {
            var prototype = _factoryPrototypes.Find(p => p.gameObject != null && p.gameObject.name == prototypeName);
            if (prototype != null)
            {
                return prototype.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Sort the prototypes
    /// </summary>
    public void SortFactoryPrototypes()
    {
        _factoryPrototypes.Sort(SortObjectPrototypes);
    }

    /// <summary>
    /// Sort the prototypes
    /// </summary>
    int SortObjectPrototypes(ObjectFactoryPrototype a, ObjectFactoryPrototype b)
    {
        if (a.gameObject == null)
            return -1;

        if (b.gameObject == null)
            return 1;

        var result = a.category.CompareTo(b.category);
        if (result == 0)
        {
            result = string.Compare(a.gameObject.name, b.gameObject.name);
        }

        return result;
    }
    #endregion
}
