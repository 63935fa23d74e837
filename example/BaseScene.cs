// The base scene: what every mission holds besides its level (managers, players, scenario, camera, UI and HUD).
using System.Collections.Generic;
using Insurgency.ImageEffects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Example
{
    public static class BaseScene
    {
        public const string ObjectiveKey = "hold";

        public static void Build()
        {
            new GameObject("BaseSceneManager").AddComponent<BaseSceneManager>();
            var managers = new GameObject("Managers");
            managers.AddComponent<CellManager>();
            managers.AddComponent<DecoratorManager>();
            managers.AddComponent<Pathfinder>();
            managers.AddComponent<CommandManager>();
            managers.AddComponent<History>();
            managers.AddComponent<SaveTarget>().Set("_prefab", "");
            managers.AddComponent<SaveController>();
            managers.AddComponent<VoiceOverManager>();
            managers.AddComponent<NameGenerator>().Set("_rules", new NameGenerator.MaskedFormatterRule[0]);
            managers.AddComponent<HotkeyManager>().Set("_hudActions", new A11HUDActions());
            managers.AddComponent<SelectionManager>().Set("_selectionPrefab", Prefabs.Selection);
            managers.AddComponent<DebugOptions>();
            managers.AddComponent<Console>();
            BuildInkPot(managers);
            BuildFactories();
            BuildPlayers();
            BuildCamera();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            BuildUi();
        }

        static void BuildInkPot(GameObject managers)
        {
            Sprite sprite = Wiring.Sprite();
            managers.AddComponent<InkPot>()
                .Set("_pingSwatches", new List<InkPot.PingSwatch>())
                .Set("_turnMarkerSprites", new List<Sprite>(Wiring.PerEnum(typeof(TurnMarkerType), sprite)))
                .Set("_selectionReticuleColors", Wiring.PerEnum(typeof(PlayerType), Color.white))
                .Set("_contactPinColors", new List<Color>(Wiring.PerEnum(typeof(ContactType), Color.red)))
                .Set("_contactPinSprites", new List<Sprite>(Wiring.PerEnum(typeof(ContactType), sprite)))
                .Set("_statusIconLevels", new List<Color>(Wiring.PerEnum(typeof(StatusIconLevel), Color.white)))
                .Set("_statusTypeIcon", new List<Sprite>(Wiring.PerEnum(typeof(StatusType), sprite)))
                .Set("_junctionColors", new List<Color>(Wiring.PerEnum(typeof(JunctionType), Color.grey)))
                .Set("_armyFlags", new List<Sprite>(Wiring.PerEnum(typeof(ArmyType), sprite)))
                .Set("_armyFlagTextures", new List<Texture2D>(System.Array.ConvertAll(Wiring.PerEnum(typeof(ArmyType), 0), i => new Texture2D(1, 1))))
                .Set("_goodsIcons", new List<Sprite>(Wiring.PerEnum(typeof(GoodsType), sprite)))
                .Set("_playerRanks", new List<Sprite>(Wiring.PerEnum(typeof(Rank), sprite)))
                .Set("_enemyRanks", new List<Sprite>(Wiring.PerEnum(typeof(Rank), sprite)));
        }

        /// <summary>ObjectFactory with the prototypes spawned by name; SoundFactory with a channel and blank clips for the end-turn sound and a bark.</summary>
        static void BuildFactories()
        {
            var categories = new List<string> { "Default", "Effects", "Difficulty" };
            var prototypes = new List<ObjectFactory.ObjectFactoryPrototype>();
            foreach (GameObject prototype in Prefabs.FactoryPrototypes)
                prototypes.Add(new ObjectFactory.ObjectFactoryPrototype(prototype, prototype.GetComponent<ScenarioModifier>() != null ? 2 : 1));
            new GameObject("ObjectFactory").AddComponent<ObjectFactory>()
                .Set("_factoryPrototypes", prototypes)
                .Set("_categories", categories)
                .Set("_objectProxies", new List<ObjectFactory.ObjectProxy>());

            var sounds = new GameObject("SoundFactory");
            var source = Wiring.Add<AudioSource>(sounds, "DefaultSource");
            var heard = PlayerLoop.CreatePrefab("WorldSource"); // a world sound, heard only while the human detects its maker
            heard.AddComponent<SoundFactoryInstance>().gameObject.AddComponent<DetectedVolumeModifier>();
            sounds.AddComponent<SoundFactory>()
                .Set("factoryPrototypes", new List<SoundFactoryPrototype> { Sound("SFX_End_Turn", 0.5f), Sound("Bark_Enemy_Destroyed", 1f), Sound("SFX_Warthog_Flyby", 1f), Sound("SFX_Warthog_Airstrike", 1f), Sound("SFX_Snipe", 1f), Sound("SFX_Unit_Death", 1f).Set("_prefabSource", heard.GetComponent<AudioSource>()), Sound("Bark_Mine_Defused", 1f), Sound("Ambience_Village", 1f) })
                .Set("channels", new List<SoundFactoryChannel> { new SoundFactoryChannel("SFX", "SfxVolume", 1f) })
                .Set("_defaultPrefabSource", source)
                .Set("_soundFactoryEvent", new SoundFactoryEvent());
        }

        static SoundFactoryPrototype Sound(string name, float seconds)
        {
            return new SoundFactoryPrototype { name = name, clips = { AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false) } };
        }

        /// <summary>PlayerManager with the human (input, abilities), enemy (unit and mine prefabs, mission odds) and neutral (allegiance) players.</summary>
        static void BuildPlayers()
        {
            var manager = new GameObject("PlayerManager");
            manager.AddComponent<PlayerManager>();

            var human = Wiring.Child(manager, "HumanPlayer");
            human.AddComponent<A11HumanPlayer>().Set("_politicalPointsAllocationPerTurn", 100);
            human.AddComponent<PlayerInput>();
            human.AddComponent<AirstrikePlayerAbility>()
                .Set("_displayName", "Airstrike").Set("_icon", Wiring.Sprite())
                .Set("_startingPoliticalPointCost", 500).Set("_additionalCostPerUse", 250).Set("_cooldownTurns", 2).Set("_commandIssuedSoundCue", "SFX_Airstrike");
            human.AddComponent<SupplyDropPlayerAbility>()
                .Set("_displayName", "Supply Drop").Set("_icon", Wiring.Sprite())
                .Set("_startingPoliticalPointCost", 300).Set("_additionalCostPerUse", 100).Set("_cooldownTurns", 2).Set("_commandIssuedSoundCue", "SFX_Supply_Drop").Set("_completeSFX", "SFX_Supply_Drop_Complete");
            human.AddComponent<DroneReconPlayerAbility>()
                .Set("_displayName", "Drone Recon").Set("_icon", Wiring.Sprite())
                .Set("_startingPoliticalPointCost", 200).Set("_additionalCostPerUse", 50).Set("_cooldownTurns", 2).Set("_commandIssuedSoundCue", "SFX_Drone");

            var enemy = Wiring.Child(manager, "EnemyPlayer");
            enemy.AddComponent<A11EnemyPlayer>()
                .Set("_militiaSpawnProbability", -50)
                .Set("_talibanSpawnProbability", 30)
                .Set("_militiaMissionProbabilities", Wiring.PerEnum(typeof(MilitiaMissionType), 1f))
                .Set("_militiaIEDTargetProbabilities", Wiring.PerEnum(typeof(TargetLocation), 1f))
                .Set("_talibanMissionProbabilities", Wiring.PerEnum(typeof(TalibanMissionType), 1f))
                .Set("_talibanAmbushTargetProbabilities", Wiring.PerEnum(typeof(TargetLocation), 1f))
                .Set("_talibanInfrastructureTargetProbabilities", Wiring.PerEnum(typeof(InfrastructureTarget), 1f))
                .Set("_militiaInfantryPrefab", Prefabs.MilitiaInfantry)
                .Set("_talibanInfantryPrefab", Prefabs.TalibanInfantry)
                .Set("_talibanVehiclePrefab", Prefabs.TalibanVehicle)
                .Set("_minePrefabs", Prefabs.Mines);

            var neutral = Wiring.Child(manager, "NeutralPlayer");
            neutral.AddComponent<A11NeutralPlayer>()
                .Set("_allegianceFlags", Wiring.PerEnum(typeof(ArmyType), new Texture2D(1, 1)))
                .Set("_allegianceRanges", new[] { 60, 50, 40, 30, 0 });
            foreach (GameObject player in new[] { human, enemy, neutral })
                player.AddComponent<SaveTarget>().Set("_prefab", "");
        }

        /// <summary>Scenario (grid covering the whole procedural level with its padding, turns, one objective) and the politics and weather beside it.</summary>
        public static void BuildScenario()
        {
            var go = new GameObject("Scenario");
            var objective = new ScenarioObjective()
                .Set("_key", ObjectiveKey)
                .Set("_title", "Win the hearts and minds of the province");
            Sprite notice = Wiring.Sprite();
            // Elections before the Scenario: a load restores the Scenario's modifiers after the president's effect is applied again.
            go.AddComponent<Elections>()
                .Set("_timelineNoticeSprite", notice)
                .Set("_candidates", new ElectionCandidate[0])
                .Set("_conservativePortraits", new Sprite[0])
                .Set("_liberalPortraits", new Sprite[0])
                .Set("_handlers", new ElectionEventHandler[0])
                .Set("_waterworksOffensive", new WaterworksOffensive[0])
                .Set("_FOBOffensive", new FOBOffensive[0])
                .Set("_IEDOffensive", new IEDOffensive[0]);
            go.AddComponent<Scenario>()
                .Set("_mapGridWidth", 90)
                .Set("_mapGridHeight", 70)
                .Set("_scenarioObjectives", new List<ScenarioObjective> { objective });
            go.AddComponent<SaveTarget>().Set("_prefab", "");

            var newspaper = ScriptableObject.CreateInstance<NewspaperData>()
                .Set("_image", Wiring.Sprite())
                .Set("_headline", "Province handed over")
                .Set("_bullets", new List<string>());
            var targets = new List<SecurityHandover.RatioTarget>();
            foreach (int turn in new[] { 10, 20, 30 })
                targets.Add(new SecurityHandover.RatioTarget(turn, turn * 2)
                    .Set("_timelineNoticeSprite", notice)
                    .Set("_timelineNoticeText", "Afghan army target: " + turn * 2 + "%"));
            go.AddComponent<SecurityHandover>()
                .Set("_timelineNoticeSprite", notice)
                .Set("_timelineNoticeText", "US withdrawal")
                .Set("_targets", targets.ToArray())
                .Set("_newspaperData", newspaper)
                .Set("_waterworksOffensive", CampaignAssets.WaterworksOffensives); // the Taliban strike as the coalition withdraws
            go.AddComponent<PoliticalDefeat>()
                .Set("_objectiveKey", ObjectiveKey)
                .Set("_newspaperData", CampaignAssets.DefeatWarning);
            go.AddComponent<Weather>().Set("_noticeSprite", notice);

            BuildEnvironment();
        }

        /// <summary>The sun and the time of day that turns it.</summary>
        internal static void BuildEnvironment()
        {
            var environment = new GameObject("Environment");
            var sun = Wiring.Add<Light>(environment, "Sun");
            environment.AddComponent<EnvironmentController>().Set("sun", sun);
            environment.AddComponent<TimeOfDay>()
                .Set("_sunAngleCurve", AnimationCurve.Linear(0f, -90f, 24f, 270f))
                .Set("_sunTintColor", new Gradient())
                .Set("_intensity", AnimationCurve.Linear(0f, 1f, 24f, 1f))
                .Set("_ambientColor", new Gradient())
                .Set("_ambientIntensity", AnimationCurve.Linear(0f, 1f, 24f, 1f))
                .Set("_sunBase", sun.transform);
        }

        /// <summary>The main camera: strategy pan/zoom, follow, fog of war, world highlight and a blur child.</summary>
        static void BuildCamera()
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 60f, -40f);
            go.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
            go.AddComponent<Camera>();
            Wiring.Add<AudioListener>(go, "Listener").gameObject.AddComponent<ListenerPositioner>(); // hears from between the camera and the ground it looks at
            StrategyCamera strategy = go.AddComponent<StrategyCamera>()
                .Set("_panSettings", new StrategyCamera.PanSettings())
                .Set("_zoomSettings", new StrategyCamera.ZoomSettings())
                .Set("onPanned", new MoveEvent());
            go.AddComponent<FogOfWar>();
            go.AddComponent<HighlightWorld>();
            go.AddComponent<FollowCamera>().Set("_strategyCamera", strategy);
            go.AddComponent<GameCamera>();
            Wiring.Add<BlurOptimized>(go, "Blur");
            // A post-processing profile per quality level (the profiles are art, left blank).
            var qualitySets = new List<VisualQualityChecker.QualitySet>();
            foreach (string level in System.Enum.GetNames(typeof(GameSettings.QualityLevel)))
                qualitySets.Add(new VisualQualityChecker.QualitySet { profile = ScriptableObject.CreateInstance<UnityEngine.PostProcessing.PostProcessingProfile>() });
            go.AddComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>();
            go.AddComponent<VisualQualityChecker>().Set("_qualitySets", qualitySets);

            // The intel map's relief: a camera looking down on the level renders the contours texture (shaders are art).
            var contours = new GameObject("ContoursCamera");
            contours.transform.position = new Vector3(0f, 500f, 0f);
            contours.AddComponent<Camera>().enabled = false;
            contours.AddComponent<Insurgency.Contours>().Set("_autoBounds", true).Set("_resolution", 64).Set("_terrainShader", Shader.Find("Hidden/Relief"));
        }

        /// <summary>UIManager with every display and dialog it holds, the HUD and its end-turn button.</summary>
        static void BuildUi()
        {
            var canvas = new GameObject("Canvas");
            Canvas uiCanvas = canvas.AddComponent<Canvas>();
            canvas.AddComponent<RectTransform>();
            var hud = Wiring.Child(canvas, "HUD");
            CanvasGroup hudGroup = hud.AddComponent<CanvasGroup>();
            var controls = Wiring.Child(hud, "PlayerControls").AddComponent<RectTransform>();
            var endTurn = Wiring.Child(hud, "EndTurnButton");
            Wiring.Add<Text>(endTurn, "Label").text = "END TURN";
            Wiring.Add<Tooltip>(endTurn, "Tooltip");
            endTurn.AddComponent<EndTurnButton>().Set("_animator", endTurn.AddComponent<Animator>());
            Hotkey(endTurn, A11HUDActions.Action.EndTurn);
            Hotkey(Wiring.Add<JumpToHeadquatersButton>(hud, "JumpToHQButton").gameObject, A11HUDActions.Action.CenterOnHQ);
            Hotkey(Wiring.Add<OpenIntelMapButton>(hud, "IntelMapButton").gameObject, A11HUDActions.Action.IntelMap);
            var badge = Wiring.Child(canvas, "BadgeNotification");
            badge.AddComponent<Animator>();
            badge.AddComponent<BadgeNotificationElement>().Set("_title", Wiring.Add<Text>(badge, "Title")).Set("_icon", Wiring.Add<Image>(badge, "Icon")).Set("_achievementSound", "SFX_Achievement");

            // Buttons whose onClick the Inspector points at SelectionManager.
            SelectionManager selection = Object.FindObjectOfType<SelectionManager>();
            HudButton(hud, "NextUnitButton", A11HUDActions.Action.NextUnit).onClick.AddListener(selection.TrySelectNextUnit);
            HudButton(hud, "SkipUnitButton", A11HUDActions.Action.SkipUnit).onClick.AddListener(selection.TrySelectNextUnit);
            HudButton(hud, "PreviousUnitButton", A11HUDActions.Action.PreviousUnit).onClick.AddListener(selection.TrySelectPreviousUnit);
            var human = Object.FindObjectOfType<A11HumanPlayer>();
            AirstrikePlayerAbility airstrike = human.GetComponent<AirstrikePlayerAbility>();
            SupplyDropPlayerAbility supply = human.GetComponent<SupplyDropPlayerAbility>();
            HudButton(hud, "AirstrikeButton", A11HUDActions.Action.AirstrikeAbility).onClick.AddListener(() => selection.SelectPlayerAbility(airstrike));
            HudButton(hud, "SupplyDropButton", A11HUDActions.Action.SupplyAbility).onClick.AddListener(() => selection.SelectPlayerAbility(supply));
            DroneReconPlayerAbility drone = human.GetComponent<DroneReconPlayerAbility>();
            HudButton(hud, "DroneButton", A11HUDActions.Action.DroneAbility).onClick.AddListener(() => selection.SelectPlayerAbility(drone));
            ((GameObject)Wiring.Ui<UnitActionBar>(controls.gameObject, "UnitActionBar").Get("_unitActionButtonPrefab")).name = "UnitActionButton";
            Wiring.Ui<ObjectiveDisplay>(hud, "ObjectiveDisplay");
            controls.gameObject.SetActive(false); // hidden until the human's turn shows it, so the action bar listens once the game has started

            UIManager ui = Wiring.Fill(canvas.AddComponent<UIManager>()
                .Set("_canvas", uiCanvas)
                .Set("_hudCanvasGroup", hudGroup)
                .Set("_playerControls", new[] { controls })
                .Set("_previewMaterial", Wiring.Material()));
            var tooltip = ((Component)ui.Get("_tooltipDisplay")).gameObject;
            Wiring.Add<Image>(tooltip, "Background");
            Wiring.Add<Text>(tooltip, "Text");
            var selected = ((Component)ui.Get("_selectedObjectDisplay")).gameObject;
            Wiring.Ui<UnitNameDisplay>(selected, "UnitName"); // click the name to rename
            Wiring.Ui<UnitIconDisplay>(selected, "UnitIcon"); // click the icon for the unit's stats
            Wiring.Ui<UnitStatsDisplay>(selected, "UnitStats");
            Wiring.Ui<UnitCargoDisplay>(selected, "UnitCargo"); // the goods a transport carries
            object info = selected.GetComponent<SelectedObjectDisplay>().Get("_unitInfoPanel");
            ((Component)info.Get("_unitNatoIcon")).gameObject.AddComponent<AspectRatioFitter>(); // keeps the NATO icon's shape
            var stat = (GameObject)info.Get("_statPrefab"); // a stat row: its icon, value and tooltip
            stat.AddComponent<Tooltip>();
            Wiring.Add<Image>(stat, "Icon");
            Wiring.Add<Text>(stat, "Value");
            var picked = (ObjectPickerButton)ui.ObjectPickerDialog.Get("_buttonPrefab"); // a picker's row: the unit's display (its name), or another object's icon and name
            picked.name = "ObjectPickerButton";
            Wiring.Ui<UnitNameDisplay>((GameObject)picked.Get("_unitDisplayPrefab"), "UnitName");
            foreach (string other in new[] { "_otherObjectText", "_otherObjectIcon" })
                ((Component)picked.Get(other)).transform.SetParent(((Component)picked.Get("_otherDisplayParent")).transform, false);
            Wiring.Add<CancelUnitRenameButton>(ui.RenameUnitDialog.gameObject, "CancelButton");
            ui.RenameUnitDialog.gameObject.SetActive(false); // hidden until a click on the unit's name opens it
            var baseDialog = (Component)ui.Get("_baseDialog");
            Wiring.Ui<GarrisonedUnitTrainingDisplay>(((Component)baseDialog.Get("_unitElementPrefab")).gameObject, "TrainingDisplay");
            Wiring.Ui<DegarrisonElementAction>(((Component)baseDialog.Get("_unitElementPrefab")).gameObject, "DegarrisonButton"); // a row's button: select (ungarrison) or unload the unit
            foreach (string button in new[] { "_buildButtonPrefab", "_pickerButtonPrefab" })
                Wiring.Add<Text>(((Component)baseDialog.Get(button)).gameObject, "Label").transform.parent.name = button == "_buildButtonPrefab" ? "BuildButton" : "PickerButton";
            foreach (string part in new[] { "_pickerTitleText", "_pickerContainer" }) // the picker's title and buttons show and hide with it
                ((Component)baseDialog.Get(part)).transform.SetParent(((GameObject)baseDialog.Get("_pickerRoot")).transform, false);
            var row = (GarrisonedUnitElement)baseDialog.Get("_unitElementPrefab");
            ((GameObject)row.Get("_optionButtonPrefab")).name = "OptionButton";
            var unitDisplay = (RectTransform)row.Get("_unitDisplayParent");
            Wiring.Ui<UnitNameDisplay>(unitDisplay.gameObject, "UnitName"); // the row's unit: its name and type
            unitDisplay.SetAsFirstSibling();
            CampaignMenus.BuildPauseMenu(ui.PauseMenu, hud);
            CampaignMenus.BuildElectionDialog(ui.ElectionDialog);
            ui.IntelMap.Timeline.Set("_timelineSpriteLibrary", CampaignAssets.TimelineSprites).gameObject.AddComponent<SaveTarget>().Set("_prefab", "");
            var message = ((Button)ui.EventLog.Get("_messagePrefab")).gameObject;
            Wiring.Add<Text>(message, "Text");
            message.AddComponent<EventLogReader>(); // the start's: reads each message for the summary as it is added
            foreach (string placed in new[] { "_attackPrompt", "_combatChanceDisplay" })
                ((Component)ui.Get(placed)).gameObject.AddComponent<RectTransform>();
            ((Component)ui.IntelMap.Get("_iconPrefab")).gameObject.AddComponent<RectTransform>(); // placed on the map by its anchors
            Wiring.Add<ClosePopupDialogButton>(ui.IntelMap.gameObject, "CloseButton");
        }

        static Button HudButton(GameObject hud, string name, A11HUDActions.Action action)
        {
            var button = Wiring.Add<Button>(hud, name);
            Hotkey(button.gameObject, action);
            return button;
        }

        static void Hotkey(GameObject button, A11HUDActions.Action action)
        {
            button.AddComponent<HudButtonHotkey>().Set("_key", action);
        }
    }
}
