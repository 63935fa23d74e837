// The campaign level scenes: an authored hex map (AuthorLevel) with its structures and units placed, and the Scenario with its objectives and scripted events.
using System.Collections.Generic;
using ProceduralLevelBuilder;
using ScenarioActions;
using ScenarioConditions;
using ScenarioEvents;
using TerrainDesigner;
using UnityEngine;

namespace Example
{
    public static class CampaignLevel
    {
        const int Width = 40, Height = 30, Padding = 2;

        static readonly HexCoordinate HqCell = new HexCoordinate(-8, 8, 0);
        static readonly HexCoordinate CaveCell = new HexCoordinate(12, -16, 4);
        /// <summary>The stream out of the lake, drawn by its WaterBody (the cells it runs through become river).</summary>
        public static readonly HexCoordinate[] RiverCells = { new HexCoordinate(-8, -2, 10), new HexCoordinate(-7, -3, 10), new HexCoordinate(-6, -4, 10) };
        /// <summary>The shore of a pond by the highway, drawn by a filled WaterBody (the highway cells on it stay highway).</summary>
        public static readonly HexCoordinate[] PondShore = { new HexCoordinate(11, -4, -7), new HexCoordinate(11, -3, -8), new HexCoordinate(10, -2, -8),
            new HexCoordinate(9, -2, -7), new HexCoordinate(9, -3, -6), new HexCoordinate(10, -4, -6) };

        /// <summary>Level 1: reinforce and hold the district. Turn 1: an election and a coming storm; turn 2: reinforcements and a political event; won on turn 3.</summary>
        public static void BuildLevel1()
        {
            BuildMap(Vector3.zero);
            GameObject scenario = BuildScenario(5, 3000, Objective("reinforce", "Bring four rifle platoons into the district", ""),
                Objective("hold", "Hold the headquarters until the elders meet (turn 3)", ""));

            GameObject reinforcements = Zone("ReinforcementZone", HqCell.GetCoordinateInDirection(HexCoordinate.Direction.East), 2);
            var events = new GameObject("ScenarioEvents");
            events.AddComponent<SaveTarget>();
            GameObject briefing = Event<OnGameSetup>(events, "Briefing");
            GameObject patrol = Zone("PatrolZone", new HexCoordinate(-2, 3, -1), 0);
            patrol.AddComponent<FocusGameCamera>(); // the camera opens on the patrol, not the HQ
            SpawnUs(briefing, Prefabs.UsUnits[UnitType.SpecialForces], patrol, 1, "Patrol @");
            SpawnEnemy(briefing, Prefabs.TalibanInfantry, Zone("CaveZone", CaveCell.GetCoordinateInDirection(HexCoordinate.Direction.West), 1), 1);
            briefing.AddComponent<LogMessage>().Set("_message", "Operation First Light: the district elders meet on turn 3. Reinforcements arrive on turn 2.");
            briefing.AddComponent<SetGameObjectActive>().Set("_gameObjects", new[] { Water(RiverCells, false), Water(PondShore, true) });
            briefing.AddComponent<AddTimelineNotice>().Set("_turn", 2).Set("_text", "Reinforcements").Set("_sprite", CampaignAssets.TimelineSprites.FindSprite("Reinforcements"));

            GameObject arrival = Event<OnPlayerTurn>(events, "Reinforcements").GetComponent<OnPlayerTurn>()
                .Set("_evaluateOnTurnPhase", TurnPhase.Start).Set("_evaluateOnPlayerMask", EnumMask.GetMask(PlayerType.Human)).Set("_evaluateFromTurn", 2).gameObject;
            SpawnUs(arrival, Prefabs.UsUnits[UnitType.Infantry], reinforcements, 2, "Reinforcement @");
            arrival.AddComponent<LogMessage>().Set("_message", "Two rifle platoons have reached the headquarters.");

            GameObject news = Event<OnPlayerTurn>(events, "News").GetComponent<OnPlayerTurn>()
                .Set("_evaluateOnTurnPhase", TurnPhase.Start).Set("_evaluateOnPlayerMask", EnumMask.GetMask(PlayerType.Human)).Set("_evaluateFromTurn", 2).gameObject;
            news.AddComponent<SpawnPoliticalEvent>().Set("_eventDeck", new List<PoliticalEventData> { CampaignAssets.PoliticalEvents });
            news.AddComponent<LogMessage>().Set("_message", "The papers at home report on the operation.");

            GameObject unrest = Event<OnPlayerTurn>(events, "ElectionAndStorm").GetComponent<OnPlayerTurn>()
                .Set("_evaluateOnTurnPhase", TurnPhase.Start).Set("_evaluateOnPlayerMask", EnumMask.GetMask(PlayerType.Human)).gameObject;
            unrest.AddComponent<SpawnElection>();
            unrest.AddComponent<SpawnStorm>();
            unrest.AddComponent<LogMessage>().Set("_message", "The province votes for a new governor, and a sand storm is coming.");

            GameObject reinforced = Event<OnPlayerTurn>(events, "Reinforced").GetComponent<OnPlayerTurn>()
                .Set("_evaluateOnTurnPhase", TurnPhase.End).Set("_evaluateOnPlayerMask", EnumMask.GetMask(PlayerType.Human)).gameObject;
            Filter infantry = reinforced.AddComponent<Filter>().Defaults()
                .Set("_byType", CellObjectType.Unit)
                .Set("_byArmyMask", EnumMask.GetMask(ArmyType.USArmy))
                .Set("_byUnitMask", EnumMask.GetMask(UnitType.Infantry))
                .Set("_setKeywordForCount", new SetKeyword("filterCount").Set("_setKeyword", true));
            reinforced.AddComponent<IfCountFilterObjects>().Set("_filter", infantry).Set("_triggerOnCount", new Interval(Interval.TopologyType.Closed, 4, 100));
            reinforced.AddComponent<SetObjectiveStatus>().Set("_objectiveKey", "reinforce").Set("_status", ScenarioStatus.Completed);
            reinforced.AddComponent<LogMessage>().Set("_message", "{filterCount} rifle platoons hold the district.");

            GameObject held = Event<OnPlayerTurn>(events, "Held").GetComponent<OnPlayerTurn>()
                .Set("_evaluateOnTurnPhase", TurnPhase.Start).Set("_evaluateOnPlayerMask", EnumMask.GetMask(PlayerType.Human)).Set("_evaluateFromTurn", 3).gameObject;
            held.AddComponent<SetObjectiveStatus>().Set("_objectiveKey", "hold").Set("_status", ScenarioStatus.Completed);
            held.AddComponent<LogMessage>().Set("_message", "The elders have met: the district is ours.");

            LoseOnHqDestroyed(events, "hold");
            LoseOnFinalTurn(events, "hold");
            LoseOnBankruptcy(events, "hold");
            PoliticalDefeat(scenario, "hold");
        }

