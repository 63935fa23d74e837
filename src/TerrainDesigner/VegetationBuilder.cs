/*
 * Builds a vegetation texture and fills the active Unity terrain with detail layers and tree
 * instances from inspector-configured prefab groups. UpdateBaseMap, or LateUpdate after Rebuild
 * has set the dirty flag, runs UpdateMap. UpdateMap copies the reference map into a render
 * texture, lets each enabled ITerrainModifier component on this object draw into it, then builds
 * trees and details and renders a base map through the terrain's material template. Trees are
 * generated per procedural cell with a seeded global Random and kept in a per-hex-coordinate
 * dictionary. ClearCoordinate removes one cell's trees, and the next LateUpdate writes the
 * remaining set back to the terrain.
 */
namespace TerrainDesigner
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Retro.Collections;
    using UnityEngine;
    using UnityEngine.Rendering;

    /// <summary>
    /// Because of ExecuteInEditMode, LateUpdate also runs in the editor, so a dirty builder
    /// regenerates without entering play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class VegetationBuilder : SingletonBehaviour<VegetationBuilder>, ITerrainBuilder
    {
        /// <summary>
        /// Links a position in the terrain's tree prototype array (treeIndex) to the index of the
        /// TreeDefinition that produced it (treePrototypeIndex). Generation picks one entry, uses
        /// the first value as the instance's prototype and the second to look up that definition's
        /// colour and scale ranges.
        /// </summary>
        private struct IntTuple
        {
            public int treeIndex;
            public int treePrototypeIndex;

            public IntTuple(int treeReference, int treePrototypeReference)
            {
                this.treeIndex = treeReference;
                this.treePrototypeIndex = treePrototypeReference;
            }
        }

        /// <summary>
        /// The integer values index _layerDensity and _clumpDistance through EnumIndexed; the tree
        /// passes in BuildTrees read only Vegetation and Mountains.
        /// </summary>
        public enum DetailLayer
        {
            All,
            Vegetation,
            Mountains
        }

        /// <summary>
        /// A group of detail prefabs, plus an optional billboard texture, that share one density
        /// and one set of colour, size, noise and render settings.
        /// </summary>
        [System.Serializable]
        private class DetailDefinition
        {
            [SerializeField] private DetailLayer _layer;
            [SerializeField] private int _density;
            [SerializeField] private List<GameObject> _prototypes;
            [SerializeField] private Texture2D _prototypeTexture;
            [SerializeField, Range(-2f, 2f)] private float _mipBias;
            [SerializeField] private Color _healthyColor = new Color(0.2627451f, 0.9764706f, 0.1647059f, 1f);
            [SerializeField] private Color _dryColor = new Color(0.8039216f, 0.7372549f, 0.1019608f, 1f);
            [SerializeField] private float _minWidth = 1.0f;
            [SerializeField] private float _maxWidth = 2f;
            [SerializeField] private float _minHeight = 1f;
            [SerializeField] private float _maxHeight = 2f;
            [SerializeField] private float _noiseSpread = 0.1f;
            [SerializeField] private float _bendFactor = 0.1f;
            [SerializeField] private DetailRenderMode _renderMode = DetailRenderMode.Grass;

            /// <summary>
            /// Appends entries in lockstep to both lists, so density[i] always belongs to
            /// prototypes[i]; BuildDetails relies on this to fill detail layer i. Example: two
            /// prefabs, one of them null, a texture set and density 3 give two entries, each with
            /// density 3. A density of 0 adds nothing. A negative density adds the mesh entries but
            /// not the texture entry.
            /// </summary>
            public void AccruePrototypes(List<DetailPrototype> prototypes, List<int> density)
            {
                for (int i = 0; i < _prototypes.Count; i++)
                {
                    if (_prototypes[i] == null || _density == 0)
                    {
                        continue;
                    }

                    DetailPrototype prototype = new DetailPrototype();
                    prototype.prototype = _prototypes[i];
                    prototype.prototypeTexture = null;
                    prototype.healthyColor = _healthyColor;
                    prototype.dryColor = _dryColor;
                    prototype.minWidth = _minWidth;
                    prototype.maxWidth = _maxWidth;
                    prototype.minHeight = _minHeight;
                    prototype.maxHeight = _maxHeight;
                    prototype.noiseSpread = _noiseSpread;
                    prototype.bendFactor = _bendFactor;
                    prototype.renderMode = _renderMode;
                    prototype.usePrototypeMesh = true;
                    prototypes.Add(prototype);
                    density.Add(_density);
                }

                if (_prototypeTexture != null && _density > 0)
                {
                    DetailPrototype prototype = new DetailPrototype();
                    // The mip bias is written onto the texture asset itself, so it also applies
                    // wherever else that texture is used.
                    _prototypeTexture.mipMapBias = _mipBias;
                    prototype.prototype = null;
                    prototype.prototypeTexture = _prototypeTexture;
                    prototype.healthyColor = _healthyColor;
                    prototype.dryColor = _dryColor;
                    prototype.minWidth = _minWidth;
                    prototype.maxWidth = _maxWidth;
                    prototype.minHeight = _minHeight;
                    prototype.maxHeight = _maxHeight;
                    prototype.noiseSpread = _noiseSpread;
                    prototype.bendFactor = _bendFactor;
                    prototype.renderMode = _renderMode;
                    prototype.usePrototypeMesh = false;
                    prototypes.Add(prototype);
                    density.Add(_density);
                }
            }
        }

        /// <summary>
        /// A group of tree prefabs that share a layer, a bend factor and random ranges for scale
        /// and tint.
        /// </summary>
        [System.Serializable]
        private class TreeDefinition
        {
            [SerializeField] private DetailLayer _layer;
            [SerializeField] private List<GameObject> _prototypes;
            [SerializeField] private float _bendFactor;
            [SerializeField] private FloatRange _heightScale;
            [SerializeField] private FloatRange _widthScale;
            [SerializeField] private Color _minColor = Color.white;
            [SerializeField] private Color _maxColor = Color.white;

            /// <summary>
            /// index is this definition's position in _doodadDefinitions. It is added once per
            /// non-null prefab, so treeIndices stays parallel to prototypes and lets BuildTrees map
            /// each terrain prototype back to its definition.
            /// </summary>
            public void AccruePrototypes(List<TreePrototype> prototypes, int index, List<int> treeIndices)
            {
                for (int i = 0; i < _prototypes.Count; i++)
                {
                    if (_prototypes[i] == null)
                    {
                        continue;
                    }

                    TreePrototype prototype = new TreePrototype();
                    prototype.prefab = _prototypes[i];
                    prototype.bendFactor = _bendFactor;
                    prototypes.Add(prototype);
                    treeIndices.Add(index);
                }
            }

            /// <summary>
            /// Writes the mode onto every MeshRenderer in each prefab, inactive children included,
            /// and changes only renderers whose mode differs. These are the prefab objects
            /// themselves, not placed copies.
            /// </summary>
            public void SetShadowCastingMode(ShadowCastingMode shadowCastingMode)
            {
                List<MeshRenderer> renderers = new List<MeshRenderer>();
                for (int i = 0; i < _prototypes.Count; i++)
                {
                    if (_prototypes[i] == null)
                    {
                        continue;
                    }

                    _prototypes[i].GetComponentsInChildren(true, renderers);
                    for (int j = 0; j < renderers.Count; j++)
                    {
                        if (renderers[j].shadowCastingMode != shadowCastingMode)
                        {
                            renderers[j].shadowCastingMode = shadowCastingMode;
                        }
                    }
                }
            }

            public DetailLayer layer { get { return this._layer; } }

            /// <summary>
            /// BuildTrees passes the same random value here and to GetWidthScale, so one draw
            /// drives both scales of an instance.
            /// </summary>
            public float GetHeightScale(float randomValue)
            {
                return this._heightScale.GetValue(randomValue);
            }

            public float GetWidthScale(float randomValue)
            {
                return this._widthScale.GetValue(randomValue);
            }

            /// <summary>
            /// Draws from the global Random each time it is read. In BuildTrees it is read after
            /// per-instance reseeding, so the tint repeats for the same seed.
            /// </summary>
            public Color RandomColor { get { return Color.Lerp(this._minColor, this._maxColor, Random.value); } }
        }

        /// <summary>
        /// Base for all seeding: UpdateMap seeds with it, each cell t with t + seed, and each
        /// instance i of that cell with t + i + seed.
        /// </summary>
        [SerializeField] private int _seed = 1234;
        /// <summary>
        /// Radius of the sphere around a cell's position in which that cell's cluster centre is
        /// placed.
        /// </summary>
        [SerializeField] private float _distributionDistance = 15f;
        /// <summary>
        /// Minimum horizontal spacing enforced by the relaxation passes; zero or less disables
        /// them.
        /// </summary>
        [SerializeField] private float _minDistributionDistance = 1.0f;
        [SerializeField] private float _height = 1f;

        /// <summary>
        /// Per-layer multiplier applied to a cell's weight to get its accumulated tree count.
        /// </summary>
        [SerializeField, EnumIndexed(typeof(DetailLayer))]
        private List<float> _layerDensity;
        /// <summary>
        /// Per-layer radius of the sphere around the cluster centre in which a cell's trees are
        /// scattered.
        /// </summary>
        [SerializeField, EnumIndexed(typeof(DetailLayer))]
        private List<float> _clumpDistance;
        /// <summary>
        /// A cell needs green above this value to take part in the Vegetation pass.
        /// </summary>
        [SerializeField] private float _vegetationCutoff;

        /// <summary>
        /// Delayed applies the value only when editing of the field ends; it sizes both the result
        /// texture and the base map.
        /// </summary>
        [SerializeField, Delayed] private int _textureResolution = 1024;
        /// <summary>
        /// Holds the reference map plus all modifier output and is published globally as
        /// _VegetationTex.
        /// </summary>
        [SerializeField] private RenderTexture _resultTexture;
        [SerializeField] private RenderTexture _baseMap;
        [SerializeField] private Texture _referenceMap;

        [Header("Details")]
        [SerializeField] private List<DetailDefinition> _detailPrototypes;
        [SerializeField] private float _detailDistance = 200f;

        [Header("Trees")]
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("_treePrototypes")] private List<TreeDefinition> _doodadDefinitions;
        [SerializeField] private float _treeDistance;
        [SerializeField] private float _treeBillboardDistance;
        [SerializeField] private float _treeLODBias;

        [SerializeField] private ShadowCastingMode _castShadows = ShadowCastingMode.On;
        /// <summary>
        /// Applied as the terrain's treeMaximumFullLODCount.
        /// </summary>
        [SerializeField, MinValue(0)] private int _maxTreeCount = 50;

        /// <summary>
        /// Starts true so the first LateUpdate tries a build. UpdateMap clears it only once a
        /// reference map exists, so the builder stays dirty until one is supplied.
        /// </summary>
        private bool _isDirty = true;
        private Terrain _terrain;
        /// <summary>
        /// Set by ClearCoordinate and cleared by UpdateTreeInstances.
        /// </summary>
        private bool _doodadsDirty;
        private ReadOnlyCollection<ProceduralLevelBuilder.ProceduralCell> _cells;
        private List<ITerrainModifier> _modifiers = new List<ITerrainModifier>();

        private List<TreeInstance> _treeInstances = new List<TreeInstance>();
        /// <summary>
        /// Generated trees grouped by the hex coordinate of their cell. This map is what
        /// UpdateTreeInstances flattens into the terrain, which is what lets single cells be
        /// cleared.
        /// </summary>
        private Dictionary<HexCoordinate, List<TreeInstance>> _treeMap = new Dictionary<HexCoordinate, List<TreeInstance>>();

        public int Seed { get { return this._seed; } }
        public float Height { get { return this._height; } }
        public RenderTexture ResultTexture { get { return this._resultTexture; } }
        public Texture BaseMap { get { return this._baseMap; } }
        public Texture ReferenceMap { get { return this._referenceMap; } }

        void LateUpdate()
        {
            if (this._isDirty)
            {
                this.UpdateMap();
            }

            if (this._doodadsDirty && this._terrain != null)
            {
                this.UpdateTreeInstances (_terrain);
            }
        }

        /// <summary>
        /// Empties the cached modifier list and marks the builder dirty; UpdateMap refills the list
        /// from this object's components.
        /// </summary>
        public void UpdateModifiers()
        {
            this._modifiers.Clear();
            this.Rebuild();
        }

        public void Rebuild()
        {
            this._isDirty = true;
        }

        /// <summary>
        /// Stores the new source data and rebuilds at once instead of waiting for LateUpdate.
        /// </summary>
        public void UpdateBaseMap(Texture baseMap, ReadOnlyCollection<ProceduralLevelBuilder.ProceduralCell> cells)
        {
            this._referenceMap = baseMap;
            this._cells = cells;
            this.UpdateMap();
        }

        public void GetModifiers(List<ITerrainModifier> modifiers)
        {
            this.GetComponents(modifiers);
        }

        /// <summary>
        /// Clears the dirty flag before any work is done. If no modifier component is found, the
        /// result texture holds a plain copy of the reference map, and trees, details, the base map
        /// and the globals are left as they were.
        /// </summary>
        private void UpdateMap()
        {
            if (this._referenceMap == null)
            {
                return;
            }

            if (this._terrain == null)
            {
                this._terrain = Terrain.activeTerrain;
            }

            this.GetModifiers(this._modifiers);
            this._isDirty = false;

            // The global Random state is saved here and restored on both exit paths, so the
            // seeding done during generation does not change random sequences used elsewhere.
            var randomState = Random.state;
            Random.InitState(this._seed);
            TerrainBuilder.SetupRenderTexture(ref this._resultTexture, this._textureResolution);
            Graphics.Blit(this._referenceMap, this._resultTexture);

            if (this._modifiers.Count == 0)
            {
                Random.state = randomState;
                return;
            }

            // Modifiers run in component order on the same texture, so each one sees the output of
            // the ones before it.
            for (int i = 0; i < this._modifiers.Count; i++)
            {
                if (this._modifiers[i].IsEnabled)
                {
                    this._modifiers[i].ModifyTerrain(this, this._resultTexture);
                }
            }

            if (this._terrain != null)
            {
                this.BuildTreeData(this._terrain);
            }

            Random.state = randomState;

            // Runs after Random is restored; it does not draw random numbers.
            this.BuildAdditionalMaps(this._resultTexture);

            if (this._terrain != null)
            {
                // With _baseMap set as the active target, Blit renders the terrain material's
                // BASEMAP variant into it. The keyword is then disabled so normal terrain
                // rendering uses the regular variant.
                TerrainBuilder.SetupRenderTexture(ref this._baseMap, this._textureResolution);
                this._terrain.materialTemplate.EnableKeyword("BASEMAP");
                Graphics.SetRenderTarget(this._baseMap);
                Graphics.Blit(this._baseMap, this._terrain.materialTemplate);
                this._terrain.materialTemplate.DisableKeyword("BASEMAP");

                Shader.SetGlobalTexture("BaseTerrainMap", this._baseMap);

                // Points the terrain's splat material _MainTex at the freshly rendered base map.
                var properties = new MaterialPropertyBlock();
                properties.SetTexture("_MainTex", this._baseMap);
                _terrain.SetSplatMaterialPropertyBlock(properties);
                _terrain.detailObjectDistance = this._detailDistance;
                // Resets the render target so later rendering is not drawn into the base map.
                Graphics.SetRenderTarget(null);
            }
        }

        /// <summary>
        /// Trees are built before details; both write into the same TerrainData.
        /// </summary>
        private void BuildTreeData(Terrain terrain)
        {
            if (terrain == null)
            {
                return;
            }

            this.BuildTrees(terrain);
            this.BuildDetails(terrain);
        }

        /// <summary>
        /// Gives every detail prototype a uniform coverage: each cell of layer i is set to
        /// density[i].
        /// </summary>
        private void BuildDetails (Terrain terrain)
        {
            TerrainData data = terrain.terrainData;

            if (data == null)
            {
                return;
            }

            data.SetDetailResolution(56, 8);

            List<DetailPrototype> prototypes = new List<DetailPrototype>();
            List<int> density = new List<int>();

            for (int i = 0; i < this._detailPrototypes.Count; i++)
            {
                this._detailPrototypes[i].AccruePrototypes(prototypes, density);
            }

            // Prototypes are assigned before the layer is read, so the layer count matches the
            // density list.
            data.detailPrototypes = prototypes.ToArray();

            // Layer 0 is read only to get an array of the right size; every element is overwritten
            // before each SetDetailLayer call.
            var map = data.GetDetailLayer(0, 0, data.detailWidth, data.detailHeight, 0);

            for (int i = 0; i < density.Count; i++)
            {
                for (int y = 0; y < data.detailHeight; y++)
                {
                    for (int x = 0; x < data.detailWidth; x++)
                    {
                        map[x, y] = density[i];
                    }
                }

                data.SetDetailLayer(0, 0, i, map);
            }
        }

        /// <summary>
        /// Editor context-menu action that logs the width and height scale of each tree instance on
        /// the active terrain.
        /// </summary>
        [ContextMenu("Preview Trees")]
        private void PreviewTrees()
        {
            var terrain = Terrain.activeTerrain;

            if (terrain == null || terrain.terrainData == null)
            {
                return;
            }

            for (int i = 0; i < terrain.terrainData.treeInstanceCount; i++)
            {
                Debug.LogFormat("{0} x {1}", terrain.terrainData.GetTreeInstance(i).widthScale, terrain.terrainData.GetTreeInstance(i).heightScale);
            }
        }

        /// <summary>
        /// Applies the distance and LOD settings, then replaces all tree prototypes and instances.
        /// Without cells, the terrain is left with no trees. Otherwise the prototypes are grouped
        /// by layer, the Vegetation and Mountains passes are run, and the result is written to the
        /// terrain.
        /// </summary>
        private void BuildTrees(Terrain terrain)
        {
            TerrainData data = terrain.terrainData;

            if (data == null)
            {
                return;
            }

            this._terrain.treeDistance = this._treeDistance;
            this._terrain.treeBillboardDistance = this._treeBillboardDistance;
            this._terrain.treeLODBiasMultiplier = this._treeLODBias;
            this._terrain.treeMaximumFullLODCount = this._maxTreeCount;

            if (_cells == null)
            {
                data.treeInstances = new TreeInstance[0];
                return;
            }

            List<TreePrototype> prototypes = new List<TreePrototype>();
            List<int> treeIndices = new List<int>();

            for (int i = 0; i < this._doodadDefinitions.Count; i++)
            {
                // Shadow mode is set on the prefabs before they are registered as prototypes.
                this._doodadDefinitions[i].SetShadowCastingMode(this._castShadows);
                this._doodadDefinitions[i].AccruePrototypes(prototypes, i, treeIndices);
            }

            data.treePrototypes = prototypes.ToArray();

            // Example: definition 0 (Vegetation, prefabs a and b) and definition 1 (Mountains,
            // prefab c) give prototypes [a, b, c] and treeIndices [0, 0, 1]. That maps Vegetation
            // to (0,0) and (1,0), and Mountains to (2,1).
            Dictionary<DetailLayer, List<IntTuple>> map = new Dictionary<DetailLayer, List<IntTuple>>();
            List<IntTuple> layers = new List<IntTuple>();

            for (int i = 0; i < treeIndices.Count; i++)
            {
                if (!map.TryGetValue(this._doodadDefinitions[treeIndices[i]].layer, out layers))
                {
                    layers = new List<IntTuple>(treeIndices.Count);
                    map.Add(this._doodadDefinitions[treeIndices[i]].layer, layers);
                }

                layers.Add(new IntTuple(i, treeIndices[i]));
            }

            // Clearing here means a rebuild replaces every earlier tree, including coordinates
            // restored after ClearCoordinate.
            this._treeInstances.Clear();
            this._treeMap.Clear();

            // Vegetation pass: listed cell types whose green exceeds the cutoff, weighted by their
            // green value.
            this.BuildTrees(terrain, map, DetailLayer.Vegetation, layers,
            (c) =>
            {
                return c.green > this._vegetationCutoff && includeVegetation.Contains(c.type);
            },
            (c) =>
            {
                return c.green;
            });

            // Mountains pass: listed cell types with green below 0.1, weighted by worldCost. If
            // the cutoff is below 0.1, a cell can qualify for both passes.
            this.BuildTrees(terrain, map, DetailLayer.Mountains,layers,
            (c) =>
            {
                return c.green < 0.1f && includeVegetation.Contains(c.type);
            },
            (c) =>
            {
                return c.worldCost;
            });

            this.UpdateTreeInstances(terrain);
        }

        /// <summary>
        /// Flattens the per-coordinate lists into one array in dictionary enumeration order.
        /// Instance prototype indices refer to the treePrototypes set by the last BuildTrees call.
        /// </summary>
        private void UpdateTreeInstances(Terrain terrain)
        {
            if (terrain == null)
            {
                return;
            }

            TerrainData data = terrain.terrainData;

            if (data == null)
            {
                return;
            }

            this._treeInstances.Clear();

            foreach (var pair in this._treeMap)
            {
                this._treeInstances.AddRange(pair.Value);
            }

            data.treeInstances = this._treeInstances.ToArray();
            this._doodadsDirty = false;
        }

        /// <summary>
        /// Has no effect for an unknown coordinate. The removal reaches the terrain at the next
        /// LateUpdate, and only once UpdateMap has found a terrain.
        /// </summary>
        public void ClearCoordinate(HexCoordinate coordinate)
        {
            if (this._treeMap.ContainsKey(coordinate))
            {
                this._treeMap.Remove(coordinate);
                this._doodadsDirty = true;
            }
        }

        /// <summary>
        /// The prototypes used are the list stored in map for layer; a layer with no definitions
        /// produces no trees. The predicate selects cells and densityCalculation gives each
        /// selected cell its weight.
        /// </summary>
        private void BuildTrees(Terrain terrain, Dictionary<DetailLayer, List<IntTuple>> map, DetailLayer layer, List<IntTuple> layers, System.Func<ProceduralLevelBuilder.ProceduralCell, bool> predicate, System.Func<ProceduralLevelBuilder.ProceduralCell, float> densityCalculation)
        {
            TerrainData data = terrain.terrainData;

            var worldToLocalMatrix = terrain.transform.worldToLocalMatrix;
            
            // Pooled buffer, reused for each cell and returned at the end.
            List<Vector3> localPositions = ListPool<Vector3>.Get();

            if (map.TryGetValue(layer, out layers))
            {
                // accumulate our density

                float density = this._layerDensity [(int)layer];
                float clumpCache = this._clumpDistance [(int)layer];
                // Carries the fractional remainder from cell to cell, so low densities still yield
                // trees. With density 0.4 and weight 1, the running sum goes 0.4, 0.8, 1.2: the
                // third cell gets one tree and 0.2 is carried. Cells that fail the predicate
                // neither add to the sum nor reset it.
                float densityAccum = 0;

                for (int t = 0; t < this._cells.Count; t++)
                {
                    int intDensity = 0;

                    if (predicate(this._cells[t]))
                    {
                        densityAccum += densityCalculation(this._cells[t]) * density;
                        intDensity = Mathf.FloorToInt(densityAccum);
                        densityAccum -= intDensity;
                    }

                    // Seeding with the cell index makes the cluster centre of cell t depend only
                    // on the seed and t, so rebuilds repeat the layout.
                    Random.InitState(t + this._seed);

                    // The offset has a vertical part, but the height is later replaced by a
                    // terrain sample.
                    var randomValue = this._cells[t].position + Random.insideUnitSphere * this._distributionDistance;

                    // Relax our points to try and resolve point clumping.
                    float minDistance = this._minDistributionDistance * this._minDistributionDistance;
                    localPositions.Clear();


                    // Each tree is scattered inside a sphere of radius clumpCache around the
                    // cluster centre.
                    for (int i = 0; i < intDensity; i++)
                    {
                        Random.InitState(t + i + this._seed);
                        localPositions.Add(randomValue + Random.insideUnitSphere * clumpCache);
                    }

                    // Up to five passes push apart pairs closer than the minimum, measured in the
                    // XZ plane only. Each point of a pair moves half the shortfall: with a minimum
                    // of 1 and a distance of 0.4, each moves 0.3, ending 1.0 apart. Points that
                    // coincide are pushed along +X. The loop stops early after a pass with no
                    // overlap.
                    if (this._minDistributionDistance > 0)
                    {
                        bool resolved;

                        for (int t1 = 0; t1 < 5; t1++)
                        {
                            resolved = false;

                            for (int i = 0; i < intDensity; i++)
                            {
                                for (int k = 0; k < intDensity; k++)
                                {
                                    if (k == i)
                                    {
                                        continue;
                                    }

                                    var delta = localPositions[k] - localPositions[i];
                                    // Squared horizontal distance, compared against the squared
                                    // minimum to avoid a square root for pairs that need no move.
                                    var magnitude = delta.x * delta.x + delta.z * delta.z;

                                    if (magnitude < minDistance)
                                    {
                                        resolved = true;
                                        magnitude = Mathf.Sqrt(magnitude);
                                        delta = magnitude > 0f ? delta / magnitude : Vector3.right;
                                        delta *= (this._minDistributionDistance - magnitude) * 0.5f;
                                        localPositions[k] += delta;
                                        localPositions[i] -= delta;
                                    }
                                }
                            }

                            if (!resolved)
                            {
                                break;
                            }
                        }
                    }


                    // Reseeding per instance makes prototype choice, scale and tint repeat for the
                    // same cell and index.
                    for (int i = 0; i < intDensity; i++)
                    {
                        Random.InitState(t + i + this._seed);

                        List<TreeInstance> instanceData;

                        // A coordinate gets an entry only when its cell produces at least one
                        // tree.
                        if (!this._treeMap.TryGetValue(this._cells[t].coordinate, out instanceData))
                        {
                            instanceData = new List<TreeInstance> ();
                            this._treeMap.Add(this._cells[t].coordinate, instanceData);
                        }

                        var position = localPositions[i];

                        // Converts to terrain-local space and normalises X and Z to the terrain
                        // size. Y becomes the sampled surface height over the terrain height, so
                        // trees sit on the ground.
                        var localPosition = worldToLocalMatrix.MultiplyPoint(position);
                        localPosition.x /= data.size.x;
                        localPosition.y = terrain.SampleHeight(position) / data.size.y;
                        localPosition.z /= data.size.z;

                        // Uniform pick among the layer's prototypes: treeIndex sets the instance
                        // prototype, and treePrototypeIndex selects the definition for tint and
                        // scale.
                        var selection = layers[Random.Range(0, layers.Count)];

                        float scaleNoise = Random.value;

                        instanceData.Add(new TreeInstance()
                        {
                            color = this._doodadDefinitions[selection.treePrototypeIndex].RandomColor,
                            prototypeIndex = selection.treeIndex,
                            position = localPosition,
                            lightmapColor = Color.white,
                            heightScale = this._doodadDefinitions[selection.treePrototypeIndex].GetHeightScale(scaleNoise),
                            widthScale = this._doodadDefinitions[selection.treePrototypeIndex].GetWidthScale(scaleNoise)
                        });
                    }
                }
            }

            ListPool<Vector3>.Release(localPositions);
        }

        /// <summary>
        /// Clears the active render target and publishes the vegetation texture to all shaders.
        /// </summary>
        private void BuildAdditionalMaps(RenderTexture resultTexture)
        {
            RenderTexture.active = null;

            Shader.SetGlobalTexture("_VegetationTex", resultTexture);
        }

        /// <summary>
        /// Cell types that are eligible in both tree passes.
        /// </summary>
        static List<ProceduralCellType> includeVegetation = new List<ProceduralCellType>()
        {
            ProceduralCellType.Mountains,
            ProceduralCellType.Plains
        };
    }
}
