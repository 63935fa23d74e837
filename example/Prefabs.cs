// The prefabs the scenes and the game's code hold: units, mines, structures (one per level cell type), ObjectFactory prototypes and UI prefabs. Art is blank.
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    public static class Prefabs
    {
        public static GameObject Persistent;
        public static LoadingUi LoadingUi;
        public static GameObject Selection;
        public static Dictionary<UnitType, Unit> UsUnits;
        public static Unit MilitiaInfantry, TalibanInfantry, TalibanVehicle, AnaInfantry;
        public static Mine[] Mines;
        public static GameObject Headquarters, ForwardOperatingBase, Waterworks, Village, Cave, Road, Highway, River, Lake, RoadBridge, HighwayBridge;
        public static List<GameObject> CellPrefabs;
        public static List<GameObject> FactoryPrototypes;

        /// <summary>Makes every prefab anew (the stand-in's world is reset between runs).</summary>
        public static void Build()
        {
            LoadingUi = MenuScene.BuildLoadingUiPrefab();
            Persistent = MenuScene.BuildPersistentPrefab(LoadingUi);

            Selection = PlayerLoop.CreatePrefab("SelectionReticule");
            Wiring.Child(Selection, "Projector").AddComponent<Projector>().material = Wiring.Material();

            BuildUnits();
            BuildMines();
            BuildStructures();
            EquipLogistics();
            EquipMilitia();
            BuildFactoryPrototypes();
        }

        #region Units

        static void BuildUnits()
        {
            UsUnits = new Dictionary<UnitType, Unit>();
            Unit infantry = UsUnit("Rifle Platoon", UnitType.Infantry, UnitCategory.Infantry, 2, 3, 1, 2);
            infantry.gameObject.AddComponent<RationConsumer>().Set("_startingStockAmount", 5);
            infantry.gameObject.AddComponent<ObservationPointAction>().Set("_icon", Wiring.Sprite()).Set("_detectorRangeBonus", 1);
            Unit specialForces = UsUnit("Special Forces", UnitType.SpecialForces, UnitCategory.Infantry, 2, 3, 2, 3);
            specialForces.gameObject.AddComponent<RationConsumer>().Set("_startingStockAmount", 5);
            specialForces.gameObject.AddComponent<AmbushAction>().Set("_icon", Wiring.Sprite()).Set("_detectionRangeBonus", 1);
            specialForces.gameObject.AddComponent<InstantResupplyAction>().Set("_icon", Wiring.Sprite());
            specialForces.gameObject.AddComponent<SnipeAction>().Set("_icon", Wiring.Sprite()).Set("_combatRange", 2).Set("_canAttackCategoryMask", (UnitCategory)(1 << (int)UnitCategory.Infantry)).Set("_indirectCombatType", IndirectCombatType.Snipe);
            specialForces.gameObject.AddComponent<RappelFromHelicopters>().Set("_overrideUnloadingAdjacencyRule", true).Set("_unloadRules", new List<RappelFromHelicopters.UnloadRule> // ropes down onto mountains from a hovering helicopter; elsewhere it lands
                { new RappelFromHelicopters.UnloadRule().Set("_unloadableTerrainMask", BitField.GetMask(TerrainType.Mountains)).Set("_unloadAdjacencyRuleOverride", AdjacencyRule.SameCellOnly),
                  new RappelFromHelicopters.UnloadRule().Set("_unloadableTerrainMask", BitField.Everything).Set("_unloadAdjacencyRuleOverride", AdjacencyRule.SameCellOrNeighbouringCell) });
            GameObject squad = specialForces.GetComponentInChildren<OpacityAnimator>(true).gameObject;
            squad.AddComponent<ShrinkWhenStoredAnimator>(); // shrinks into its transport
            squad.AddComponent<SquadAnimator>().Set("_animatedSoldierPrefab", Soldier()).Set("_infantryType", InfantryAnimator.InfantryType.US_SF);
            infantry.gameObject.AddComponent<UpgradePromotedUnitAction>().Set("_icon", Wiring.Sprite()).Set("_newUnitPrefab", specialForces.gameObject);
            infantry.gameObject.AddComponent<UnlockUnitActionsWhenFullyPromoted>().Set("_lockedUnitActions", new UnitAction[] { infantry.gameObject.AddComponent<AmbushAction>().Set("_icon", Wiring.Sprite()) }); // veterans lay ambushes
            AnaInfantry = NewUnit("ANA Infantry", UnitType.Infantry, UnitCategory.Infantry, ArmyType.AfghanArmy, 2, 3, 1, 2, OccupancyType.Ground); // trained at a base by a rifle platoon
            AnaInfantry.gameObject.AddComponent<HumanUnitAI>();
            AnaInfantry.gameObject.AddComponent<RevealWhileNotStored>().Setup(DetectionType.Opponent, PlayerType.HumanPlayer);
            AnaInfantry.gameObject.AddComponent<UnitPromotion>();
            AnaInfantry.gameObject.AddComponent<UnitBuildCost>().Set("_baseCost", 250).Set("_maxCost", 250);
            infantry.gameObject.AddComponent<UnitTrainer>().Set("_trainableUnitPrefab", AnaInfantry.gameObject).Set("_turnsToTrainUnit", 1).Set("_completionNotification", "ANA platoon trained");
            Unit mrap = UsUnit("MRAP", UnitType.MineProtectedPersonnelCarrierVehicle, UnitCategory.Vehicle, 3, 4, 1, 2);
            mrap.gameObject.AddComponent<FuelConsumer>().Set("_startingStockAmount", 5).Set("_breakdownWhenDepleted", true);
            mrap.gameObject.AddComponent<MineDetector>().Set("_detectionRange", 1).Set("_detectionType", DetectionType.Intel);
            mrap.gameObject.AddComponent<MineResistance>().Set("_avoidDamageProbability", 50).Set("_disarmDetected", true).Set("_rewardPoliticalPoints", true);
            mrap.gameObject.AddComponent<MineSweepAction>().Set("_icon", Wiring.Sprite()).Set("_sweepRadius", 1);
            mrap.gameObject.AddComponent<HealAction>().Set("_icon", Wiring.Sprite()).Set("_politicalPointsCost", 100).Set("_canRepairStructures", true).Set("_repairStructureCost", 100).Set("_canRepairWaterworks", true).Set("_adjacencyRule", AdjacencyRule.NeighbouringCellsOnly);
            mrap.gameObject.AddComponent<FollowAction>().Set("_canFollow", true).Set("_canLead", true);
            mrap.gameObject.AddComponent<ConvoyAction>().Set("_icon", Wiring.Sprite());
            mrap.gameObject.AddComponent<RefuelUnitAction>().Set("_icon", Wiring.Sprite()).Set("_adjacencyRule", AdjacencyRule.NeighbouringCellsOnly);
            Unit artillery = UsUnit("Howitzer", UnitType.TowedArtillery, UnitCategory.Artillery, 2, 2, 0, 1);
            artillery.gameObject.AddComponent<AmmoConsumer>().Set("_startingStockAmount", 5);
            artillery.gameObject.AddComponent<ArtilleryLoading>().Set("_canBeLoaded", true); // slung under a helicopter, set down only at the HQ or into a pit
            artillery.gameObject.AddComponent<IndirectCombatAction>().Set("_icon", Wiring.Sprite()).Set("_combatRange", 4).Set("_combatStrength", 2);
            GameObject gun = artillery.GetComponentInChildren<OpacityAnimator>(true).gameObject; // the gun turns toward its target and fires from its muzzle
            var muzzle = new TransformSocket();
            muzzle.SetSocket(artillery.transform, Wiring.Child(gun, "Muzzle").transform);
            artillery.gameObject.AddComponent<ArtilleryAnimator>().Set("_pivot", gun.transform).Set("_muzzleOrigin", muzzle).Set("_indirectCombatMuzzleEffect", "ArtilleryMuzzleFlash").Set("_indirectCombatHitEffect", "ArtilleryExplosion");
            Unit apache = UsUnit("Apache", UnitType.AttackHelicopter, UnitCategory.Aircraft, 2, 6, 2, 3, OccupancyType.Air);
            apache.gameObject.AddComponent<FuelConsumer>().Set("_startingStockAmount", 5);
            apache.gameObject.AddComponent<AirstrikeAction>().Set("_icon", Wiring.Sprite()).Set("_attackRadius", 3);
            foreach (var lift in new[] { (UnitType.MediumLiftHelicopter, "Black Hawk"), (UnitType.HeavyLiftHelicopter, "Chinook") })
            {
                Unit helicopter = UsUnit(lift.Item2, lift.Item1, UnitCategory.Aircraft, 2, 6, 0, 2, OccupancyType.Air);
                helicopter.gameObject.AddComponent<FuelConsumer>().Set("_startingStockAmount", 5);
                helicopter.gameObject.AddComponent<UnitStorage>().Set("_garrisonOptionIcon", Wiring.Sprite()).Set("_numSpaces", 2)
                    .Set("_storableUnitCategories", lift.Item1 == UnitType.HeavyLiftHelicopter ? EnumMask.GetMask(UnitCategory.Infantry, UnitCategory.Artillery) : EnumMask.GetMask(UnitCategory.Infantry)); // troops; the Chinook slings a gun too
                helicopter.gameObject.AddComponent<IncreaseSightWhenStoringUnits>().Set("_additionalRange", 1); // the troops aboard look out too
                var troops = new TransformSocket(); // the troops seen aboard while it carries infantry
                troops.SetSocket(helicopter.transform, Wiring.Child(helicopter.gameObject, "Troops").transform);
                helicopter.gameObject.AddComponent<StorageSocketActivator>().Set("_injuredSocket", new TransformSocket()).Set("_injuredSockets", new List<StorageSocketActivator.UnitSocket>())
                    .Set("_goodsSockets", new List<StorageSocketActivator.GoodsSocket>(Wiring.PerEnum(typeof(GoodsType), new StorageSocketActivator.GoodsSocket()))).Set("_unitsSockets", new List<StorageSocketActivator.UnitSocket> { new StorageSocketActivator.UnitSocket().Set("_type", UnitType.Infantry).Set("_sockets", new List<TransformSocket> { troops }), new StorageSocketActivator.UnitSocket().Set("_type", UnitType.SpecialForces).Set("_sockets", new List<TransformSocket> { troops }) });
                helicopter.gameObject.AddComponent<HelicopterLanding>().Set("_icon", Wiring.Sprite());
                helicopter.gameObject.AddComponent<HelicopterLoadUnitAction>().Set("_icon", Wiring.Sprite()).Set("_adjacencyRule", AdjacencyRule.SameCellOrNeighbouringCell); // lands beside the troops to take them aboard
                helicopter.gameObject.AddComponent<HelicopterUnloadUnitAction>().Set("_icon", Wiring.Sprite()).Set("_adjacencyRule", AdjacencyRule.SameCellOrNeighbouringCell); // lands beside the cell they step onto
                Wiring.Fill(Animated<HelicopterAnimator>(helicopter)).Set("_moveSpeed", 10f).Set("_turnSpeed", 180f).Set("_pitchSpeed", 2f).Set("_rollSpeed", 2f)
                    .Set("_visualSocket", new TransformSocket()).Set("_weaponSocket", new TransformSocket()).Set("_directAttackWeaponSocket", new TransformSocket());
            }
            GameObject chinook = UsUnits[UnitType.HeavyLiftHelicopter].gameObject;
            chinook.AddComponent<GoodsTransport>().gameObject.AddComponent<GoodsLoader>(); // loading at a base first checks for goods aboard (it carries none)
            var sling = new TransformSocket(); // the gun seen slung under the Chinook while it carries one
            sling.SetSocket(chinook.transform, Wiring.Child(chinook, "SlungGun").transform);
            chinook.AddComponent<LoadoutSwitcher>().Set("_validUnits", BitField.GetMask(UnitType.TowedArtillery)).Set("_sockets", new List<TransformSocket> { sling })
                .Set("_loadouts", new List<LoadoutSwitcher.Loadout> { new LoadoutSwitcher.Loadout { name = "Gun", rules = { new LoadoutSwitcher.Rule(LoadoutSwitcher.Criteria.Units, (int)UnitType.TowedArtillery) }, modifiers = { new LoadoutSwitcher.Modifier { visible = true } } } });

            MilitiaInfantry = EnemyUnit("Militia", UnitType.Infantry, UnitCategory.Infantry, ArmyType.Militia, 1, 3, 1);
            MilitiaInfantry.gameObject.AddComponent<IntimidateAction>().Set("_icon", Wiring.Sprite());
            MilitiaInfantry.gameObject.AddComponent<UnitSoundBoard>().Set("_selection", new SelectionSounds()).Set("_detection", new DetectionSounds()).Set("_combat", new CombatSounds())
                .Set("_damage", new DamageSounds { worldDeath = "SFX_Unit_Death" }).gameObject.AddComponent<DetectedParticleEmission>(); // its death heard and its burst seen only while detected
            TalibanInfantry = EnemyUnit("Taliban Fighters", UnitType.Infantry, UnitCategory.Infantry, ArmyType.Taliban, 2, 3, 1);
            TalibanInfantry.gameObject.AddComponent<AmbushAction>().Set("_icon", Wiring.Sprite());
            Wiring.Child(TalibanInfantry.gameObject, "Model").AddComponent<BuryUndergroundAmbushAnimator>(); // dug in while lying in ambush
            TalibanInfantry.gameObject.AddComponent<RetreatAfterCombat>().Set("_retreatMode", RetreatMode.Retreat).Set("_retreatDistance", new IntRange(2, 3)); // hit and run: falls back east after it attacks
            TalibanVehicle = EnemyUnit("Technical", UnitType.MineProtectedPersonnelCarrierVehicle, UnitCategory.Vehicle, ArmyType.Taliban, 2, 4, 2);
            TalibanVehicle.gameObject.AddComponent<AmbushAction>().Set("_icon", Wiring.Sprite()); // sent to lie in ambush too (vehicle assault, offensives)
            foreach (Unit taliban in new[] { TalibanInfantry, TalibanVehicle })
            {
                taliban.gameObject.AddComponent<DamageReward>().Set("_politicalPointsReward", 50).Set("_heartsAndMindsReward", 2); // a blow to the Taliban wins support at home and nearby
                taliban.gameObject.AddComponent<RemainDetected>().Set("_detectingPlayerType", PlayerType.Human); // once spotted it stays marked where it stands, and halts the spotter
            }
            MilitiaInfantry.gameObject.AddComponent<DamagePenalty>().Set("_politicalPointCost", 100).Set("_heartsAndMindsCost", 5); // fighting local men costs support
            foreach (Unit vehicle in new[] { mrap, TalibanVehicle })
                Animated<VehicleAnimator>(vehicle).Set("_directCombatHitEffect", "VehicleHitEffect")
                    .Set("_turretSocket", new TransformSocket()).Set("_directMuzzleSocket", new TransformSocket()).Set("_indirectMuzzleSocket", new TransformSocket());
        }

        static Unit UsUnit(string title, UnitType type, UnitCategory category, int health, int moves, int strength, int detection, OccupancyType occupancy = OccupancyType.Ground)
        {
            Unit unit = NewUnit(title, type, category, ArmyType.USArmy, health, moves, strength, detection, occupancy);
            GameObject go = unit.gameObject;
            go.AddComponent<HumanUnitAI>();
            go.AddComponent<RevealWhileNotStored>().Setup(DetectionType.Opponent, PlayerType.HumanPlayer); // seen (so clickable) by its own player while on the map
            go.AddComponent<UnitPromotion>();
            go.AddComponent<VillageVisitor>().Set("_revealIntel", category == UnitCategory.Infantry).Set("_revealAllegiance", category == UnitCategory.Infantry);
            go.AddComponent<UnitBuildCost>().Set("_baseCost", 500).Set("_increasePerUnit", 100).Set("_maxCost", 1500);
            go.AddComponent<AffectedByMountains>();
            go.AddComponent<AffectedByStorm>();
            go.AddComponent<MoveToHQAction>().Set("_icon", Wiring.Sprite());
            GameObject model = Wiring.Child(go, "Model");
            model.AddComponent<OpacityAnimator>();
            if (category == UnitCategory.Aircraft) // the flying model keeps its clearance over the terrain one cell ahead
                go.AddComponent<CheckHeight>().Set("_checkSocket", new TransformSocket()).Set("_moveTransform", model.transform).Set("_predictionOffset", new Vector3(0f, 0f, 13f));
            UsUnits[type] = unit;
            return unit;
        }

        /// <summary>An animated soldier of a squad: its model holds the five weapons and one US_SF variation of each body part.</summary>
        static GameObject Soldier()
        {
            var go = PlayerLoop.CreatePrefab("Soldier");
            GameObject model = Wiring.Child(go, "Model");
            model.AddComponent<Animator>();
            foreach (string part in new[] { "carbine", "sniper", "flamethrower", "metaldetector", "rpg-7", "US_SF_arms01", "US_SF_head01", "US_SF_helmet01", "US_SF_lowerbody01", "US_SF_upperbody01", "US_SF_mic01", "US_SF_shemagh01", "US_SF_beard01", "US_SF_sunglasses01" })
                Wiring.Add<SkinnedMeshRenderer>(model, part).sharedMaterial = Wiring.Material();
            go.AddComponent<InfantryAnimator>().Set("_runSpeed", new FloatRange(10f, 12f)).Set("_turnSpeed", 36f).Set("_attackTime", new FloatRange(0.5f, 1f))
                .Set("_infantrySoundBoard", new InfantryAnimator.InfantrySoundBoard { gunFireSound = new List<string>(Wiring.PerEnum(typeof(InfantryAnimator.InfantryType), "SFX_Gunfire")), grenadeSound = "SFX_Grenade", mineSweepSound = "SFX_Mine_Sweep", snipeSound = "SFX_Snipe", rpgSound = "SFX_RPG" });
            go.AddComponent<InfantryVariation>();
            go.AddComponent<Ragdoll>().Set("_activatedColliders", new List<Collider>()).Set("_deactivatedColliders", new List<Collider>()).Set("_activateForces", new List<Ragdoll.RagdollForces>());
            return go;
        }

        static Unit EnemyUnit(string title, UnitType type, UnitCategory category, ArmyType army, int health, int moves, int strength)
        {
            Unit unit = NewUnit(title, type, category, army, health, moves, strength, 2, OccupancyType.Ground);
            unit.gameObject.AddComponent<EnemyUnitAI>();
            return unit;
        }

        /// <summary>The unit's own animator (T, with its Animator) on its model, in place of the plain per-cell mover.</summary>
        static T Animated<T>(Unit unit) where T : Component
        {
            Object.DestroyImmediate(unit.GetComponent<BasicPathMovementAnimator>());
            GameObject model = unit.transform.Find("Model")?.gameObject ?? Wiring.Child(unit.gameObject, "Model");
            model.AddComponent<Animator>();
            return model.AddComponent<T>();
        }

        /// <summary>What every unit carries: Unit, action points, health, detection, saving, moving and close combat.</summary>
        static Unit NewUnit(string title, UnitType type, UnitCategory category, ArmyType army, int health, int moves, int strength, int detection, OccupancyType occupancy)
        {
            var go = PlayerLoop.CreatePrefab(title);
            Unit unit = go.AddComponent<Unit>()
                .Set("_title", title)
                .Set("_subtitle", army + " " + category)
                .Set("_unitIcon", Wiring.Sprite())
                .Set("_portraitIcon", Wiring.Sprite())
                .Set("_unitType", type)
                .Set("_category", category)
                .Set("_isSoftTarget", category == UnitCategory.Infantry)
                .Set("_primaryOccupancyType", occupancy)
                .Set("_army", army);
            go.AddComponent<ActionPoints>().Set("_startingPoints", 2);
            go.AddComponent<Health>().Set("_maxHealth", health).Set("_startingHealth", health);
            go.AddComponent<Detector>().Set("_detectionRange", detection);
            go.AddComponent<SaveTarget>().Set("_prefab", title).Set("_replaceOnLoad", true);
            go.AddComponent<BasicPathMovementAnimator>();
            Wiring.Fill(go.AddComponent<IntelMapIcon>()).Set("_showName", true);
            go.AddComponent<DissappearOnDeath>(); // a killed unit bursts and sinks into the ground
            go.AddComponent<ParticlesOnDeath>().Set("_deathParticlesPrefab", "UnitDeathExplosion").Set("_transformSocket", new TransformSocket());
            go.AddComponent<MoveAction>().Set("_icon", Wiring.Sprite()).Set("_traversalRates", TraversalRates(category, moves));
            if (strength > 0)
                go.AddComponent<DirectCombatAction>().Set("_icon", Wiring.Sprite()).Set("_combatStrength", strength).Set("_actionPointCost", 0) // the attack spends all points itself
                    .Set("_structureAttackMask", army.IsHuman() ? BitField.GetMask(StructureType.Village, StructureType.OpiumCrop) : 0); // the enemy's structures: caves and opium fields
            else
                go.AddComponent<IneffectualDefender>().Set("_combatStrength", 1); // no attack of its own, still defends
            go.AddComponent<WoundedStatusAffector>();
            return unit;
        }

        /// <summary>Cells per action point on each terrain type (0: impassable); aircraft fly over everything.</summary>
        static int[] TraversalRates(UnitCategory category, int moves)
        {
            int[] rates = Wiring.PerEnum(typeof(TerrainType), moves);
            if (category == UnitCategory.Aircraft)
                return rates;
            rates[(int)TerrainType.Mountains] = category == UnitCategory.Infantry ? 1 : 0;
            rates[(int)TerrainType.River] = 0;
            rates[(int)TerrainType.Rocks] = category == UnitCategory.Infantry ? 2 : 1;
            rates[(int)TerrainType.Road] = moves + 1;
            rates[(int)TerrainType.Highway] = moves + 2;
            return rates;
        }

        #endregion

        static void BuildMines()
        {
            Mines = new Mine[2];
            foreach (MineType type in new[] { MineType.IED, MineType.BoobyTrap })
            {
                var go = PlayerLoop.CreatePrefab(type.ToString());
                Mines[(int)type] = go.AddComponent<Mine>()
                    .Set("_mineType", type)
                    .Set("_army", ArmyType.Militia)
                    .Set("_portraitIcon", Wiring.Sprite())
                    .Set("_favourSpawningOnNearbyRoads", type == MineType.IED);
                go.AddComponent<MineSoundBoard>().Set("_voDefuse", "Bark_Mine_Defused");
                go.AddComponent<MineEffect>().Set("_explodeEffect", "ExplosionMine").Set("_defuseEffect", "DefuseMine").Set("delayTimer", 0.5f);
                go.AddComponent<Detectable>().Set("_detectionMask", EnumMask.GetMask(DetectionType.Combat, DetectionType.Intel)); // hidden from sight: intel and mine detectors find it
                go.AddComponent<SaveTarget>().Set("_prefab", go.name).Set("_replaceOnLoad", true);
                Wiring.Child(go, "Model").AddComponent<HideGameObjectOnDetection>(); // the mine is shown only while detected
            }
        }

        /// <summary>The MRAP builds (roads, bridges, waterworks, FOBs) and, with the Black Hawk, carries goods.</summary>
        static void EquipLogistics()
        {
            GameObject mrap = UsUnits[UnitType.MineProtectedPersonnelCarrierVehicle].gameObject;
            Build<BuildRoadAction>(mrap, Road, 50, TerrainType.Plains, TerrainType.Crop, TerrainType.Rocks);
            Build<BuildBridgeAction>(mrap, RoadBridge, 200, TerrainType.River);
            Build<BuildWaterworksAction>(mrap, Waterworks, 500, TerrainType.Plains, TerrainType.Crop);
            Build<BuildFOBAction>(mrap, ForwardOperatingBase, 1000, TerrainType.Plains, TerrainType.Crop);
            GameObject pit = NewStructure("Artillery Pit", ArmyType.USArmy, StructureType.Village);
            pit.AddComponent<FOBExtension>().Set("_extensionType", FOBExtensionType.ArtilleryPit);
            pit.AddComponent<DefensibleStructure>(); // defended by its FOB's garrison
            pit.AddComponent<ArtilleryPit>();
            pit.AddComponent<ChildStructure>().Set("_autoGarrisonMask", ~(1 << (int)UnitType.TowedArtillery)); // units left on it join the FOB's garrison; a gun stays in its pit
            Build<BuildFOBExtensionAction>(mrap, pit, 500, TerrainType.Plains, TerrainType.Crop);
            GameObject yard = NewStructure("Maintenance Yard", ArmyType.USArmy, StructureType.MaintenanceYard);
            yard.AddComponent<FOBExtension>().Set("_extensionType", FOBExtensionType.MaintenanceYard);
            yard.AddComponent<DefensibleStructure>();
            yard.AddComponent<RefuelPoint>();
            Build<BuildFOBExtensionAction>(mrap, yard, 500, TerrainType.Plains, TerrainType.Crop);
            foreach (GameObject carrier in new[] { mrap, UsUnits[UnitType.MediumLiftHelicopter].gameObject })
            {
                carrier.AddComponent<GoodsTransport>();
                foreach (GoodsType goods in new[] { GoodsType.Supply, GoodsType.Aid })
                {
                    carrier.AddComponent<CollectGoodsAction>().Set("_icon", Wiring.Sprite()).Set("_goodsType", goods);
                    carrier.AddComponent<DeliverGoodsAction>().Set("_icon", Wiring.Sprite()).Set("_goodsType", goods);
                }
                carrier.AddComponent<DropGoodsAction>().Set("_icon", Wiring.Sprite());
                if (carrier.GetComponent<UnitStorage>() != null)
                    carrier.AddComponent<GoodsLoader>().Set("_optionIcon", Wiring.Sprite()); // loading troops at a base first unloads the goods aboard
            }
        }

        /// <summary>The militia plants IEDs and opium fields (its IED and opium missions look for these build actions).</summary>
        static void EquipMilitia()
        {
            GameObject opium = NewStructure("Opium Field", ArmyType.Militia, StructureType.OpiumCrop);
            opium.AddComponent<OpiumCrop>();
            opium.AddComponent<DefensibleStructure>(); // stands in close combat (no garrison: strength 0)
            foreach (CellObject prefab in new CellObject[] { Mines[(int)MineType.IED], opium.GetComponent<Structure>() })
                MilitiaInfantry.gameObject.AddComponent<BuildCellObjectAction>()
                    .Set("_icon", Wiring.Sprite())
                    .Set("_prefab", prefab)
                    .Set("_structurePrefab", prefab.gameObject)
                    .Set("_buildableTerrainMask", (TerrainType)EnumMask.Everything);
        }

        static void Build<T>(GameObject unit, GameObject structure, int cost, params TerrainType[] terrain) where T : BuildCellObjectAction
        {
            int mask = 0;
            foreach (TerrainType type in terrain)
                mask |= 1 << (int)type;
            unit.AddComponent<T>()
                .Set("_icon", Wiring.Sprite())
                .Set("_prefab", structure.GetComponent<Structure>())
                .Set("_structurePrefab", structure)
                .Set("_buildableTerrainMask", (TerrainType)mask)
                .Set("_politicalPointsCost", cost)
                .Set("_showActionPreview", true) // the structure's mesh shows on the target cell
                .Set("_adjacencyRule", AdjacencyRule.NeighbouringCellsOnly);
        }

        #region Structures

        static void BuildStructures()
        {
            // The flag each base and village plants: its cloth shows the army's flag.
            var flag = PlayerLoop.CreatePrefab("Flag");
            var cloth = new TransformSocket();
            cloth.SetSocket(flag.transform, Wiring.Add<MeshRenderer>(flag, "Cloth").transform);
            flag.AddComponent<FlagRenderer>().Set("_flagSocket", cloth).Set("_flagPoleSocket", new TransformSocket());
            Headquarters = NewStructure("Headquarters", ArmyType.USArmy, StructureType.Village);
            Headquarters.AddComponent<Headquarters>()
                .Set("_baseName", "Camp Bastion")
                .Set("_maxTrainedUnits", Wiring.PerEnum(typeof(UnitCategory), 2));
            var starting = new List<GameObjectAmount>();
            foreach (UnitType type in new[] { UnitType.Infantry, UnitType.Infantry, UnitType.MineProtectedPersonnelCarrierVehicle, UnitType.TowedArtillery })
                starting.Add(new GameObjectAmount().Set("_gameObject", UsUnits[type].gameObject).Set("_amount", 1));
            Headquarters.AddComponent<Garrison>()
                .Set("_startingUnits", starting.ToArray())
                .Set("_garrisonOptionIcon", Wiring.Sprite())
                .Set("_numSpaces", 8);
            var buildable = new List<GameObject>();
            foreach (Unit unit in UsUnits.Values)
                buildable.Add(unit.gameObject);
            Headquarters.AddComponent<UnitBuilder>().Set("_unitPrefabs", buildable);
            Headquarters.AddComponent<UnitHealer>();
            Headquarters.AddComponent<RationStorage>().Set("_infiniteStorage", true);
            Headquarters.AddComponent<FuelStorage>().Set("_infiniteStorage", true);
            Headquarters.AddComponent<AmmoStorage>().Set("_infiniteStorage", true);
            Headquarters.AddComponent<SupplyStorage>().Set("_infiniteStorage", true);
            Headquarters.AddComponent<AidStorage>().Set("_infiniteStorage", true);
            Headquarters.AddComponent<ResupplyPoint>().Set("_emergencyResupplyRadius", 3).Set("_instantResupplyActionRadius", 5);
            Headquarters.AddComponent<DefensibleStructure>();

            ForwardOperatingBase = NewStructure("Forward Operating Base", ArmyType.USArmy, StructureType.Village);
            ForwardOperatingBase.AddComponent<ForwardOperatingBase>()
                .Set("_baseName", "FOB")
                .Set("_maxTrainedUnits", Wiring.PerEnum(typeof(UnitCategory), 1));
            ForwardOperatingBase.AddComponent<Garrison>().Set("_startingUnits", new GameObjectAmount[0]).Set("_garrisonOptionIcon", Wiring.Sprite()).Set("_numSpaces", 4);
            ForwardOperatingBase.AddComponent<RationStorage>().Set("_maxAmount", 10).Set("_startingAmount", 5);
            var crates = new List<GameObject>();
            for (int i = 0; i < 10; i++)
                crates.Add(Wiring.Child(ForwardOperatingBase, "RationCrate"));
            ForwardOperatingBase.AddComponent<GoodStorageGameObjectToggle>().Set("_goodsSets", new List<GoodStorageGameObjectToggle.GoodsSet> { new GoodStorageGameObjectToggle.GoodsSet().Set("_goodsType", GoodsType.Rations).Set("_gameObjects", crates) }); // one crate shown per ration stocked
            ForwardOperatingBase.AddComponent<ResupplyPoint>();
            ForwardOperatingBase.AddComponent<DefensibleStructure>();
            foreach (GameObject garrisoned in new[] { Headquarters, ForwardOperatingBase })
                garrisoned.GetComponent<SelectableObject>().Set("_selectionPriority", SelectionPriority.High); // a click on its cell selects the base (opens its dialog)

            Waterworks = NewStructure("Waterworks", ArmyType.Neutral, StructureType.Village);
            Waterworks.AddComponent<Waterworks>();
            Waterworks.AddComponent<IneffectualDefender>(); // the Taliban attack it: it defends without a garrison

            Village = NewStructure("Village", ArmyType.Neutral, StructureType.Village);
            foreach (GameObject flown in new[] { Headquarters, ForwardOperatingBase, Village })
                Wiring.Child(flown, "FlagPole").AddComponent<PlaceFlag>().flag_prefab = flag;
            Headquarters.AddComponent<ChangeFlagStatus>();
            ForwardOperatingBase.AddComponent<ChangeFlagStatus>();
            var hm = Wiring.Child(Village, "HeartsAndMinds");
            Village.AddComponent<Village>().Set("_hmDisplay", hm).Set("_hmCounter", Wiring.Add<UnityEngine.UI.Text>(hm, "Counter"));
            Village.AddComponent<AidStorage>().Set("_maxAmount", 5);
            Village.AddComponent<HighwayAccessChain>();
            Wiring.Child(Village, "Campfire").AddComponent<ParticleSystemController>().Set("_particleSystems", new[] { Wiring.Add<ParticleSystem>(Village, "Smoke") }); // lit while the village can be visited
            Village.AddComponent<SoundFactorySpawner>().Set("_soundPrototype", "Ambience_Village").gameObject.AddComponent<EnableSoundSpawners>(); // its ambience loops from the game's start
            Village.AddComponent<StructureDecals>().Set("isVillage", true).VillagerDecalPrefab = PlayerLoop.CreatePrefab("VillageDecal");
            Headquarters.AddComponent<StructureDecals>().Set("isHQ", true).HQDecalPrefab = PlayerLoop.CreatePrefab("HQDecal");

            Cave = NewStructure("Cave", ArmyType.Taliban, StructureType.Village);
            Cave.AddComponent<Cave>();
            Cave.AddComponent<DefensibleStructure>(); // stands in close combat (no garrison: strength 0)
            // Their icons on the intel map: a cave's shows once the game is over, a FOB's shows its extension.
            foreach (GameObject mapped in new[] { Headquarters, Village })
                Wiring.Fill(mapped.AddComponent<IntelMapIcon>());
            Wiring.Fill(Cave.AddComponent<IntelMapCaveIcon>());
            Wiring.Fill(ForwardOperatingBase.AddComponent<IntelMapFOBIcon>());
            // Auto-named with a count ("Village 1", ...): each has its own name, which a save finds it by.
            foreach (GameObject named in new[] { Village, Cave })
                named.GetComponent<Structure>().Set("_title", named.name + " #");

            Road = Junction<Road>("Road", StructureType.Road, JunctionType.Road);
            Highway = Junction<Highway>("Highway", StructureType.Road, JunctionType.Highway);
            RoadBridge = Junction<Bridge>("Bridge", StructureType.Road, JunctionType.Bridge);
            HighwayBridge = Junction<Bridge>("Highway Bridge", StructureType.Road, JunctionType.BridgeHighway);
            HighwayBridge.GetComponent<Bridge>().Set("_isHighway", true);
            foreach (GameObject road in new[] { Road, Highway, RoadBridge, HighwayBridge })
                road.AddComponent<HighwayAccessChain>();
            River = Junction<River>("River", StructureType.River, JunctionType.River);
            Lake = Junction<Lake>("Lake", StructureType.River, JunctionType.Lake);
            foreach (GameObject bridge in new[] { RoadBridge, HighwayBridge })
            {
                var decorator = PlayerLoop.CreatePrefab(bridge.name + " Decorator");
                Wiring.Child(decorator, "Graphic");
                bridge.GetComponent<Bridge>().Set("_bridgeDecorator", decorator.AddComponent<BridgeDecorator>()
                    .Set("_bridgeGraphic", decorator.transform.GetChild(0).gameObject));
            }

            // The cell under a base, village, road or river takes its terrain type (roads speed units up, rivers stop them).
            foreach (var (prefab, terrain) in new[] { (Headquarters, TerrainType.Base), (ForwardOperatingBase, TerrainType.Base), (Village, TerrainType.Village), (Road, TerrainType.Road),
                (RoadBridge, TerrainType.Road), (Highway, TerrainType.Highway), (HighwayBridge, TerrainType.Highway), (River, TerrainType.River), (Lake, TerrainType.River) })
                prefab.AddComponent<ChangeTerrainType>().Set("_newTerrainType", terrain);

            CellPrefabs = new List<GameObject>(new GameObject[System.Enum.GetNames(typeof(ProceduralCellType)).Length]);
            CellPrefabs[(int)ProceduralCellType.Cave] = Cave;
            CellPrefabs[(int)ProceduralCellType.Highway] = Highway;
            CellPrefabs[(int)ProceduralCellType.HighwayBridge] = HighwayBridge;
            CellPrefabs[(int)ProceduralCellType.Road] = Road;
            CellPrefabs[(int)ProceduralCellType.RoadBridge] = RoadBridge;
            CellPrefabs[(int)ProceduralCellType.River] = River;
            CellPrefabs[(int)ProceduralCellType.Lake] = Lake;
            CellPrefabs[(int)ProceduralCellType.Village] = Village;
            CellPrefabs[(int)ProceduralCellType.HQ] = Headquarters;
        }

        static GameObject NewStructure(string title, ArmyType army, StructureType type)
        {
            var go = PlayerLoop.CreatePrefab(title);
            go.AddComponent<Structure>()
                .Set("_title", title)
                .Set("_structureType", type)
                .Set("_autoName", type == StructureType.Village)
                .Set("_portraitIcon", Wiring.Sprite())
                .Set("_army", army);
            go.AddComponent<SelectableObject>();
            go.AddComponent<Health>().Set("_maxHealth", 3).Set("_startingHealth", 3);
            go.AddComponent<SaveTarget>().Set("_prefab", "");
            return go;
        }

        /// <summary>A road, highway, bridge, river or lake cell with its decorator prefab (its decal and road definition are art, left blank: nothing is drawn).</summary>
        static GameObject Junction<T>(string title, StructureType type, JunctionType junction) where T : Junction
        {
            GameObject go = NewStructure(title, ArmyType.Neutral, type);
            var decorator = PlayerLoop.CreatePrefab(title + " Decorator");
            go.AddComponent<T>().Set("_decoratorPrefab", decorator.AddComponent<RoadDecorator>().Set("_junctionType", junction));
            return go;
        }

        #endregion

        /// <summary>The prototypes the code spawns by name: units and mines (a save loads them back by name), aircraft, crate, effects and one ScenarioModifier per difficulty.</summary>
        static void BuildFactoryPrototypes()
        {
            FactoryPrototypes = new List<GameObject>();
            foreach (Unit unit in new List<Unit>(UsUnits.Values) { MilitiaInfantry, TalibanInfantry, TalibanVehicle, AnaInfantry })
                FactoryPrototypes.Add(unit.gameObject);
            foreach (Mine mine in Mines)
                FactoryPrototypes.Add(mine.gameObject);
            foreach (string name in new[] { "F16", "Warthog", "Hercules" })
            {
                var go = PlayerLoop.CreatePrefab(name);
                Wiring.Fill(go.AddComponent<AirSupport>().Set("_effectOrigin", new TransformSocket())
                    .Set("_effect", name == "Hercules" ? "HerculesEffect" : "F16Effect")); // the A-10's strafing shown as the F16's strike
                Wiring.Child(go, "Model").AddComponent<AnimationEventRouter>().Set("_targetBase", go).gameObject.AddComponent<FlightClip>();
                FactoryPrototypes.Add(go);
            }
            // The effects the aircraft spawn at their "DoAction" event: the F16's strike, the Hercules' crate drop.
            var strike = PlayerLoop.CreatePrefab("F16Effect");
            strike.AddComponent<F16Effect>();
            var drop = PlayerLoop.CreatePrefab("HerculesEffect");
            drop.AddComponent<HerculesEffect>()
                .Set("_dropCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f))
                .Set("_dropCurvePlane", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            FactoryPrototypes.Add(strike);
            FactoryPrototypes.Add(drop);
            FactoryPrototypes.Add(PlayerLoop.CreatePrefab("SupplyCrate"));
            FactoryPrototypes.Add(PlayerLoop.CreatePrefab("F16AirstrikeExplosion"));
            foreach (string name in new[] { "VehicleHitEffect", "ArtilleryMuzzleFlash", "ArtilleryExplosion", "UnitDeathExplosion", "ExplosionMine", "DefuseMine" })
                FactoryPrototypes.Add(PlayerLoop.CreatePrefab(name));
            FactoryPrototypes.Find(p => p.name == "UnitDeathExplosion").AddComponent<ParticleSystem>();
            // A shell's explosion leaves a scorch mark on the ground (faded at once where a structure stands).
            FactoryPrototypes.Find(p => p.name == "ArtilleryExplosion").AddComponent<ObjectFactorySpawner>().Set("_spawnObject", "ScorchMark");
            var scorch = PlayerLoop.CreatePrefab("ScorchMark");
            scorch.AddComponent<ScorchMark>();
            Wiring.Add<BBDecalOrthogonal>(scorch, "Decal");
            FactoryPrototypes.Add(scorch);
            var sweep = PlayerLoop.CreatePrefab("MineSweepEffect");
            sweep.AddComponent<MineSweeperEffect>();
            FactoryPrototypes.Add(sweep);
            foreach (string name in new[] { "RPGEffect", "ClaymoreEffect" })
            {
                var go = PlayerLoop.CreatePrefab(name);
                Wiring.Fill(go.AddComponent<BasicProjectileEffect>());
                FactoryPrototypes.Add(go);
            }
            foreach (Difficulty difficulty in System.Enum.GetValues(typeof(Difficulty)))
            {
                var go = PlayerLoop.CreatePrefab(difficulty.ToString());
                int harder = (int)difficulty - (int)Difficulty.Normal;
                go.AddComponent<ScenarioModifier>()
                    .Set("_militiaSpawnProbabilityModifier", 10 * harder)
                    .Set("_talibanSpawnProbabilityModifier", 10 * harder)
                    .Set("_enemyCombatModifier", harder);
                FactoryPrototypes.Add(go);
            }
        }
    }
}