        /// <summary>Level 2: destroy the Taliban cave within five turns (an Apache flies out in two and strikes once a turn); Taliban fighters come at the headquarters, the papers report on the second turn (a countdown). Lost when the turns run out.</summary>
        public static void BuildLevel2()
        {
            BuildMap(Vector3.zero);
            GameObject scenario = BuildScenario(5, 2000, Objective("cave", "Destroy the Taliban cave in the hills", ""));
            GameObject attackers = Zone("AttackZone", new HexCoordinate(-3, 6, -3), 1);

            var events = new GameObject("ScenarioEvents");
            events.AddComponent<SaveTarget>();
            GameObject briefing = Event<OnGameSetup>(events, "Briefing");
            briefing.AddComponent<LogMessage>().Set("_message", "Operation Long Night: the cave must fall before the end of turn 5.");
            SpawnEnemy(briefing, Prefabs.TalibanInfantry, attackers, 2);

            GameObject destroyed = Event<OnStructureDestroyed>(events, "CaveDestroyed").GetComponent<OnStructureDestroyed>()
                .Set("_byArmyMask", EnumMask.GetMask(ArmyType.Taliban))
                .Set("_byStructureMask", (StructureType)EnumMask.Everything).gameObject;
            destroyed.AddComponent<SetObjectiveStatus>().Set("_objectiveKey", "cave").Set("_status", ScenarioStatus.Completed);

            GameObject news = Event<OnPlayerTurn>(events, "News").GetComponent<OnPlayerTurn>()
                .Set("_evaluateOnTurnPhase", TurnPhase.Start).Set("_evaluateOnPlayerMask", EnumMask.GetMask(PlayerType.Human)).gameObject;
            news.AddComponent<IfCountdown>().Set("_count", 2);
            news.AddComponent<SpawnPoliticalEvent>().Set("_eventDeck", new List<PoliticalEventData> { CampaignAssets.PoliticalEvents });

            LoseOnHqDestroyed(events, "cave");
            LoseOnFinalTurn(events, "cave");
            PoliticalDefeat(scenario, "cave");
        }

