/*
 * Shows one visual configuration of a set of socket transforms, chosen from what the object
 * currently carries. UpdateStorage runs from initialization, cell registration and every store or
 * unstore callback. It hides all sockets, describes the contents as a Query of Rule facts, and
 * applies the first Loadout whose rules all match. Each Loadout holds one Modifier per socket,
 * paired by index, which sets visibility and optionally a texture. The Validate methods keep that
 * pairing and the rule values in range when edited in the inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class LoadoutSwitcher : CellObjectBehaviour, IUnitStorageListener, IUnitStoredListener, IGoodsTransportListener, IInitializable
{
    /// <summary>
    /// Kind of fact a Rule tests. The Rule value is read as an ArmyType, GoodsType or UnitType
    /// index, or as 0 or 1 for Injured.
    /// </summary>
    public enum Criteria
    {
        Goods,
        Units,
        Injured,
        Army
    }

    /// <summary>
    /// Facts describing the current contents, built by UpdateStorage and compared against each
    /// loadout's rules.
    /// </summary>
    public class Query
    {
        public List<Rule> facts = new List<Rule>();

        public Query()
        {
            facts = new List<Rule>();
        }
    }

    [Serializable]
    public class Rule
    {
        public Criteria criteria;

        public int value;

        public Rule(Criteria criteria, int value)
        {
            this.criteria = criteria;
            this.value = value;
        }

        /// <summary>
        /// For the enum criteria, clamps value to 0 through member count minus 1, so with four
        /// members 7 becomes 3 and -2 becomes 0. For Injured, any non-zero value, negative
        /// included, becomes 1. Any change is logged.
        /// </summary>
        public void Validate()
        {
            int num = value;
            switch (criteria)
            {
                case Criteria.Army:
                    num = Mathf.Clamp(num, 0, Enum.GetValues(typeof(ArmyType)).Length - 1);
                    break;
                case Criteria.Goods:
                    num = Mathf.Clamp(num, 0, Enum.GetValues(typeof(GoodsType)).Length - 1);
                    break;
                case Criteria.Units:
                    num = Mathf.Clamp(num, 0, Enum.GetValues(typeof(UnitType)).Length - 1);
                    break;
                case Criteria.Injured:
                    {
                        if (value != 0)
                        {
                            num = 1;
                        }
                        break;
                    }
            }
            if (value != num)
            {
                Debug.LogFormat("Changing value {0} to {1}", value, num);
                value = num;
            }
        }
    }

    [Serializable]
    public class Modifier
    {
        public bool visible;

        public Texture texture;

        public Modifier()
        {
            visible = false;
            texture = null;
        }

        /// <summary>
        /// Sets the socket object's active state to visible and, when a texture is set, puts it on
        /// the Renderer's material. At play time material gives a per-renderer instance, so the
        /// shared asset stays untouched; in edit mode sharedMaterial is changed directly. A null
        /// transform is ignored.
        /// </summary>
        public void Modify(Transform transform)
        {
            if (transform == null)
            {
                return;
            }
            transform.gameObject.SetActive(visible);
            if (!(texture != null))
            {
                return;
            }
            Renderer component = transform.GetComponent<Renderer>();
            if (component != null)
            {
                if (Application.isPlaying)
                {
                    component.material.mainTexture = texture;
                }
                else
                {
                    component.sharedMaterial.mainTexture = texture;
                }
            }
        }

        public void Pull(Transform transform)
        {
            if (transform != null)
            {
                visible = transform.gameObject.activeSelf;
            }
        }

        public void PullTexture(Transform transform)
        {
            if (transform != null)
            {
                Renderer component = transform.GetComponent<Renderer>();
                if (component != null)
                {
                    texture = component.sharedMaterial.mainTexture;
                }
            }
        }

        public void ClearTexture()
        {
            texture = null;
        }
    }

    [Serializable]
    public class Loadout
    {
        public string name;

        public List<Rule> rules = new List<Rule>();

        public List<Modifier> modifiers = new List<Modifier>();

        /// <summary>
        /// Matches when each rule equals some fact in both criteria and value; extra facts are
        /// ignored. For example, rules Units=2 and Injured=1 match facts Units=2, Army=0, Injured=1
        /// but not Injured=0. A loadout with no rules matches any query, even an empty one. On a
        /// match the modifiers are applied at once.
        /// </summary>
        public bool Match(Query query, LoadoutSwitcher switcher)
        {
            bool flag = true;
            for (int i = 0; i < rules.Count; i++)
            {
                flag = false;
                for (int j = 0; j < query.facts.Count; j++)
                {
                    if (rules[i].criteria == query.facts[j].criteria && rules[i].value == query.facts[j].value)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    return false;
                }
            }
            if (flag)
            {
                Apply(switcher);
            }
            return flag;
        }

        /// <summary>
        /// The walk stops with a warning at the first modifier past the socket count.
        /// </summary>
        public void Apply(LoadoutSwitcher switcher)
        {
            for (int i = 0; i < modifiers.Count; i++)
            {
                if (i >= switcher._sockets.Count)
                {
                    Debug.LogWarningFormat(switcher, "LoadoutSwitcher {0} has mismatching modifiers and sockets", switcher);
                    break;
                }
                modifiers[i].Modify(switcher._sockets[i].GetTransform(null));
            }
        }

        public void Pull(LoadoutSwitcher switcher)
        {
            for (int i = 0; i < modifiers.Count; i++)
            {
                modifiers[i].Pull(switcher._sockets[i].GetTransform(null));
            }
        }

        public void PullTexture(LoadoutSwitcher switcher, int index)
        {
            modifiers[index].PullTexture(switcher._sockets[index].GetTransform(null));
        }

        public void ClearTexture(LoadoutSwitcher switcher, int index)
        {
            modifiers[index].ClearTexture();
        }

        /// <summary>
        /// Pads with default modifiers or trims from the end until there is exactly one per socket,
        /// then clamps each rule.
        /// </summary>
        public void Validate(LoadoutSwitcher switcher)
        {
            if (modifiers == null)
            {
                modifiers = new List<Modifier>(switcher._sockets.Count);
            }
            while (modifiers.Count < switcher._sockets.Count)
            {
                modifiers.Add(new Modifier());
            }
            while (modifiers.Count > switcher._sockets.Count)
            {
                modifiers.RemoveAt(modifiers.Count - 1);
            }
            for (int i = 0; i < rules.Count; i++)
            {
                rules[i].Validate();
            }
        }
    }

    public const string MISMATCH = "Modifier and Loadout counts don't match";

    [SerializeField]
    [BitField(typeof(UnitType))]
    private int _validUnits;

    [SerializeField]
    private List<Loadout> _loadouts;

    [SerializeField]
    private List<TransformSocket> _sockets;

    private UnitStorage _storage;

    public List<Loadout> Loadouts => _loadouts;

    public List<TransformSocket> Sockets => _sockets;

    /// <summary>
    /// Sorting here lets UpdateStorage try more specific loadouts first. Registering for
    /// PostInitialize makes Initialize run the first update.
    /// </summary>
    private void Awake()
    {
        _storage = GetComponent<UnitStorage>();
        Initializer.Register(this, InitializerOrder.PostInitialize);
        Sort();
    }

    /// <summary>
    /// Orders by rule count descending, then by name, so a two-rule loadout is tried before a
    /// one-rule one and rule-less loadouts come last.
    /// </summary>
    public void Sort()
    {
        if (_loadouts != null)
        {
            _loadouts.Sort(delegate (Loadout a, Loadout b)
            {
                int num = b.rules.Count - a.rules.Count;
                if (num == 0)
                {
                    num = a.name.CompareTo(b.name);
                }
                return num;
            });
        }
    }

    public void Initialize()
    {
        UpdateStorage();
    }

    /// <summary>
    /// This and each storage or goods callback below recomputes the whole loadout from scratch.
    /// </summary>
    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);
        UpdateStorage();
    }

    public override void PostCellRegistration()
    {
        base.PostCellRegistration();
        UpdateStorage();
    }

    public void OnUnitStored(Unit unit)
    {
        UpdateStorage();
    }

    public void OnUnitUnstored(Unit unit, Cell newCell)
    {
        UpdateStorage();
    }

    public void OnStored(UnitStorage storage)
    {
        UpdateStorage();
    }

    public void OnUnstored(Cell newCell)
    {
        UpdateStorage();
    }

    public void OnStoreGoods(GoodsType type)
    {
        UpdateStorage();
    }

    public void OnUnstoreGoods(GoodsType type)
    {
        UpdateStorage();
    }

    /// <summary>
    /// Builds facts from the first stored unit whose type is in _validUnits: its type, its army,
    /// and whether it is damaged, with a unit without health counting as 0. Goods are considered
    /// only when no units are stored at all, so stored units of other types give an empty query. If
    /// no loadout matches, all sockets stay hidden.
    /// </summary>
    public void UpdateStorage()
    {
        HideAll();
        Query query = new Query();
        if (_storage.HasStoredUnits)
        {
            for (int i = 0; i < _storage.StoredUnits.Count; i++)
            {
                if (BitField.Contains(_validUnits, _storage.StoredUnits[i].UnitType))
                {
                    query.facts.Add(new Rule(Criteria.Units, (int)_storage.StoredUnits[i].UnitType));
                    query.facts.Add(new Rule(Criteria.Army, (int)_storage.StoredUnits[i].Army));
                    if (_storage.StoredUnits[i].HasHealth && _storage.StoredUnits[i].Health.IsDamaged)
                    {
                        query.facts.Add(new Rule(Criteria.Injured, 1));
                    }
                    else
                    {
                        query.facts.Add(new Rule(Criteria.Injured, 0));
                    }
                    break;
                }
            }
        }
        else
        {
            GoodsTransport component = GetComponent<GoodsTransport>();
            if (component != null && component.HasAnyStoredGoods)
            {
                query.facts.Add(new Rule(Criteria.Goods, (int)component.StoredGoodsType));
            }
        }
        // Stops at the first loadout, in sorted order, whose Match succeeds; Match has already
        // applied it.
        for (int num = 0; num < _loadouts.Count && !_loadouts[num].Match(query, this); num++)
        {
        }
    }

    private void HideAll()
    {
        foreach (TransformSocket socket in _sockets)
        {
            Transform transform = socket.GetTransform(null);
            if (transform != null)
            {
                transform.gameObject.SetActive(value: false);
            }
        }
    }

    /// <summary>
    /// Unity editor callback run when the inspector changes; keeps each loadout's modifiers in step
    /// with _sockets.
    /// </summary>
    private void OnValidate()
    {
        for (int i = 0; i < _loadouts.Count; i++)
        {
            _loadouts[i].Validate(this);
        }
    }
}
