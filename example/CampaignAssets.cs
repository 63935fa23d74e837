// The campaign's data assets as the Inspector holds them: campaign and levels, election decks and offensives, political events, newspapers, awards, timeline sprites, UI style, road decals.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Example
{
    public static class CampaignAssets
    {
        public const string Level1 = "Campaign1";
        public const string Level2 = "Campaign2";

        public static CampaignData Campaign;
        public static LevelData[] Levels;
        public static ElectionCandidate[] Candidates;
        public static Sprite[] Portraits;
        public static ElectionEventHandler[] ElectionHandlers;
        public static FOBOffensive[] FobOffensives;
        public static WaterworksOffensive[] WaterworksOffensives;
        public static IEDOffensive[] IedOffensives;
        public static PoliticalEventData PoliticalEvents;
        public static NewspaperData DefeatWarning;
        public static TimelineSpriteLibrary TimelineSprites;
        public static UIStyleDefinition MenuStyle;
        public static RoadDefinition Roads;

        /// <summary>Makes every asset anew (the stand-in's world is reset between runs).</summary>
        public static void Build()
        {
            TimelineSprites = ScriptableObject.CreateInstance<TimelineSpriteLibrary>();
            foreach (string name in new[] { "Storm", "Election", "Reinforcements" })
                TimelineSprites.AddSprite(Named(Wiring.Sprite(), name));

            Levels = new[]
            {
                Level(Level1, "Operation First Light", "Helmand, 2009", "Bring the district under control: reinforce the headquarters and hold it until the elders meet.", false),
                Level(Level2, "Operation Long Night", "Kandahar, 2010", "Destroy the Taliban cave in the hills before the fighting season ends.", false),
            };
            Campaign = ScriptableObject.CreateInstance<CampaignData>()
                .Set("_campaign", global::Campaign.USCampaign)
                .Set("_title", "Operation Helmand")
                .Set("_subtitle", "US Campaign")
                .Set("_description", "Win the province's hearts and minds, one district at a time.")
                .Set("_levels", Levels)
                .Set("_awards", Awards());
            Campaign.name = global::Campaign.USCampaign.ToString();

            BuildElections();
            BuildPoliticalEvents();
            DefeatWarning = Newspaper("Congress threatens to cut funding", "The operation has run out of political support.");
            MenuStyle = ScriptableObject.CreateInstance<UIStyleDefinition>();
            Roads = ScriptableObject.CreateInstance<RoadDefinition>()
                .Set("_adjacencies", new[] { 0x01, 0x09, 0x03, 0x05, 0x07, 0x0B, 0x15, 0x0F, 0x1F, 0x3F })
                .Set("_decals", Array.ConvertAll(new int[10], i => ScriptableObject.CreateInstance<BBDecalData>()));
        }

        static LevelData Level(string scene, string title, string subtitle, string description, bool tutorial)
        {
            var level = ScriptableObject.CreateInstance<LevelData>()
                .Set("_title", title)
                .Set("_subtitle", subtitle)
                .Set("_description", description)
                .Set("_missionBriefing", description)
                .Set("_objectiveSummary", description)
                .Set("_opposingForces", new[]
                {
                    Make<OpposingForceData>("_armyType", ArmyType.Taliban, "_title", "Taliban"),
                    Make<OpposingForceData>("_armyType", ArmyType.Militia, "_title", "Local militia"),
                })
                .Set("_sceneReference", Wiring.Scene(scene))
                .Set("_isTutorial", tutorial);
            level.name = scene + "LevelData";
            return level;
        }

        static AwardCondition[] Awards()
        {
            var complete = Award<CompleteLevel>(AwardType.CompleteLevel, "Campaign Medal", "Complete every mission of the campaign.", AwardCondition.EvaluateType.Victory)
                .Set("_complete", CompleteLevel.CompleteType.All)
                .Set("_levels", Array.ConvertAll(Levels, l => Make<CompleteLevel.LevelAndCount>("_level", l, "_count", 1)));
            var victories = Award<VictoryCount>(AwardType.VictoryCount, "Bronze Star", "Win two missions in a row.", AwardCondition.EvaluateType.Victory)
                .Set("_successive", true)
                .Set("_victoryCount", 2);
            var casualties = Award<CasualtyCount>(AwardType.CasualtyCount, "Combat Action Ribbon", "Defeat three Taliban units.", AwardCondition.EvaluateType.Event)
                .Set("_count", 3)
                .Set("_armyMask", BitField.GetMask(ArmyType.Taliban, ArmyType.Militia))
                .Set("_unitMask", BitField.Everything)
                .Set("_sourceArmyMask", BitField.GetMask(ArmyType.USArmy))
                .Set("_sourceUnitMask", BitField.Everything)
                .Set("_sourceMineMask", BitField.Nothing);
            var minHm = Award<MinHeartsAndMinds>(AwardType.MinHeartsAndMinds, "Hard Lesson", "Let the province's hearts and minds fall below 20.", AwardCondition.EvaluateType.GameOver)
                .Set("_minHeartsAndMinds", 20);
            int us = BitField.GetMask(ArmyType.USArmy);
            var counted = new AwardCondition[] // counted as the game's events come
            {
                Award<AirstrikeCount>(AwardType.AirstrikeCount, "Air Medal", "Destroy a Taliban unit from the air.", AwardCondition.EvaluateType.Event).Set("_count", 1),
                Award<DeliveredAidCount>(AwardType.DeliveredAidCount, "Humanitarian Service Medal", "Deliver aid to villages twice.", AwardCondition.EvaluateType.Event).Set("_count", 2),
                Award<DisarmedMineCount>(AwardType.DisarmedMineCount, "Explosive Ordnance Badge", "Disarm an IED.", AwardCondition.EvaluateType.Event).Set("_count", 1),
                Award<HealedUnitCount>(AwardType.HealedUnitCount, "Combat Medical Badge", "Heal a wounded rifle platoon.", AwardCondition.EvaluateType.Event).Set("_count", 1).Set("_armyMask", us).Set("_unitMask", BitField.GetMask(UnitType.Infantry)),
                Award<OperationalUnitCount>(AwardType.OperationalUnitCount, "Meritorious Unit Commendation", "Field eight units by the second turn.", AwardCondition.EvaluateType.Event).Set("_count", 8).Set("_armyMask", us).Set("_unitMask", BitField.Everything).Set("_turnLimit", 2),
                Award<SnipeActionCount>(AwardType.SnipeActionCount, "Sniper Badge", "Take a sniper's shot.", AwardCondition.EvaluateType.Event).Set("_count", 1),
                Award<TrainedUnitCount>(AwardType.TrainedUnitCount, "Army Service Ribbon", "Train a platoon.", AwardCondition.EvaluateType.Event).Set("_count", 1).Set("_armyMask", BitField.Everything).Set("_unitMask", BitField.Everything),
                Award<UnitHandoverCount>(AwardType.UnitHandoverCount, "Afghanistan Campaign Medal", "Hand a unit over to the Afghan army.", AwardCondition.EvaluateType.Event).Set("_count", 1).Set("_unitMask", BitField.Everything),
            };
            var atGameOver = new AwardCondition[] // judged on the state the mission ends in
            {
                Award<StructureCount>(AwardType.StructureCount, "Meritorious Service Medal", "End a mission holding a base.", AwardCondition.EvaluateType.GameOver)
                    .Set("_targets", new[] { Make<StructureCount.CountTarget>("_count", 1, "_armyMask", us, "_structureMask", BitField.Everything) }),
                Award<UnitCount>(AwardType.UnitCount, "Army Commendation Medal", "End a mission with eight units.", AwardCondition.EvaluateType.GameOver)
                    .Set("_targets", new[] { Make<UnitCount.CountTarget>("_count", 8, "_armyMask", us, "_unitMask", BitField.Everything) }),
                Award<IncreasingHM>(AwardType.IncreasingHM, "Civil Actions Medal", "Win hearts and minds on the second turn.", AwardCondition.EvaluateType.GameOver).Set("_amount", 1).Set("_turnCount", 0),
                Award<MaxVillageHM>(AwardType.MaxVillageHM, "Friend of the Elders", "Win a village's hearts and minds to 90.", AwardCondition.EvaluateType.GameOver).Set("_heartsAndMindsThreshold", 90).Set("_villageCount", 1),
                Award<RankAndScore>(AwardType.RankAndScore, "Legion of Merit", "End a mission with 2000 political points.", AwardCondition.EvaluateType.GameOver).Set("_minRank", Rank.SecondLieutenant).Set("_minPoliticalPoints", 2000),
            };
            var awards = new List<AwardCondition> { complete, victories, casualties, minHm };
            awards.AddRange(counted);
            awards.AddRange(atGameOver);
            return awards.ToArray();
        }

        static T Award<T>(AwardType type, string title, string description, AwardCondition.EvaluateType evaluateOn) where T : AwardCondition
        {
            T award = ScriptableObject.CreateInstance<T>()
                .Set("_awardType", type)
                .Set("_awardIcon", Named(Wiring.Sprite(), type.ToString()))
                .Set("_awardTitle", title)
                .Set("_awardDescription", description)
                .Set("_evaluateOn", evaluateOn);
            award.name = type.ToString();
            return award;
        }

        /// <summary>Candidates (one moderate president, liberal and conservative decks), portraits, vote handlers and the offensives an election launches.</summary>
        static void BuildElections()
        {
            Candidates = new[]
            {
                Candidate("Hamid Barakzai", Policy.Moderate, 50, "Airstrike cooldown -1", "_modifyAirstrikeCooldown", OperationType.Decrease, 1f),
                Candidate("Ashraf Noori", Policy.Liberal, 20, "Political points per turn +50", "_modifyPpAllocationPerTurn", OperationType.Increase, 50f),
                Candidate("Zalmai Rahimi", Policy.Liberal, 30, "More intel from villages", "_modifyChanceToGainIntelFromVillages", OperationType.Increase, 10f),
                Candidate("Gul Agha Sherzai", Policy.Conservative, 80, "Taliban spawn more often", "_modifyTalSpawnProbablity", OperationType.Increase, 10f),
                Candidate("Abdul Wardak", Policy.Conservative, 70, "Movement costs more", "_modifyPpMovementCost", OperationType.Increase, 5f),
            };
            Portraits = new[] { Wiring.Sprite(), Wiring.Sprite(), Wiring.Sprite() };
            ElectionHandlers = new[]
            {
                Handler(ElectionEventHandlerType.OnAidDeleiveredToVillage, OperationType.Increase, 5f, 0, 0, 0, 0),
                Handler(ElectionEventHandlerType.OnUnitKilled, OperationType.Decrease, 3f, BitField.GetMask(ArmyType.USArmy), BitField.Everything, 0, 0),
                Handler(ElectionEventHandlerType.OnMineDetonated, OperationType.Decrease, 4f, BitField.Everything, 0, 0, BitField.Everything),
                Handler(ElectionEventHandlerType.ForEachVillageConnectedToHighway, OperationType.Increase, 1f, 0, 0, 0, 0),
            };
            Interval anyHm = new Interval(Interval.TopologyType.Closed, 0, 100);
            FobOffensives = new[] { ScriptableObject.CreateInstance<FOBOffensive>().Set("_heartsAndMindsRange", anyHm).Set("_maxTargets", 1).Set("_maxInfantryPerTarget", 2).Set("_maxVehiclesPerTarget", 1) };
            WaterworksOffensives = new[] { ScriptableObject.CreateInstance<WaterworksOffensive>().Set("_heartsAndMindsRange", anyHm).Set("_maxTargets", 1).Set("_maxInfantryPerTarget", 1).Set("_maxVehiclesPerTarget", 1) };
            IedOffensives = new[] { ScriptableObject.CreateInstance<IEDOffensive>().Set("_heartsAndMindsRange", anyHm).Set("_maxCount", 2) };
        }

        static ElectionCandidate Candidate(string name, Policy policy, int conservativeScore, string effect, string modifier, OperationType operation, float value)
        {
            var candidate = ScriptableObject.CreateInstance<ElectionCandidate>()
                .Set("_displayName", name)
                .Set("_policy", policy)
                .Set("_biography", name + " stands for a " + policy.ToString().ToLower() + " Afghanistan.")
                .Set("_conservativeScore", conservativeScore)
                .Set("_effectTitle1", "If elected")
                .Set("_effectLine1", effect)
                .Set("_effectFlag1", ArmyType.USArmy)
                .Set("_electedHeadline", name + " wins the election")
                .Set("_electedSubHeadline", effect)
                .Set(modifier, Make<OptionalOperationValue>("_useValue", true, "_operation", operation, "_value", value));
            candidate.name = name;
            return candidate;
        }

        static ElectionEventHandler Handler(ElectionEventHandlerType type, OperationType operation, float votes, int armies, int units, int structures, int mines)
        {
            return ScriptableObject.CreateInstance<ElectionEventHandler>()
                .Set("_eventType", type)
                .Set("_armyMask", armies)
                .Set("_unitMask", units)
                .Set("_structureMask", structures)
                .Set("_mineMask", mines)
                .Set("_voteAdjustment", Adjustment(operation, votes, votes));
        }

        /// <summary>The political event deck: a prefab whose children are the events, each running the scenario actions beside it.</summary>
        static void BuildPoliticalEvents()
        {
            var deck = PlayerLoop.CreatePrefab("PoliticalEvents");
            PoliticalEvent(deck, "Aid convoy praised", PoliticalEventType.Good, "Congress praises the aid effort", OperationType.Increase, 500);
            PoliticalEvent(deck, "Civilian casualties", PoliticalEventType.Bad, "Civilian casualties spark outrage", OperationType.Decrease, 300);
            PoliticalEvents = deck.AddComponent<PoliticalEventData>();
        }

        static void PoliticalEvent(GameObject deck, string name, PoliticalEventType type, string headline, OperationType operation, int points)
        {
            var go = Wiring.Child(deck, name);
            go.AddComponent<PoliticalEvent>()
                .Set("_politicalEventType", type)
                .Set("_image", Wiring.Sprite())
                .Set("_bullets", new[] { (operation == OperationType.Increase ? "+" : "-") + points + " political points" })
                .Set("_headline", headline)
                .Set("_body", headline + ".");
            go.AddComponent<ScenarioActions.AdjustPoliticalPoints>().Set("_adjustmentValue", Adjustment(operation, points, points));
        }

        static NewspaperData Newspaper(string headline, string body)
        {
            var data = ScriptableObject.CreateInstance<NewspaperData>()
                .Set("_image", Wiring.Sprite())
                .Set("_headline", headline)
                .Set("_body", body)
                .Set("_bullets", new List<string> { body });
            data.name = headline;
            return data;
        }

        public static AdjustmentValue Adjustment(OperationType operation, float min, float max)
        {
            return Make<AdjustmentValue>("_operation", operation, "_sampleParameter", SampleParameter.RandomSample,
                "_interval", new Interval(Interval.TopologyType.Closed, min, max));
        }

        /// <summary>A serialized struct or class value with its fields set (name, value pairs).</summary>
        public static T Make<T>(params object[] fields) where T : new()
        {
            object value = new T();
            for (int i = 0; i < fields.Length; i += 2)
                value.Set((string)fields[i], fields[i + 1]);
            return (T)value;
        }

        static Sprite Named(Sprite sprite, string name)
        {
            sprite.name = name;
            return sprite;
        }

        /// <summary>As Unity deserializes a component: null serialized strings, fields of [Serializable] classes (theirs too), arrays and lists get an empty value.</summary>
        public static T Defaults<T>(this T component) where T : class
        {
            for (Type type = component.GetType(); type != null && type.Assembly != typeof(Component).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (info.GetValue(component) != null || info.IsNotSerialized || (!info.IsPublic && info.GetCustomAttribute<SerializeField>() == null))
                        continue;
                    Type t = info.FieldType;
                    if (t == typeof(string))
                        info.SetValue(component, "");
                    else if (t.IsArray)
                        info.SetValue(component, Array.CreateInstance(t.GetElementType(), 0));
                    else if (!typeof(UnityEngine.Object).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract
                        && (t.IsSerializable || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) && t.GetConstructor(Type.EmptyTypes) != null)
                        info.SetValue(component, Activator.CreateInstance(t).Defaults());
                }
            }
            return component;
        }
    }
}
