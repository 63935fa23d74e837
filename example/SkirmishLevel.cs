// The skirmish level scene: the procedural level (seeded by the base scene) on its terrain, with the terrain and vegetation builders.
using System.Collections.Generic;
using ProceduralLevelBuilder;
using TerrainDesigner;
using UnityEngine;

namespace Example
{
    public static class SkirmishLevel
    {
        public static void Build()
        {
            Trees(Terrain(new Vector3(-600f, 0f, -350f), new Vector3(1200f, 200f, 700f)));

            new GameObject("ProceduralLevel").AddComponent<ProceduralLevel>()
                .Set("_rangeValidation", new ProceduralLevel.RangeValidation()
                    .Set("_enabled", true)
                    .Set("_highwayChance", 1f)
                    .Set("_villageCount", new IntRange(5, 5))
                    .Set("_riverCount", Curves(1f)[0])
                    .Set("_mountainEdgeRoughness", new FloatRange(0f, 0.4f))
                    .Set("_expandPlains", new IntRange(1, 9))
                    .Set("_plainsSpots", new IntRange(1, 9))
                    .Set("_mountainSmoothingIterations", new IntRange(0, 2))
                    .Set("_villageAccessibilityCurves", Curves(1f, 0.75f, 0.5f))
                    .Set("_villageRoadCurves", Curves(0.5f, 0.25f, 0f))
                    .Set("_passProbablity", new AnimationCurve[0])
                    .Set("_maxHighwayConnections", new IntRange(1, 5))
                    .Set("_mountainCurves", Curves(1f, 0.5f, 0f)))
                .Set("_highwayCosts", Costs(50f, 1f, 100f, 0.5f, 1f, 10f, 100f))
                .Set("_hqAccessCosts", Costs(50f, 1f, 100f, 0.5f, 0.5f, 10f, 100f))
                .Set("_riverCosts", Costs(20f, 1f, 50f, 5f, 5f, 0f, 100f))
                .Set("_roadCosts", Costs(30f, 1f, 100f, 0.2f, 0.2f, 8f, 0.5f))
                .Set("_caves", new CaveSpawn { maxCaves = 3 })
                .Set("_maxHighwayConnections", 2)
                .Set("_materials", new List<Material> { Wiring.Material(), Wiring.Material() })
                .Set("_baseMapResolution", 128)
                .Set("_allCells", new List<ProceduralCell>())
                .Set("_activeCells", new List<ProceduralCell>())
                .Set("_cellPrefabs", Prefabs.CellPrefabs);
            BaseScene.BuildScenario();
        }

        /// <summary>One tree kind for the green (watered) cells and one for the dry mountains (blank prefabs).</summary>
        /// <summary>The level's terrain with its collider, terrain and vegetation builders and a modifier, and the TerrainManager over it.</summary>
        internal static VegetationBuilder Terrain(Vector3 position, Vector3 size)
        {
            var terrainObject = new GameObject("Terrain");
            terrainObject.layer = 9; // the Mountains layer (LayerMasks.Mountains) that clicks and vehicles cast rays against
            terrainObject.transform.position = position;
            var data = new TerrainData { heightmapResolution = 129, size = size };
            Terrain terrain = terrainObject.AddComponent<Terrain>();
            terrain.terrainData = data;
            terrainObject.AddComponent<TerrainCollider>().terrainData = data;
            TerrainBuilder builder = terrainObject.AddComponent<TerrainBuilder>()
                .Set("_defaultMaterial", Wiring.Material())
                .SetNew("_mapResolution", "Low")
                .Set("_size", size)
                .Set("_textureResolution", 128);
            VegetationBuilder vegetation = terrainObject.AddComponent<VegetationBuilder>()
                .Set("_layerDensity", new List<float>(Wiring.PerEnum(typeof(VegetationBuilder.DetailLayer), 0.5f)))
                .Set("_clumpDistance", new List<float>(Wiring.PerEnum(typeof(VegetationBuilder.DetailLayer), 2f)))
                .Set("_textureResolution", 128)
                .SetNew("_detailPrototypes")
                .SetNew("_doodadDefinitions");
            terrainObject.AddComponent<TerrainDesigner.Modifiers.TerrainNormalize>();
            new GameObject("TerrainManager").AddComponent<TerrainManager>().Set("_terrainBuilder", builder);
            return vegetation;
        }

        static void Trees(VegetationBuilder vegetation)
        {
            var definitions = (System.Collections.IList)vegetation.Get("_doodadDefinitions");
            foreach (VegetationBuilder.DetailLayer layer in new[] { VegetationBuilder.DetailLayer.Vegetation, VegetationBuilder.DetailLayer.Mountains })
                definitions.Add(System.Activator.CreateInstance(definitions.GetType().GetGenericArguments()[0])
                    .Set("_layer", layer)
                    .Set("_prototypes", new List<GameObject> { PlayerLoop.CreatePrefab(layer + "Tree") })
                    .Set("_heightScale", new FloatRange(0.8f, 1.2f))
                    .Set("_widthScale", new FloatRange(0.8f, 1.2f)));
        }

        /// <summary>One constant curve per terrain type (Plains, Mixed, Mountainous); the mountain curves give how plain the map is, 0.5 (Mixed) giving the level's own values.</summary>
        static AnimationCurve[] Curves(params float[] values)
        {
            return System.Array.ConvertAll(values, v => new AnimationCurve(new Keyframe(0f, v)));
        }

        /// <summary>Path costs per cell type (as ProceduralCellType orders them): mountains, plains, cliffs, roads and highway, water, villages and the HQ.</summary>
        static ProceduralCosts Costs(float mountains, float plains, float cliffs, float highway, float road, float water, float village)
        {
            var costs = new List<float> { mountains, plains, cliffs, cliffs, highway, highway, road, road, water, water * 10f, village, village, village };
            return new ProceduralCosts
            {
                turnCost = 1f,
                outOfBoundsCost = 1000f,
                additionalCostFactor = 1f,
                costs = costs,
                adjacencyCosts = new List<float>(new float[costs.Count]),
            };
        }
    }
}