        #region Map

        /// <summary>Terrain, its builders and the AuthorLevel whose cells are painted: plains, a road from the headquarters to the village, a highway, a lake, hills with a cave.</summary>
        static void BuildMap(Vector3 origin)
        {
            GameObject terrainObject = SkirmishLevel.Terrain(origin + new Vector3(-350f, 0f, -225f), new Vector3(700f, 40f, 450f)).gameObject; // hills below the camera (78 above the ground at its farthest), so the cave on top is seen and clicked

            var grid = new HexGrid<ProceduralCell>(Width + Padding * 2, Height + Padding * 4, Vector2.zero);
            var painted = new Dictionary<HexCoordinate, ProceduralCellType>();
            painted[HqCell] = ProceduralCellType.HQ;
            painted[new HexCoordinate(0, 0, 0)] = ProceduralCellType.Village;
            painted[new HexCoordinate(4, -8, 4)] = ProceduralCellType.Village;
            painted[new HexCoordinate(-4, 10, -6)] = ProceduralCellType.Village;
            for (HexCoordinate c = HqCell.GetCoordinateInDirection(HexCoordinate.Direction.East); c.X < 0; c = c.GetCoordinateInDirection(HexCoordinate.Direction.East))
                painted[c] = ProceduralCellType.Road;
            for (int x = -14; x <= 14; x++)
                painted[new HexCoordinate(x, -x + 8, -8)] = ProceduralCellType.Highway;
            foreach (HexCoordinate c in new[] { new HexCoordinate(-10, 0, 10), new HexCoordinate(-9, -1, 10), new HexCoordinate(-10, -1, 11) })
                painted[c] = ProceduralCellType.Lake;
            for (int dx = -2; dx <= 2; dx++)
                for (int dz = -2; dz <= 2; dz++)
                    if (System.Math.Abs(dx + dz) <= 2)
                        painted[new HexCoordinate(CaveCell.X + dx, -CaveCell.X - dx - CaveCell.Z - dz, CaveCell.Z + dz)] = ProceduralCellType.Mountains;
            painted[CaveCell] = ProceduralCellType.Cave;

            var cells = new List<ProceduralCell>();
            for (int x = 0; x < grid.Width; x++)
            {
                for (int y = 0; y < grid.Height; y++)
                {
                    HexCoordinate coordinate = grid.GetCoordinate(x, y);
                    var cell = new ProceduralCell(coordinate, 1f);
                    cell.type = painted.TryGetValue(coordinate, out ProceduralCellType type) ? type : ProceduralCellType.Plains;
                    cells.Add(cell);
                }
            }

            new GameObject("AuthorLevel").AddComponent<AuthorLevel>()
                .Set("_width", Width)
                .Set("_height", Height)
                .Set("_padding", Padding)
                .Set("_material", Wiring.Material())
                .Set("_baseMapResolution", 128)
                .Set("_allCells", cells)
                .Set("_activeCells", new List<ProceduralCell>())
                .Set("_cellPrefabs", Prefabs.CellPrefabs);
            Dressing(terrainObject, new HexCoordinate(0, 0, 0), new HexCoordinate(4, -8, 4), new HexCoordinate(-4, 10, -6));
        }

        /// <summary>A river (or a filled lake) the author draws through cells, shown by a scenario event once the grid is built (it turns its cells to river):
        /// its shore mesh is an extrusion snapped to the hexes and laid on the terrain.</summary>
        static GameObject Water(HexCoordinate[] through, bool filled)
        {
            var river = new GameObject("WaterBody");
            river.SetActive(false);
            river.AddComponent<WaterBody>().Set("_newTerrainType", TerrainType.River).Set("_filled", filled).Set("_shoreWidth", 0.5f);
            GameObject shore = Wiring.Child(river, "Shore");
            var extrusion = shore.AddComponent<QuariVik.Extrusion>();
            shore.AddComponent<QuariVik.LineProfileBuilder>();
            shore.AddComponent<HexSnapPathModifier>();
            shore.AddComponent<ConformToTerrainModifier>().Set("_heightOffset", 0.3f); // the water stands over the ground
            extrusion.Path = new List<QuariVik.ExtrusionPathPoint>(System.Array.ConvertAll(through, c => new QuariVik.ExtrusionPathPoint(c.GetCartesian())));
            return river;
        }

