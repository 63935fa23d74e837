/*
 * Models a village whose hearts-and-minds score, clamped to 0 through 100, drives its allegiance,
 * flags, campfire and intel map icons. Every enabled village sits in a static list sorted by x
 * position, which also gives each village its index. The score changes through turn-start highway
 * bonuses, aid deliveries and visits from units that carry a VillageVisitor. Each change goes
 * through SetHeartsAndMinds, so the human player and the history log receive the actual change
 * after clamping. Allegiance is stored apart from the score and is recomputed from it only at
 * initialization, at registration after a load, or when revealed by aid or a visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SelectableObject))]
public class Village : StructureBehaviour, ICellMovementListener, ITurnListener, IGoodsReciever, IOnVillageRandomized, IFlaggable, IIntelMapIconModifier, IIntelMapIconInfoModifier, IInitializable, ISavablePost
{
    [SerializeField, Tooltip("The number of turns that must pass before this village can be visited again.")]
    private int _visitCooldown = 3;

    [SerializeField]
    private GameObject _hmDisplay;

    [SerializeField]
    private Text _hmCounter;

    private HighwayAccessChain _highwayAccessChain;

    [SaveValue]
    private int _heartsAndMinds;

    [SaveValue]
    private ArmyType _allegiance;

    private Waterworks _waterworks;

    [SaveValue]
    private int _currentVisitCooldown;

    private ParticleSystemController _villageCampfire;

    [SaveValue]
    private int _maxHM;

    /// <summary>
    /// Set by OnWasLoaded so that PreCellRegistration and Initialize keep the saved state instead
    /// of resetting it.
    /// </summary>
    private bool _loaded;

    /// <summary>
    /// Shared by all villages and holds only the enabled ones.
    /// </summary>
    private static List<Village> _allVillages = new List<Village>();

    private int _villageIndex;

    public static List<Village> AllVillages { get { return _allVillages; } }

    public bool IsConnectedToHighway { get { return _highwayAccessChain != null && _highwayAccessChain.IsConnectedToHighway; } }

    public int HeartsAndMinds { get { return _heartsAndMinds; } }

    public ArmyType Allegiance { get { return _allegiance; } }

    public Waterworks Waterworks { get { return _waterworks; } }

    public bool HasWaterworks { get { return _waterworks != null; } }

    public bool HasFunctionalWaterworks { get { return _waterworks != null && !_waterworks.IsBroken; } }

    public int IntelStatusIconPriority => 10000;

    public string SaveClassName => GetType().Name;

    public int MaxHeartsAndMinds => _maxHM;

    public int VillageIndex => _villageIndex;

    private void OnEnable()
    {
        if (!_allVillages.Contains(this))
        {
            _allVillages.Add(this);
        }

        // The list is sorted again and renumbered on every enable; for example, villages at x = 5,
        // -2 and 9 get indices 1, 0 and 2. Disabling does not renumber, so the remaining villages
        // keep their indices until the next enable.
        _allVillages.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));

        for (int i = 0; i < _allVillages.Count; ++i)
        {
            _allVillages[i]._villageIndex = i;
        }
    }

    private void OnDisable()
    {
        // RemoveAll also drops any duplicate entries of this village.
        _allVillages.RemoveAll(v => v == this);
    }

    private void Update()
    {
        // The display is toggled only when it differs from the debug flag, which avoids calling
        // SetActive every frame.
        if (DebugOptions.ShowVillageHM != _hmDisplay.activeSelf)
        {
            _hmDisplay.SetActive(DebugOptions.ShowVillageHM);
        }

        if (GameCamera.HasInstance && _hmDisplay.activeInHierarchy)
        {
            // Points the display's forward axis from the camera toward it, with the camera's up,
            // so the counter keeps facing the camera.
            _hmDisplay.transform.rotation = Quaternion.LookRotation(
                _hmDisplay.transform.position - GameCamera.Instance.transform.position,
                GameCamera.Instance.transform.up);
        }
    }

    public override void PreCellRegistration(CellObject cellObject)
    {
        base.PreCellRegistration(cellObject);

        // Queues Initialize to run in the AfterCellObjects phase.
        Initializer.Register(this, InitializerOrder.AfterCellObjects);

        _structure = GetComponent<Structure>();
        _highwayAccessChain = GetComponent<HighwayAccessChain>();

        if (_loaded)
        {
            // After a load, the stored allegiance is replaced with the one the loaded score gives.
            _allegiance = GetCurrentAllegiance();
        }
    }

    public void Initialize()
    {
        if (!_loaded)
        {
            // In a new game the village takes the scenario's starting score, logs it for turn 0,
            // and shows the matching flag at once.
            SetHeartsAndMinds(Scenario.Instance.StartingHeartsAndMinds);
            History.Instance.LogVillageHeartsAndMinds(_heartsAndMinds, this, 0);
            SetAllegiance(GetCurrentAllegiance(), immediate: true);
        }

        // Runs for both new and loaded games.
        CellManager.Instance.UpdateVillageDistances(this);
    }

    public void OnVillageRandomized()
    {
        SetAllegiance(_allegiance, immediate: true);

        _villageCampfire = GetComponentInChildren<ParticleSystemController>();

        UpdateIntel();
    }

    public void UpdateInfo(ref string info)
    {
        if (DebugOptions.ShowVillageHM)
        {
            info = HeartsAndMinds.ToString();
        }
    }

    private int SetHeartsAndMinds(int heartsAndMinds)
    {
        if (heartsAndMinds == _heartsAndMinds)
        {
            // Returns 0 without touching the counter when the value is unchanged.
            return 0;
        }

        var previousHeartsAndMinds = _heartsAndMinds;
        _heartsAndMinds = Mathf.Clamp(heartsAndMinds, 0, 100);
        _maxHM = Mathf.Max(_maxHM, _heartsAndMinds);
        _hmCounter.text = _heartsAndMinds.ToString();
        // The returned change is measured after clamping; for example, 98 plus 5 stores 100 and
        // returns 2. _maxHM keeps the highest score ever reached.
        return _heartsAndMinds - previousHeartsAndMinds;
    }

    [ContextMenu("Increase Hearts And Minds")]
    public void IncreaseHeartsAndMinds()
    {
        IncreaseHeartsAndMinds(1, HeartsAndMindsCause.Political);
    }

    [ContextMenu("Increase Hearts And Minds (0)")]
    public void IncreaseHeartsAndMindsZero()
    {
        IncreaseHeartsAndMinds(0, HeartsAndMindsCause.Political);
    }

    public void IncreaseHeartsAndMinds(int amount, HeartsAndMindsCause cause)
    {
        // The gain is the actual clamped change, so it can be 0 at the cap.
        var gain = SetHeartsAndMinds(_heartsAndMinds + amount);
        PlayerManager.Instance.HumanPlayer.GainHeartsAndMinds(gain, this);
        History.Instance.LogHeartsAndMindsDelta(gain, cause);
    }

    [ContextMenu("Decrease Hearts And Minds")]
    public void DecreaseHeartsAndMinds()
    {
        DecreaseHeartsAndMinds(1, HeartsAndMindsCause.Political);
    }

    [ContextMenu("Decrease Hearts And Minds (0)")]
    public void DecreaseHeartsAndMindsZero()
    {
        DecreaseHeartsAndMinds(0, HeartsAndMindsCause.Political);
    }

    public void DecreaseHeartsAndMinds(int amount, HeartsAndMindsCause cause)
    {
        // The change is zero or negative here and becomes a positive loss; for example, 3 minus 5
        // stores 0 and gives a loss of 3.
        var loss = Mathf.Max(0, Mathf.Abs(SetHeartsAndMinds(_heartsAndMinds - amount)));
        PlayerManager.Instance.HumanPlayer.LoseHeartsAndMinds(loss, this);
        History.Instance.LogHeartsAndMindsDelta(-loss, cause);
    }

    private void UpdateIntel()
    {
        if (_villageCampfire != null)
        {
            // The campfire burns only while the village can be visited.
            if (_currentVisitCooldown <= 0)
            {
                _villageCampfire.EnableEmitters();
            }
            else
            {
                _villageCampfire.DisableEmitters();
            }
        }
    }

    public void OnTurnStart()
    {
        if (_currentVisitCooldown > 0)
        {
            // The cooldown counts down once per turn start, and the campfire is refreshed when it
            // changes.
            --_currentVisitCooldown;
            UpdateIntel();
        }

        var neutralPlayer = A11NeutralPlayer.Instance;

        if (IsConnectedToHighway && HeartsAndMinds < neutralPlayer.ModifiedHighwayConnectionHeartsAndMindsMaximum)
        {
            // The bonus stops at the maximum; for example, a maximum of 60, an increase of 5 and a
            // score of 58 add only 2.
            IncreaseHeartsAndMinds(Mathf.Min(neutralPlayer.ModifiedHighwayConnectionHeartsAndMindsIncrease,
                                             neutralPlayer.ModifiedHighwayConnectionHeartsAndMindsMaximum - HeartsAndMinds),
                                   HeartsAndMindsCause.VillagesOnHighway);
        }

        // Logs the score every turn, whether or not it changed.
        History.Instance.LogVillageHeartsAndMinds(_heartsAndMinds, this);
    }

    public void OnTurnEnd()
    {
        //Do Nothing!!
    }

    public int GetHeartsAndMindsDelta()
    {
        var currentTurn = PlayerManager.Instance.CurrentPlayer.CurrentTurn;

        if (currentTurn < 2)
        {
            // Needs two earlier turns to compare; on turn 5 it returns the score on turn 4 minus
            // the score on turn 3.
            return 0;
        }

        var lastLastTurnVHAM = History.Instance.GetVillageHeartsAndMinds(currentTurn - 2, this);
        var lastTurnVHAM = History.Instance.GetVillageHeartsAndMinds(currentTurn - 1, this);

        return lastTurnVHAM - lastLastTurnVHAM;
    }

    public void OnWaterworksBuilt(Waterworks waterworks)
    {
        _waterworks = waterworks;
    }

    public bool CanRecieveGoodsNow(GoodsType goods)
    {
        // Aid is the only goods type a village accepts.
        return goods == GoodsType.Aid;
    }

    public void RecieveGoods(GoodsType goods, int amount)
    {
        var neutralPlayer =  A11NeutralPlayer.Instance;

        if (neutralPlayer != null)
        {
            //Change HM count for delivering supplies
            if (_heartsAndMinds < neutralPlayer.ModifiedAidDeliveryHeartsAndMindsMaximum)
            {
                // For example, a maximum of 50, a bonus of 10 and a score of 45 give a bonus of 5.
                var heartsAndMindsBonus = Mathf.Min(neutralPlayer.ModifiedAidDeliveryHeartsAndMindsMaximum - _heartsAndMinds, neutralPlayer.ModifiedAidDeliveryHeartsAndMindsBonus);

                if (heartsAndMindsBonus > 0)
                {
                    IncreaseHeartsAndMinds(heartsAndMindsBonus, HeartsAndMindsCause.Aid);
                }
            }

            neutralPlayer.onAidDeliveredToVillage.Invoke(this);
        }

        // Aid reveals allegiance even when there is no neutral player.
        RevealAllegiance();
        VoiceOverManager.PushVO("Bark_Aid_Delivered");
    }

    private ArmyType GetCurrentAllegiance()
    {
        return PlayerManager.Instance.NeutralPlayer.GetAllegiance(_heartsAndMinds);
    }

    private void SetAllegiance(ArmyType allegiance, bool immediate)
    {
        if (immediate || allegiance != _allegiance)
        {
            _allegiance = allegiance;

            var renderers = GetComponentsInChildren<FlagRenderer>();

            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].OnSetArmy(_allegiance, immediate);
            }
        }
    }

    private void TryVisit(Unit unit)
    {
        var visitor = unit.GetComponent<VillageVisitor>();

        if (visitor != null)
        {
            var rolledIntel = false;

            if (visitor.RevealIntel)
            {
                if (_currentVisitCooldown == 0)
                {
                    IncreaseHeartsAndMinds(A11NeutralPlayer.Instance.ModifiedVisitorHeartsAndMindsBonus,
                                           HeartsAndMindsCause.VillageVisits);
                    // The extra 1 covers the decrement at the next turn start; with a cooldown of
                    // 3 the value is 4, and the village is visitable again after four turn starts.
                    _currentVisitCooldown = _visitCooldown + 1;

                    UpdateIntel();

                    // The intel roll uses the score after the visit bonus.
                    if (visitor.RollForIntel(HeartsAndMinds))
                    {
                        rolledIntel = PlayerManager.Instance.HumanPlayer.TryAccquireIntel();
                    }
                }

                // Any visitor that reveals intel stops its action, even while the village is on
                // cooldown.
                unit.InterruptAction();
            }

            // Short-circuit order means RevealAllegiance runs whenever the visitor reveals
            // allegiance; the interrupt and the message are suppressed only when intel was gained.
            if (visitor.RevealAllegiance && RevealAllegiance() && !rolledIntel)
            {
                unit.InterruptAction();
                UIManager.Instance.EventLog.AddMessage("Village allegiance has changed!", transform.position);
            }

            if ((visitor.RevealIntel || visitor.RevealAllegiance) && !rolledIntel)
            {
                // Plays whenever no intel was gained, including visits made during the cooldown.
                VoiceOverManager.PushVO("Bark_Intel_Unavailable");
            }
        }
    }

    public void OnUnitEnteredMyCell(Unit unit)
    {
        TryVisit(unit);
    }

    public void OnUnitExitedMyCell(Unit unit) { }

    public void AppendIntelStatusIcon(List<IntelMapIconDescription> sprites, IntelMap.MapFilter mapFilter)
    {
        if (EnumMask.Contains(mapFilter, IntelMap.MapFilter.Civil))
        {
            // Reflects the change between the previous two turns, not the current one.
            var amt = GetHeartsAndMindsDelta();

            if (amt < 0)
            {
                sprites.Add(new IntelMapIconDescription(UIManager.Instance.IconManager.GetHeartsAndMindsLossIcon()));
            }
            else if (amt > 0)
            {
                sprites.Add(new IntelMapIconDescription(UIManager.Instance.IconManager.GetHeartsAndMindsGainIcon()));
            }

            if (_currentVisitCooldown <= 0)
            {
                // The visit icon appears once the cooldown has expired.
                sprites.Add(new IntelMapIconDescription(UIManager.Instance.IconManager.GetVisitVillageIcon()));
            }
        }
    }

    public void OnWasLoaded()
    {
        // Marks the saved state so that Initialize will not reset the score.
        _loaded = true;

        UpdateIntel();
        
        // The counter is written directly because SetHeartsAndMinds does not run for loaded
        // villages.
        _hmCounter.text = _heartsAndMinds.ToString();

        SetAllegiance(_allegiance, immediate:true);
    }

    private bool RevealAllegiance()
    {
        var allegiance = GetCurrentAllegiance();

        if (allegiance != _allegiance)
        {
            // Returns true only when the allegiance derived from the score differs from the stored
            // one.
            SetAllegiance(allegiance, immediate:false);
            return true;
        }
        else
        {
            return false;
        }
    }
}
