// Loading and building a mission, decals, extrusions, relief maps, editor tools, and the hex and initializer rules.
using System.Collections.Generic;
using System.Linq;
using Example;
using ProceduralLevelBuilder;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class WorldTests : GameTest
    {
        [Fact]
        public void SkirmishFromMenuLoadsBaseAndLevelAndStartsHumanTurnOne()
        {
            StartSkirmish("4242");

            Assert.Equal(MenuScene.Skirmish, SceneManager.GetActiveScene().name);
            Assert.True(SceneManager.GetSceneByName(MenuScene.Base).isLoaded);
            var level = Object.FindObjectOfType<ProceduralLevel>();
            Assert.Equal(4242, level.MapSeed);
            var cells = new List<ProceduralCell>();
            level.GetCells(cells);
            Assert.Equal(Scenario.Instance.GridWidth * Scenario.Instance.GridHeight, CellManager.Instance.AllCells.Count);
            Assert.Equal(cells.Count(c => c.type == ProceduralCellType.Mountains || c.type == ProceduralCellType.Cliffs || c.type == ProceduralCellType.Cave),
                CellManager.Instance.GetAllCellsOfType(TerrainType.Mountains).Count);
            Assert.NotNull(Object.FindObjectOfType<Headquarters>().GetComponent<Structure>().Cell);
            Assert.True(Initializer.IsStarted);
            Assert.Equal(10000, Scenario.Instance.StartingPoliticalPoints);
            Assert.Equal(Scenario.Instance.StartingPoliticalPoints, PlayerManager.Instance.HumanPlayer.PoliticalPoints);
        }

        [Fact]
        public void CampaignLevelBuildsItsAuthoredGridTerrainAndDressing()
        {
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);
            Click("CampaignButton");
            PlayerLoop.RunFrames(2);
            Tap(DialogManager.Instance.GetDialog<CampaignMenu>().GetComponentInChildren<CampaignSelectButton>().gameObject);
            Click("SelectLevelButton");
            PlayerLoop.RunFrames(2);
            CampaignLevelSelectButton first = DialogManager.Instance.GetDialog<CampaignLevelMenu>().GetComponentsInChildren<CampaignLevelSelectButton>()[0];
            Tap(first.gameObject);
            if (GameManager.Instance.LevelData != first.LevelData)
                Tap(GameObject.Find("StartLevelButton"));
            Assert.True(PlayerLoop.RunUntil(() => PlayerManager.HasInstance && PlayerManager.Instance.HasCurrentPlayer
                && PlayerManager.Instance.HumanPlayer.IsActive && PlayerManager.Instance.HumanPlayer.CurrentTurn == 1, 20000));

            var level = Object.FindObjectOfType<AuthorLevel>();
            var cells = new List<ProceduralCell>();
            level.GetCells(cells);
            Assert.Equal(44 * 38, cells.Count);
            Assert.Equal(ProceduralCellType.HQ, cells.Single(c => c.coordinate == new HexCoordinate(-8, 8, 0)).type);
            Assert.Equal(new HexCoordinate(-8, 8, 0), Object.FindObjectOfType<Headquarters>().GetComponent<Structure>().Cell.Coordinate);
            Assert.Equal(3, Object.FindObjectsOfType<Village>().Length);
            Assert.Equal(TerrainType.Mountains, CellManager.Instance.GetCellAtPosition(new HexCoordinate(12, -15, 3)).TerrainType);
            Assert.True(Terrain.activeTerrain.SampleHeight(new HexCoordinate(12, -15, 3).GetCartesian()) > Terrain.activeTerrain.SampleHeight(new HexCoordinate(0, 4, -4).GetCartesian()));
            Assert.Contains(cells, c => c.worldCost > 0f);
            // The stream out of the lake: its cells turned to river, its shore mesh runs over their centres on the ground.
            PlayerLoop.RunFrames(1); // the stream shown at game setup starts
            Assert.All(CampaignLevel.RiverCells, c => Assert.Equal(TerrainType.River, CellManager.Instance.GetCellAtPosition(c).TerrainType));
            Assert.Equal(TerrainType.Plains, CellManager.Instance.GetCellAtPosition(new HexCoordinate(-5, -5, 10)).TerrainType);
            // The pond: its shore and the cells within it turned to river, but not the highway on its shore.
            Assert.All(CampaignLevel.PondShore.Append(new HexCoordinate(10, -3, -7)), c => Assert.Equal(c.Z == -8 ? TerrainType.Highway : TerrainType.River, CellManager.Instance.GetCellAtPosition(c).TerrainType));
            Transform shore = Object.FindObjectsOfType<WaterBody>().Single(w => !w.Extrusion.closedPath).Extrusion.transform;
            Vector3[] banks = shore.GetComponent<MeshFilter>().sharedMesh.vertices;
            Assert.Equal(6, banks.Length);
            for (int i = 0; i < 3; i++)
            {
                Vector3 middle = shore.TransformPoint((banks[2 * i] + banks[2 * i + 1]) * 0.5f), centre = CampaignLevel.RiverCells[i].GetCartesian();
                Assert.True(Vector3.Distance(centre.WithY(Terrain.activeTerrain.SampleHeight(centre) + 0.3f), middle) < 0.05f);
            }

            Transform civilians = GameObject.Find("Dressing").transform.Find("Civilians");
            Assert.Equal(9, civilians.childCount);
            foreach (Transform civilian in civilians)
            {
                Assert.Equal(Terrain.activeTerrain.SampleHeight(civilian.position), civilian.position.y, 1);
                Assert.Contains(Object.FindObjectsOfType<Village>(), v => Vector3.Distance(v.transform.position, civilian.position) < 15f);
            }

            var post = Camera.main.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>();
            var high = post.profile;
            GameSettings.ApplyQuality(GameSettings.QualityLevel.Low); // civilians need medium quality
            Assert.False(civilians.gameObject.activeSelf);
            Assert.NotSame(high, post.profile);
            GameSettings.ApplyQuality(GameSettings.QualityLevel.High);
            Assert.True(civilians.gameObject.activeSelf);
            Assert.Same(high, post.profile);

            Transform dressing = civilians.parent, markers = GameObject.Find("VillageMarkers").transform;
            var decals = dressing.GetComponent<DecalsDistribution>();
            decals.GetVillagePosition(markers.gameObject);
            decals.SpawnRandomDecals(); // then the props
            Transform placed = dressing.Find("Decals"), props = dressing.Find("Props");
            Assert.Equal(markers.childCount + 4, placed.childCount);
            Assert.Equal(4, dressing.Find("EnvDust").childCount);
            foreach (Transform decal in placed)
                Assert.All(placed.Cast<Transform>().Where(d => d != decal), d => Assert.True(Vector3.Distance(d.position.WithY(0f), decal.position.WithY(0f)) >= 30f));
            Assert.NotEmpty(props);
            decals.MinDistanceFromOther = 1000; // no spot is that far from the others: the decals still come
            decals.SpawnRandomDecals();
            Assert.Equal(markers.childCount + 8, placed.childCount);
            foreach (Transform prop in props)
            {
                Assert.Equal(Terrain.activeTerrain.SampleHeight(prop.position), prop.position.y, 1);
                Assert.All(markers.Cast<Transform>(), m => Assert.True(Vector3.Distance(m.position.WithY(0f), prop.position.WithY(0f)) > 12f));
            }
        }

        [Fact]
        public void SameSeedGeneratesTheSameTypedMap()
        {
            SceneManager.LoadScene(MenuScene.Skirmish);
            PlayerLoop.RunFrames(2);
            var level = Object.FindObjectOfType<ProceduralLevel>();
            List<ProceduralCellType> first = Generate(level, 15), other = Generate(level, 16);

            Assert.Equal(1, first.Count(t => t == ProceduralCellType.HQ));
            foreach (ProceduralCellType type in new[] { ProceduralCellType.Highway, ProceduralCellType.River, ProceduralCellType.Village, ProceduralCellType.Mountains, ProceduralCellType.Plains, ProceduralCellType.Cave, ProceduralCellType.Road })
                Assert.Contains(type, first);
            Assert.Equal(first, Generate(level, 15));
            Assert.NotEqual(first, other);
        }

        [Fact]
        public void ASeedWithManyHighwayCellsStillGetsItsCaves()
        {
            SceneManager.LoadScene(MenuScene.Skirmish);
            PlayerLoop.RunFrames(2);
            Assert.Contains(ProceduralCellType.Cave, Generate(Object.FindObjectOfType<ProceduralLevel>(), 939524096)); // the map code "7"
        }

        [Fact]
        public void TheTerrainTypeMakesTheMapPlainerOrMoreMountainous()
        {
            SceneManager.LoadScene(MenuScene.Skirmish);
            PlayerLoop.RunFrames(2);
            var level = Object.FindObjectOfType<ProceduralLevel>();
            int Mountains(SkirmishData.TerrainType terrain) => Generate(level, 7, (int)terrain).Count(t => t == ProceduralCellType.Mountains);
            Assert.True(Mountains(SkirmishData.TerrainType.Plains) < Mountains(SkirmishData.TerrainType.Mountainous));
        }

        [Fact]
        public void TerrainRisesOnMountainsAndTreesGrowOnTheLand()
        {
            StartSkirmish("15");

            var cells = new List<ProceduralCell>();
            Object.FindObjectOfType<ProceduralLevel>().GetCells(cells);
            Terrain terrain = Terrain.activeTerrain;
            float Height(ProceduralCellType type) => terrain.SampleHeight(cells.First(c => c.type == type && c.Neighbours.All(n => n.type == type)).position);
            Assert.True(Height(ProceduralCellType.Mountains) > 0.9f * terrain.terrainData.size.y);
            Assert.True(Height(ProceduralCellType.Plains) < 0.1f * terrain.terrainData.size.y);

            TreeInstance[] trees = terrain.terrainData.treeInstances;
            Assert.Contains(trees, t => t.prototypeIndex == 0);
            Assert.Contains(trees, t => t.prototypeIndex == 1);

            // A click on high ground picks the cell under the mouse: the ray meets the terrain before the ground plane.
            Vector3 hq = Object.FindObjectOfType<Headquarters>().transform.position;
            Cell peak = CellManager.Instance.AllCells.Where(c => c.Position.y > 100f).OrderBy(c => Vector3.Distance(c.FlatPosition, hq.WithY(0f))).First();
            Play.Answer(new List<string>()); // the intel map closed
            GameCamera.Instance.GoTo(peak.Position, true);
            Play.ClickAt(peak.Position);
            Assert.Equal(peak, CellManager.Instance.MouseCell);

            // A helicopter's model is lifted to keep its clearance over the terrain ahead, never lowered.
            Cell foot = CellManager.Instance.GetNeighbours(peak).OrderBy(c => c.Position.y).First();
            Unit apache = OrderTests.Spawn(Prefabs.UsUnits[UnitType.AttackHelicopter], foot);
            apache.transform.rotation = Quaternion.LookRotation(peak.FlatPosition - foot.FlatPosition); // heading for the peak
            PlayerLoop.RunFrame();
            Transform model = apache.transform.Find("Model");
            Assert.True(model.localPosition.y > 20f);
            Assert.Equal(terrain.SampleHeight(apache.transform.TransformPoint(new Vector3(0f, 0f, 13f))) + 20f - foot.Position.y, model.localPosition.y, 2);
            model.localPosition = new Vector3(0f, 500f, 0f);
            PlayerLoop.RunFrame();
            Assert.Equal(500f, model.localPosition.y);
        }

        [Fact]
        public void VillagesOnARoadToTheHighwayAreConnected()
        {
            StartSkirmish("42");

            Assert.Contains(Object.FindObjectsOfType<Highway>(), h => TerrainManager.Instance.FindJunction(h.Coordinate) == h && h.DecoratorInstance != null);
            Village[] villages = Object.FindObjectsOfType<Village>();
            foreach (Village village in villages)
            {
                bool onRoad = CellManager.Instance.GetNeighbours(village.GetComponent<Structure>().Cell).Any(c => c.HasStructure && c.Structure.GetComponent<Road>() != null);
                Assert.Equal(onRoad, village.IsConnectedToHighway);
            }
            Assert.Contains(villages, v => v.IsConnectedToHighway);
            Assert.Contains(villages, v => !v.IsConnectedToHighway);

            JunctionDecorator cleared = Object.FindObjectOfType<Highway>().DecoratorInstance;
            Decorator.RemoveAllFromCell(cleared.Cell);
            PlayerLoop.RunFrame();
            var decorators = new List<Decorator>();
            DecoratorManager.Instance.GetDecorators(decorators);
            Assert.DoesNotContain(decorators, d => ReferenceEquals(d, cleared)); // nor updates it
        }

        [Fact]
        public void IntelMapShowsTheContoursRenderedOverTheScenarioGrid()
        {
            StartSkirmish("15");

            var contours = Object.FindObjectOfType<Insurgency.Contours>();
            var map = (RawImage)UIManager.Instance.IntelMap.Get("_mapImage");
            Assert.Same(contours.ResultTexture, map.texture);
            Assert.Equal(64, map.texture.width);
            Vector2 dimensions = CellManager.Instance.WorldpaceMapDimensions;
            Assert.Equal((dimensions.x + 30f) / (dimensions.y + 30f), ((AspectRatioFitter)UIManager.Instance.IntelMap.Get("_mapAspectFitter")).aspectRatio, 3);
            Camera camera = contours.GetComponent<Camera>();
            Assert.Equal((70 * 11.25f + 30f) * 0.5f, camera.orthographicSize, 2);
            Assert.Equal((90 * 12.990379f + 30f) / (70 * 11.25f + 30f), camera.aspect, 3);
        }

        [Fact]
        public void ReliefMapTracesAClosedContourPerStepOfTheHillAddedUnderIt()
        {
            var relief = new GameObject("ReliefMap").AddComponent<ReliefMap>().Set("_resolution", 64).Set("_step", 1f).Set("_offset", 0.5f);
            var mesh = new Mesh { vertices = new[] { new Vector3(-5f, 0f, -5f), new Vector3(-5f, 0f, 5f), new Vector3(5f, 0f, 5f), new Vector3(5f, 0f, -5f), new Vector3(0f, 4.2f, 0f) }, triangles = new[] { 0, 4, 3, 3, 4, 2, 2, 4, 1, 1, 4, 0 } };
            mesh.RecalculateBounds();
            var hill = new GameObject("Hill");
            hill.AddComponent<MeshFilter>().sharedMesh = mesh;
            hill.AddComponent<MeshRenderer>();
            hill.transform.SetParent(relief.transform, false);

            var contours = (List<ReliefMap.Contour>)relief.Get("_contours");
            Assert.Equal(new[] { 0.5f, 1.5f, 2.5f, 3.5f }, contours.Select(c => c.points[0].y));
            foreach (ReliefMap.Contour contour in contours)
            {
                Assert.True(contour.closed);
                Assert.All(contour.points, p => Assert.Equal(5f * (1f - contour.points[0].y / 4.2f), Mathf.Max(Mathf.Abs(p.x), Mathf.Abs(p.z)), 3));
            }
        }

        [Fact]
        public void TerrainDesignerRebuildsTheLevelAndItsModifiersInEditMode()
        {
            Application.isPlaying = false;
            try
            {
                SceneManager.LoadScene(MenuScene.Skirmish);
                PlayerLoop.RunFrame();
                var level = Object.FindObjectOfType<ProceduralLevel>();
                level.SetSeed(15, 1);
                level.MarkDirty(false);
                PlayerLoop.RunFrames(20);
                Terrain terrain = Terrain.activeTerrain;
                var cells = new List<ProceduralCell>();
                level.GetCells(cells);
                Vector3 mountain = cells.First(c => c.type == ProceduralCellType.Mountains && c.Neighbours.All(n => n.IsMountain)).position;
                Assert.True(terrain.SampleHeight(mountain) > 0.9f * terrain.terrainData.size.y);

                terrain.gameObject.AddComponent<TerrainDesigner.Modifiers.TerrainSolarize>();
                PlayerLoop.RunFrame();
                Assert.True(terrain.SampleHeight(mountain) < 0.1f * terrain.terrainData.size.y);
            }
            finally
            {
                Application.isPlaying = true;
            }
        }

        [Fact]
        public void DecalProjectsOntoTheReceiverItTouchesAndItsDetailCloudLandsOnIt()
        {
            BBDecalReceiver receiver = Ground();
            var decal = Decal<BBDecalOrthogonal>(null);
            GameObject go = decal.gameObject;
            decal.size = new Vector3(4f, 4f, 3f);
            var pebbles = Wiring.Add<DetailCloudRayCast>(go, "Pebbles");
            pebbles.targetMesh = go.GetComponent<MeshFilter>();
            pebbles.size = decal.size;
            PlayerLoop.RunFrames(2);

            Assert.Equal(new[] { receiver }, decal.targetMeshes);
            Vector3[] projected = decal.DecalMesh.vertices.Select(go.transform.TransformPoint).ToArray();
            Assert.NotEmpty(decal.DecalMesh.triangles);
            Assert.All(projected, v => Assert.Equal(0f, v.y, 2));
            Assert.Equal(1f, projected.Min(v => v.x), 3);
            Assert.Equal(5f, projected.Max(v => v.x), 3);
            Assert.Equal(0f, projected.Min(v => v.z), 3);
            Assert.Equal(4f, projected.Max(v => v.z), 3);
            Assert.Equal(10, pebbles.instanceData.Count);
            Assert.All(pebbles.instanceData, d => Assert.Equal(0f, pebbles.transform.TransformPoint(d.position).y, 2));

            decal.Uv1Transform = new BBDecalUVTransform { scale = new Vector2(2f, 1f) };
            Assert.Equal(new Vector2(2f, 1f), Object.Instantiate(decal).Uv1Transform.scale); // a UV transform is kept with the decal's other serialized fields
        }

        [Fact]
        public void DecalVariantsClipToTheirOwnShapesAndABatchTakesOverTheBuiltOnes()
        {
            BBDecalReceiver receiver = Ground();
            var batch = new GameObject("Decals");
            var hexagon = Decal<BBDecalOrthogonalNGon>(batch);
            hexagon.AngleOffset = 0f;
            hexagon.Radius = 2f;
            hexagon.Depth = 3f;
            var trapezoid = Decal<BBDecalFreeForm>(batch);
            trapezoid.transform.position = new Vector3(3f, 0.4f, 2f); // no bounds of its own: finds receivers within half a unit
            trapezoid.affectLayers = -1; // its own Reset hides the base one that picks every layer: set in the Inspector
            trapezoid.Depth = 3f;
            trapezoid.Points = new[] { new Vector3(-2f, -2f, 0f), new Vector3(2f, -2f, 0f), new Vector3(1f, 2f, 0f), new Vector3(-1f, 2f, 0f) };
            var grass = Wiring.Add<DetailCloudMeshDistribute>(trapezoid.gameObject, "Grass");
            grass.targetMesh = trapezoid.GetComponent<MeshFilter>();
            var mask = new Texture2D(2, 1);
            mask.SetPixels(new[] { Color.clear, Color.white });
            var flowers = Wiring.Add<DetailCloudMeshDistribute>(trapezoid.gameObject, "Flowers").Set("_distributionMethod", DetailCloudMeshDistribute.DistributionMethod.Mesh).Set("_sampleTexture", mask);
            flowers.targetMesh = grass.targetMesh;
            var cylinder = Decal<BBDecalCylinder>(batch);
            cylinder.length = 2f; // reaches the ground from 1.5 up only at this length
            cylinder.transform.position = new Vector3(3f, 1.5f, 2f);
            PlayerLoop.RunFrames(2);

            Vector3[] hex = hexagon.DecalMesh.vertices.Select(hexagon.transform.TransformPoint).ToArray();
            Assert.All(hex, v => Assert.Equal(0f, v.y, 2));
            Assert.All(hex, v => Assert.True(new Vector2(v.x - 3f, v.z - 2f).magnitude < 2.01f));
            Assert.Equal(1f, hex.Min(v => v.x), 3);
            Assert.Equal(2f - Mathf.Sqrt(3f), hex.Min(v => v.z), 3);
            Vector3[] trap = trapezoid.DecalMesh.vertices.Select(trapezoid.transform.TransformPoint).ToArray();
            Assert.All(trap, v => Assert.Equal(0f, v.y, 2));
            Assert.Equal(1f, trap.Min(v => v.x), 3);
            Assert.Equal(4f, trap.Max(v => v.z), 3);
            Assert.Equal(2f, trap.Where(v => v.z > 3.99f).Min(v => v.x), 3);
            Assert.Equal(4f, trap.Where(v => v.z > 3.99f).Max(v => v.x), 3);
            Assert.All(trapezoid.DecalMesh.uv, uv => Assert.True(uv.x > -0.001f && uv.x < 1.001f && uv.y > -0.001f && uv.y < 1.001f));
            Assert.Equal(10, grass.instanceData.Count);
            Assert.All(grass.instanceData.Select(d => grass.transform.TransformPoint(d.position)), p => Assert.True(p.y < 0.01f && p.z > -0.01f && p.z < 4.01f && p.x > 0.99f + p.z / 4f && p.x < 5.01f - p.z / 4f));
            Assert.Equal(10, flowers.instanceData.Count);
            Assert.All(flowers.instanceData, d => Assert.True(d.uv.x > 0.49f && d.alpha >= 0.5f && flowers.transform.TransformPoint(d.position).x > 2.99f));
            Assert.Equal(new[] { receiver }, cylinder.targetMeshes);
            Assert.Equal(0, cylinder.DecalMesh.vertexCount); // its CalculateLocalDecal is empty: nothing to batch

            batch.AddComponent<BBDecalBatch>();
            PlayerLoop.RunFrame();
            Assert.False(hexagon.enabled || trapezoid.enabled);
            Assert.True(cylinder.enabled);
        }

        [Fact]
        public void ExtrusionSweepsItsProfileAlongTheHexSnappedPathInEditMode()
        {
            Application.isPlaying = false;
            try
            {
                var go = new GameObject("Ribbon");
                var extrusion = go.AddComponent<QuariVik.Extrusion>();
                Wiring.EditorReset(go);
                go.AddComponent<QuariVik.LineProfileBuilder>().Width = 2f;
                go.AddComponent<HexSnapPathModifier>();
                extrusion.Path = new List<QuariVik.ExtrusionPathPoint> { new QuariVik.ExtrusionPathPoint(1f, 0f, 2f), new QuariVik.ExtrusionPathPoint(20f, 0f, 3f), new QuariVik.ExtrusionPathPoint(40f, 0f, 25f) };

                Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
                Vector3[] vertices = mesh.vertices;
                Assert.Equal(6, vertices.Length);
                Assert.Equal(12, mesh.triangles.Length);
                var centres = new[] { new HexCoordinate(0, 0, 0), new HexCoordinate(2, -2, 0), new HexCoordinate(2, -4, 2) };
                for (int ring = 0; ring < 3; ring++)
                {
                    Vector3 middle = (vertices[2 * ring] + vertices[2 * ring + 1]) * 0.5f;
                    Assert.True(Vector3.Distance(centres[ring].GetCartesian() + new Vector3(0f, 0.1f, 0f), middle) < 0.01f);
                    Assert.Equal(2f, Vector3.Distance(vertices[2 * ring], vertices[2 * ring + 1]), 3);
                }
            }
            finally
            {
                Application.isPlaying = true;
            }
        }

        [Fact]
        public void AuthoringHelpersCopyRagdollsReportStepsAndBuildSplinesFromChildren()
        {
            var soldier = new GameObject("Soldier");
            GameObject rig = Wiring.Child(soldier, "Rig");
            GameObject spine = Wiring.Child(Wiring.Child(rig, "Hips"), "Spine");
            var setup = new GameObject("RagdollSetup");
            setup.SetActive(false);
            Wiring.Child(Wiring.Child(setup, "Hips"), "Spine").AddComponent<Rigidbody>().mass = 7f;
            var socket = new TransformSocket();
            socket.SetSocket(soldier.transform, rig.transform);
            setup.AddComponent<RagdollSetup>().Set("_target", socket);
            setup.SetActive(true);
            RagdollSetup ragdoll = setup.GetComponent<RagdollSetup>();

            Assert.Equal(7f, spine.GetComponent<Rigidbody>().mass);
            Assert.Null(rig.transform.Find("Hips").GetComponent<Rigidbody>());
            Menu(ragdoll, "Clear");
            PlayerLoop.RunFrame();
            Assert.Null(spine.GetComponent<Rigidbody>());
            Menu(ragdoll, "Process");
            Assert.Equal(7f, spine.GetComponent<Rigidbody>().mass);

            var log = new List<string>();
            Application.LogCallback record = (message, trace, type) => log.Add(message);
            Application.logMessageReceived += record;
            try
            {
                DebugStepper stepper = new GameObject("DebugStepper").AddComponent<DebugStepper>();
                Menu(stepper, "Test");
                Menu(stepper, "Report");
                Assert.Equal(new[] { "50 steps in DebugStepper" }, log);
            }
            finally
            {
                Application.logMessageReceived -= record;
            }

            Application.isPlaying = false;
            try
            {
                HeightTester tester = new GameObject("HeightTester").AddComponent<HeightTester>();
                DebugSpawner spawner = new GameObject("DebugSpawner").AddComponent<DebugSpawner>();
                spawner.transform.position = new Vector3(9f, 3f, 4f); // dragged in the scene view: it snaps to the hex under it
                PlayerLoop.RunFrame();
                Assert.Equal(1f, tester.Get("_flatness"));
                Assert.Equal(HexCoordinate.FromCartesian(new Vector3(9f, 0f, 4f)).GetCartesian(), spawner.transform.position);
                Assert.NotEqual(new Vector3(9f, 0f, 4f), spawner.transform.position);
            }
            finally
            {
                Application.isPlaying = true;
            }

            var path = new GameObject("FlightPath");
            foreach (Vector3 point in new[] { Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(10f, 0f, 20f) })
                Wiring.Child(path, "Point").transform.position = point;
            var spline = path.AddComponent<KBSSpline>();
            spline.spline = new KBSpline { ControlPoints = new List<KBSPoint>() };
            spline.velocity = 5f;
            spline.debugFromChildren = true;
            spline.GetType().GetMethod("OnValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(spline, null);
            Assert.False(spline.debugFromChildren);
            Assert.Equal(6f, spline.spline.TotalTime, 4);
            Assert.Equal(1, spline.spline.SampleSpline(4f, out Vector3 sample));
            Assert.InRange(sample.z, 0.1f, 19.9f);
            Assert.Equal(new Vector3(10f, 0f, 0f), spline.spline.ControlPoints[1].position);
            Assert.Equal(2f, spline.spline.ControlPoints[1].time, 4);
        }

        [Fact]
        public void HexCoordinatesAndGridFollowTheHexRules()
        {
            var origin = new HexCoordinate(0, 0, 0);
            var far = new HexCoordinate(3, -5, 2);
            Assert.Equal(5, origin.DistanceTo(far));
            Assert.Equal(far, HexCoordinate.FromCartesian(far.GetCartesian() + new Vector3(4f, 0f, -4f)));
            for (int d = 0; d < 6; d++)
            {
                var direction = (HexCoordinate.Direction)d;
                HexCoordinate next = far.GetCoordinateInDirection(direction);
                Assert.Equal(1, far.DistanceTo(next));
                Assert.Equal(direction, far.DirectionTo(next));
                Assert.Equal(far, next.GetCoordinateInDirection(HexCoordinate.Opposite(direction)));
                Assert.Equal(12.990379f, Vector3.Distance(far.GetCartesian(), next.GetCartesian()), 3);
            }

            var grid = new HexGrid<string>(6, 5);
            for (int row = 0; row < grid.Height; row++)
                for (int column = 0; column < grid.Width; column++)
                    grid.SetCell(grid.GetCoordinate(column, row), column + "," + row);
            HexCoordinate middle = grid.GetCoordinate(2, 2);
            Assert.Equal(7, grid.GetCellsInRadius(middle, 1).Count);
            Assert.Equal(19, grid.GetCellsInRadius(middle, 2).Count);
            Assert.Equal(6, grid.GetCellsInRadius(middle, 1, false).Count);
            Assert.Equal(2, grid.GetNeighbours(grid.GetCoordinate(0, 0)).Count);
            Assert.False(grid.IsOnGrid(grid.GetCoordinate(0, 0).GetCoordinateInDirection(HexCoordinate.Direction.West)));
            Assert.Null(grid.GetCell(grid.GetCoordinate(6, 0)));
            Assert.Equal(new[] { "0,4", "1,4", "2,4", "3,4", "4,4", "5,4" }, grid.GetEdgeCells(Cardinal4.North));
            Assert.Equal(new[] { "5,0", "5,1", "5,2", "5,3", "5,4" }, grid.GetEdgeCells(Cardinal4.East));
        }

        [Fact]
        public void InitializerRunsRegistrantsInOrderAndLateOnesOnTheNextStart()
        {
            var log = new List<string>();
            Initializer.Reset();
            new Step("ui", log).Register(InitializerOrder.UIManager);
            new Step("cells", log).Register(InitializerOrder.CellObjectBehaviours);
            new Step("scenario", log).Register(InitializerOrder.Scenario);
            new Step("cells2", log).Register(InitializerOrder.CellObjectBehaviours);
            var gone = new Step("gone", log).Register(InitializerOrder.Default);
            new Step("first", log).Register(InitializerOrder.TempDefault);
            Initializer.Deregister(gone);
            Initializer.Initialize();
            Assert.Equal(new[] { "first", "cells", "cells2", "scenario", "ui" }, log);
            Assert.True(Initializer.IsStarted);

            log.Clear();
            new Step("late", log).Register(InitializerOrder.Default);
            Assert.Empty(log);
            PlayerLoop.RunFrames(2);
            Assert.Equal(new[] { "late" }, log);
            Assert.Null(Object.FindObjectOfType<StartInitializer>());
        }

        class Step : IInitializable
        {
            readonly string _name;
            readonly List<string> _log;

            public Step(string name, List<string> log)
            {
                _name = name;
                _log = log;
            }

            public Step Register(InitializerOrder order)
            {
                Initializer.Register(this, order);
                return this;
            }

            public void Initialize()
            {
                _log.Add(_name);
            }
        }

        static List<ProceduralCellType> Generate(ProceduralLevel level, int seed, int terrainType = 1)
        {
            level.SetSeed(seed, terrainType);
            level.Initialize();
            Assert.True(PlayerLoop.RunUntil(() => level.IsReady, 2000));
            var cells = new List<ProceduralCell>();
            level.GetCells(cells);
            return cells.Select(c => c.type).ToList();
        }

        static void StartSkirmish(string seed)
        {
            SceneManager.LoadScene(Scenes.Menu);
            PlayerLoop.RunFrames(3);
            Click("SkirmishButton");
            PlayerLoop.RunFrames(2);
            ((InputField)DialogManager.Instance.GetDialog<SkirmishMenu>().Get("_mapSeed")).text = seed;
            Click("StartButton");
            Assert.True(PlayerLoop.RunUntil(() => PlayerManager.HasInstance && PlayerManager.Instance.HasCurrentPlayer
                && PlayerManager.Instance.HumanPlayer.IsActive && PlayerManager.Instance.HumanPlayer.CurrentTurn == 1, 20000));
        }

        static void Click(string name)
        {
            Object.FindObjectsOfType<Button>().First(b => b.name == name && b.gameObject.activeInHierarchy).onClick.Invoke();
        }

        /// <summary>A left click on a UI object, as the EventSystem delivers it.</summary>
        static void Tap(GameObject target)
        {
            InputLines.Tap(target);
        }

        private static BBDecalReceiver Ground()
        {
            var mesh = new Mesh { vertices = new[] { new Vector3(-10f, 0f, -10f), new Vector3(-10f, 0f, 10f), new Vector3(10f, 0f, 10f), new Vector3(10f, 0f, -10f) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            var ground = new GameObject("Ground");
            ground.AddComponent<MeshFilter>().sharedMesh = mesh;
            ground.AddComponent<MeshRenderer>();
            return ground.AddComponent<BBDecalReceiver>();
        }

        private static T Decal<T>(GameObject parent) where T : BBDecalBase
        {
            var go = parent == null ? new GameObject(typeof(T).Name) : Wiring.Child(parent, typeof(T).Name);
            go.transform.position = new Vector3(3f, 1f, 2f);
            go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            var decal = go.AddComponent<T>();
            Wiring.EditorReset(go);
            decal.findTargetMeshesMethod = BBDecalFindTargetMeshes.FindOnStartReplace;
            return decal;
        }
    }
}