        /// <summary>The level's dressing: civilians around the villages' markers, dropped onto the ground (the terrain is tagged as ground);
        /// and the props and decals an author scatters over the ground through the distributions' public methods.</summary>
        static void Dressing(GameObject ground, params HexCoordinate[] villages)
        {
            ground.tag = Tag.MountainGround;
            var markers = new GameObject("VillageMarkers");
            foreach (HexCoordinate village in villages)
                Wiring.Child(markers, "Marker").transform.position = village.GetCartesian();
            var dressing = new GameObject("Dressing");
            foreach (string group in new[] { "Civilians", "Props", "Decals", "EnvDust" })
                Wiring.Child(dressing, group);
            dressing.transform.Find("Civilians").gameObject.AddComponent<RequiresQualityLevel>().Set("_minimumQualityLevel", GameSettings.QualityLevel.Medium); // shown from medium quality up
            dressing.AddComponent<CiviliansDistribution>().Set("VillagesParent", markers).Set("VillagerPrefab", PlayerLoop.CreatePrefab("Villager"));
            dressing.AddComponent<PropsDistribution>().Set("BoundryLimitX", 300).Set("BoundryLimitZ", 200)
                .Set("MountainTreesMaxHeight", 60f).Set("GroundTreesMaxHeight", 20f).Set("InstantiatePercentage", 0.3f).Set("InstantiatePercentageThick", 0.1f)
                .Set("TreeList", new[] { PlayerLoop.CreatePrefab("rock") }).Set("RockScaleMin", 0.5f).Set("RockScaleMax", 2f)
                .Set("PropBunchRadiusMax", 4f).Set("PropBunchDensityMin", 1).Set("PropBunchDensityMax", 4).Set("AvoidVillageDistance", 20f)
                .Set("HighwayParent", new GameObject("Highway")).Set("VillagesParent", markers).Set("ParentDistribution", dressing);
            var soil = PlayerLoop.CreatePrefab("Soil03 Decal");
            soil.AddComponent<BBDecalOrthogonal>();
            dressing.AddComponent<DecalsDistribution>().Set("DecalsAmount", 4).Set("DecalList", new[] { soil }).Set("MinScale", 1f).Set("MaxScale", 3f)
                .Set("MaxHeightDecalsSpawn", 20f).Set("MinDistanceFromOther", 30).Set("VillagerDecalPrefab", soil).Set("EnvDust01", PlayerLoop.CreatePrefab("Dust"))
                .Set("ParentDistribution", dressing);
        }

        /// <summary>Units come onto the map through scenario actions (CellManager has no grid while the level scene wakes).</summary>
        static void SpawnUs(GameObject scenarioEvent, Unit prefab, GameObject zone, int count, string name)
        {
            scenarioEvent.AddComponent<SpawnHumanUnitsInZone>().Defaults()
                .Set("_zone", zone.GetComponent<Zone>())
                .Set("_unitPrefab", prefab)
                .Set("_count", CampaignAssets.Adjustment(OperationType.Increase, count, count))
                .Set("_setName", new OptionalString(name).Set("_useValue", true))
                .Set("_startingDirection", HexCoordinate.Direction.East);
        }

        static void SpawnEnemy(GameObject scenarioEvent, Unit prefab, GameObject zone, int count)
        {
            scenarioEvent.AddComponent<SpawnEnemyUnitsInZone>().Defaults()
                .Set("_zone", zone.GetComponent<Zone>())
                .Set("_unitPrefab", prefab)
                .Set("_count", CampaignAssets.Adjustment(OperationType.Increase, count, count));
        }

        static GameObject Zone(string name, HexCoordinate centre, int radius)
        {
            var go = new GameObject(name);
            go.transform.position = centre.GetCartesian();
            go.AddComponent<Zone>().Set("_radius", radius);
            return go;
        }

        #endregion

        #region Scenario

        static ScenarioObjective Objective(string key, string title, string showOn)
        {
            return new ScenarioObjective().Set("_key", key).Set("_title", title).Set("_showOn", showOn);
        }

        /// <summary>The Scenario (grid, turns, points, objectives) with the politics and weather beside it, and the time of day.</summary>
        static GameObject BuildScenario(int maxTurns, int politicalPoints, params ScenarioObjective[] objectives)
        {
            var go = new GameObject("Scenario");
            // Elections before the Scenario: a load restores the Scenario's modifiers after the president's effect is applied again.
            go.AddComponent<Elections>()
                .Set("_maxElections", 2)
                .Set("_electionDuration", 1)
                .Set("_baseVotingScoreVillageVariation", new Interval(Interval.TopologyType.Closed, -5, 5))
                .Set("_timelineNoticeText", "Election result")
                .Set("_timelineNoticeSprite", CampaignAssets.TimelineSprites.FindSprite("Election"))
                .Set("_candidates", CampaignAssets.Candidates)
                .Set("_conservativePortraits", CampaignAssets.Portraits)
                .Set("_liberalPortraits", CampaignAssets.Portraits)
                .Set("_handlers", CampaignAssets.ElectionHandlers)
                .Set("_waterworksOffensive", CampaignAssets.WaterworksOffensives)
                .Set("_FOBOffensive", CampaignAssets.FobOffensives)
                .Set("_IEDOffensive", CampaignAssets.IedOffensives);
            go.AddComponent<Scenario>()
                .Set("_mapGridWidth", Width)
                .Set("_mapGridHeight", Height)
                .Set("_maxTurns", maxTurns)
                .Set("_startingPoliticalPoints", politicalPoints)
                .Set("_startingHeartsAndMinds", 45)
                .Set("_scenarioObjectives", new List<ScenarioObjective>(objectives));
            go.AddComponent<SaveTarget>();
            go.AddComponent<Weather>().Set("_arrivalDelay", 1).Set("_noticeSprite", CampaignAssets.TimelineSprites.FindSprite("Storm"));

            BaseScene.BuildEnvironment();
            return go;
        }

        static void PoliticalDefeat(GameObject scenario, string objectiveKey)
        {
            scenario.AddComponent<PoliticalDefeat>()
                .Set("_objectiveKey", objectiveKey)
                .Set("_newspaperData", CampaignAssets.DefeatWarning)
                .Set("_minConsecutiveTurns", 3);
        }

        /// <summary>A scenario event of type T on its own GameObject under the events root (its conditions and actions go beside it).</summary>
        static GameObject Event<T>(GameObject root, string name) where T : ScenarioEvent
        {
            var go = Wiring.Child(root, name);
            go.AddComponent<T>().Defaults();
            return go;
        }

        static void LoseOnHqDestroyed(GameObject events, string objectiveKey)
        {
            GameObject lost = Event<OnStructureDestroyed>(events, "HeadquartersLost").GetComponent<OnStructureDestroyed>()
                .Set("_byArmyMask", EnumMask.GetMask(ArmyType.USArmy))
                .Set("_byStructureMask", (StructureType)EnumMask.Everything)
                .Set("_byZone", new OptionalZone().Set("_useValue", true).Set("_value", Zone("HeadquartersZone", HqCell, 0).GetComponent<Zone>())).gameObject;
            lost.AddComponent<SetObjectiveStatus>().Set("_objectiveKey", objectiveKey).Set("_status", ScenarioStatus.Failed);
            lost.AddComponent<LogMessage>().Set("_message", "The headquarters has fallen.");
        }

        static void LoseOnFinalTurn(GameObject events, string objectiveKey)
        {
            GameObject final = Event<OnFinalTurnCompleted>(events, "OutOfTime");
            final.AddComponent<SetObjectiveStatus>().Set("_objectiveKey", objectiveKey).Set("_status", ScenarioStatus.Failed);
            final.AddComponent<LogMessage>().Set("_message", "Time has run out for the operation.");
        }

        static void LoseOnBankruptcy(GameObject events, string objectiveKey)
        {
            GameObject broke = Event<OnPlayerTurn>(events, "Bankrupt").GetComponent<OnPlayerTurn>()
                .Set("_evaluateOnTurnPhase", TurnPhase.End).Set("_evaluateOnPlayerMask", EnumMask.GetMask(PlayerType.Human)).gameObject;
            broke.AddComponent<IfPoliticalPointsInRange>().Set("_targetRange", new Interval(Interval.TopologyType.Closed, -100000, -1)).Set("_minConsecutiveTurns", 2);
            broke.AddComponent<SetObjectiveStatus>().Set("_objectiveKey", objectiveKey).Set("_status", ScenarioStatus.Failed);
        }

        #endregion
    }
}
