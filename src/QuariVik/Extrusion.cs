/*
 * Sweeps a 2D profile along a 3D path to build a mesh. Each path point becomes a ring of profile
 * vertices placed in a local frame, and neighbouring rings are joined into pairs of triangles.
 * Optional caps are added, then normals are recalculated, welded and used to solve tangents. The
 * path and profile come from an active builder component, or else from the serialized lists, and
 * then pass through the active modifier components in order. Outside play mode DirtyMesh rebuilds
 * at once; in play mode the `_meshDirty` flag defers the rebuild to the next Update.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Retro.Collections;

namespace QuariVik {
    /// <summary>
    /// BuildMesh fetches the MeshFilter with GetComponent, and ExecuteInEditMode lets Start and
    /// Update drive rebuilds in the editor too.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    [ExecuteInEditMode]
    public class Extrusion : MeshBuilderBehaviour {

        /// <summary>
        /// Rebuild when the component starts
        /// </summary>
        public bool rebuildOnAwake = true;

        [Header("Color")]
        public float colorPower = 2f;
        public float colorLift = 0f;
        /// <summary>
        /// Multiplied into every vertex color at build time.
        /// </summary>
        [SerializeField, FormerlySerializedAs("color")]
        private Color _color = Color.white;
        public Color color {
            get { return _color; }
            // Assigning a color rebuilds the mesh immediately through UpdateColor, even in play
            // mode, rather than only marking it dirty.
            set {
                _color = value;
                UpdateColor();
            }
        }

        /// <summary>
        /// When set, the last profile point is made equal to the first, so the ring's seam vertices
        /// share a position.
        /// </summary>
        [Header("Profile")]
        public bool closedProfile;
        public bool capProfileStart;
        public bool capProfileEnd;
        /// <summary>
        /// Each point's position supplies x and y offsets in the ring plane, scaled per ring by the
        /// path point's scale.
        /// </summary>
        [SerializeField, FormerlySerializedAs("profile")]
        private List<ExtrusionProfilePoint> _profile;

        /// <summary>
        /// When set, the last ring reuses ring 0's vertices, closing the loop.
        /// </summary>
        [Header("Path")]
        public bool closedPath;
        public bool capPathStart;
        public bool capPathEnd;
        [SerializeField, FormerlySerializedAs("path")]
        private List<ExtrusionPathPoint> _path;

        [Header("UV")]
        public Vector2 uvScale = Vector2.one;
        public Vector2 uvOffset = Vector2.zero;
        [Tooltip("Swap U and V channels")]
        public bool uvSwap;
        /// <summary>
        /// With fitUVs off, the path-direction coordinate is multiplied by the ratio computed in
        /// BuildMesh. For a path 10 long and a profile 2 long, the far end reaches 5 instead of 1.
        /// </summary>
        [Tooltip("When enabled UV's will be stretched across the whole UV map, when disabled, U will span [0, 1] and V will scale proportionally")]
        public bool fitUVs;
        /// <summary>
        /// In grid mode U steps by 1/(profile count - 1) and V by 1/(ring count - 1), whatever the
        /// real segment lengths.
        /// </summary>
        [Tooltip("When enabled UV's will be laid out in a uniform grid, stretching may occur in long faces.")]
        public bool uvsAsGrid;

        /// <summary>
        /// Angle in degrees; 0 skips welding. For 88, normals are merged when their dot product is
        /// at least cos 88°, about 0.035.
        /// </summary>
        [Header("Surface")]
        [Range(0, 180)]
        public float weldNormals = 88f;

        /// <summary>
        /// Raised at the end of every BuildMesh that gets past its early returns.
        /// </summary>
        public UnityEvent onExtrusionBuilt = new UnityEvent();

        /// <summary>
        /// Shared converters used with List.ConvertAll to pull single fields out of path and
        /// profile points.
        /// </summary>
        private static Converter<ExtrusionPathPoint, Vector3> FromPathPoint = delegate(ExtrusionPathPoint p) {
            return p.position;
        };
        private static Converter<ExtrusionPathPoint, Vector3> FromPathToScale = delegate(ExtrusionPathPoint p) {
            return p.scale;
        };
        private static Converter<ExtrusionPathPoint, Vector3> FromPathToAxis = delegate(ExtrusionPathPoint p) {
            return p.upAxis;
        };
        /// <summary>
        /// Colors pass through Vector4 here, and PathColor turns them back into Color.
        /// </summary>
        private static Converter<ExtrusionPathPoint, Vector4> FromPathToColor = delegate(ExtrusionPathPoint p) {
            return new Vector4(p.color.r, p.color.g, p.color.b, p.color.a);
        };
        private static Converter<ExtrusionProfilePoint, Vector3> FromProfilePoint = delegate(ExtrusionProfilePoint p) {
            return p.position;
        };
        /// <summary>
        /// Used with RemoveAll to drop inactive modifiers when the cache is filled.
        /// </summary>
        private static Predicate<IPathModifier> PathModifierDisabled = delegate(IPathModifier p) {
            return !p.IsActive;
        };
        private static Predicate<IProfileModifier> ProfileModifierDisabled = delegate(IProfileModifier p) {
            return !p.IsActive;
        };
        private static Converter<ExtrusionProfilePoint, Vector2> ProfileUV = delegate(ExtrusionProfilePoint pt) {
            return pt.position;
        };
        private static Converter<ExtrusionProfilePoint, Color> ProfileColor = delegate(ExtrusionProfilePoint c) { 
            return c.color; 
        };

        /// <summary>
        /// Starts true, so the first Update builds the mesh.
        /// </summary>
        private bool _meshDirty = true;
        /// <summary>
        /// Modifier caches filled lazily by HasPathModifier and HasProfileModifier, and emptied by
        /// the Dirty*Modifiers methods.
        /// </summary>
        private List<IPathModifier> _pathModifiers = new List<IPathModifier>();
        private List<IProfileModifier> _profileModifiers = new List<IProfileModifier>();

        public override string Type { get { return "Extrusion"; } }

        /// <summary>
        /// The extrusion's path points; setting them rebuilds the mesh
        /// </summary>
        public List<ExtrusionPathPoint> Path {
            get { return _path; }
            set {
                _path = value;
                DirtyMesh();
            }
        }

        /// <summary>
        /// Profile normals, binormals, and tangents along the path
        /// </summary>
        /// <param name="path">The Extrusion's path</param>
        /// <param name="normals">N vector</param>
        /// <param name="binormals">S vector</param>
        /// <param name="tangents">T vector</param>
        public void GetVectors(List<ExtrusionPathPoint> path, List<Vector3> normals, List<Vector3> binormals, List<Vector3> tangents) {
            // `t` is seeded with up only once; each OrthoNormalize result is passed into the next
            // point's call.
            Vector3 n, s, t = Vector3.up;
            // Needs at least two points: with one, `points[p + 1]` is out of range.
            List<Vector3> points = path.ConvertAll(FromPathPoint);
            int l = points.Count;
            normals.Clear();
            binormals.Clear();
            tangents.Clear();
            for(int p = 0; p < l; p++) {
                if(p == 0) {
                    n = points[p + 1] - points[p];
                } else if(p + 1 >= l) {
                    n = points[p] - points[p - 1];
                } else {
                    // Interior points average the incoming and outgoing segments. For points
                    // (0,0,0), (1,0,0), (3,0,0), the middle gets (1.5,0,0) before normalizing.
                    n = (points[p + 1] - points[p] + points[p] - points[p - 1]) * 0.5f;
                }
                s = Vector3.right;
                // Normalizes `n`, makes `s` a unit vector perpendicular to it, and sets `t`
                // perpendicular to both.
                Vector3.OrthoNormalize(ref n, ref s, ref t);
                normals.Add(n);
                binormals.Add(s);
                tangents.Add(t);
            }
        }

        /// <summary>
        /// An accessor for the path collection's points
        /// </summary>
        /// <param name="path">The Extrusion's path</param>
        /// <returns>A collection of Vector3's</returns>
        public List<Vector3> PathPoints(List<ExtrusionPathPoint> path) {
            return path.ConvertAll(FromPathPoint);
        }

        /// <summary>
        /// An accessor for the path collection's scales
        /// </summary>
        /// <param name="path">The Extrusion's path</param>
        /// <returns>A collection of Vector3's recording profile widths at each path point</returns>
        public List<Vector3> PathScale(List<ExtrusionPathPoint> path) {
            return path.ConvertAll(FromPathToScale);
        }

        /// <summary>
        /// An accessor for the path collection's colors
        /// </summary>
        /// <param name="path">The Extrusion's path</param>
        /// <returns>A collection of Colors</returns>
        public List<Color> PathColor(List<ExtrusionPathPoint> path) {
            Vector4[] colors = path.ConvertAll(FromPathToColor).ToArray();
            List<Color> c = new List<Color>(colors.Length);
            for(int i = 0; i < colors.Length; i++)
                c.Add(new Color(colors[i].x, colors[i].y, colors[i].z, colors[i].w));
        
            return c;
        }

        public List<ExtrusionProfilePoint> Profile {
            get { return _profile; }
            set {
                _profile = value;
                DirtyMesh();
            }
        }

        /// <summary>
        /// An accessor to the profile's points collection
        /// </summary>
        /// <param name="profile">The Extrusion's profile</param>
        /// <returns>A list of Vector3's</returns>
        public List<Vector3> ProfilePoints(List<ExtrusionProfilePoint> profile) {
            return profile.ConvertAll(FromProfilePoint);
        }

        public bool HasPathBuilder {
            get {
                // Queried on every access, not cached, and counts only when the builder reports
                // IsActive.
                IPathBuilder b = GetComponent<IPathBuilder>();
                return b != null && b.IsActive;
            }
        }

        public bool HasProfileBuilder {
            get {
                IProfileBuilder b = GetComponent<IProfileBuilder>();
                return b != null && b.IsActive;
            }
        }

        public bool HasPathModifier {
            get {
                // The cache refills only when it is empty. A modifier added or enabled later is
                // seen only after DirtyPathModifiers clears the list, and one disabled later stays
                // until then.
                if(_pathModifiers.Count == 0) {
                    GetComponents<IPathModifier>(_pathModifiers);
                    _pathModifiers.RemoveAll(PathModifierDisabled);
                }
                return _pathModifiers.Count > 0;
            }
        }

        public bool HasProfileModifier {
            get {
                if(_profileModifiers.Count == 0) {
                    GetComponents<IProfileModifier>(_profileModifiers);
                    _profileModifiers.RemoveAll(ProfileModifierDisabled);
                }
                return _profileModifiers.Count > 0;
            }
        }


        /// <summary>
        /// Called by Unity when the component is added or reset. It sets a two-point vertical path
        /// from up to down and a two-point profile from x=-1 to x=1, giving a flat 2×2 strip.
        /// </summary>
        void Reset() {
            _path = new List<ExtrusionPathPoint>() {
                new ExtrusionPathPoint(Vector3.up),
                new ExtrusionPathPoint(Vector3.down)
            };
            _profile = new List<ExtrusionProfilePoint>() {
                new ExtrusionProfilePoint(-1f, 0f),
                new ExtrusionProfilePoint(1f, 0f)
            };
            DirtyMesh();
        }

        /// <summary>
        /// In play mode several changes in one frame cause a single rebuild in Update; in edit mode
        /// each call builds at once.
        /// </summary>
        public void DirtyMesh() {
            _meshDirty = true;
            if (!Application.isPlaying) BuildMesh();
        }

        void Start() {
            if(rebuildOnAwake)
                DirtyMesh();
        }

        void Update() {
            if(_meshDirty)
                BuildMesh();
        }

        /// <summary>
        /// Empties the cache so the next HasProfileModifier access queries the components again.
        /// </summary>
        public void DirtyProfileModifiers() {
            _profileModifiers.Clear();
        }

        public void DirtyPathModifiers() {
            _pathModifiers.Clear();
        }

        /// <summary>
        /// Clears `destination`, then adds `create(item)` for each source item in order.
        /// </summary>
        private static void Copy<T>(List<T> source, List<T> destination, Func<T, T> create) {
            destination.Clear();
            for(int i = 0, c = source.Count; i < c; i++)
                destination.Add(create(source[i]));
        }

        /// <summary>
        /// Each build-list entry comes from the copy constructor, not the serialized instance,
        /// before modifiers act on the list.
        /// </summary>
        private ExtrusionPathPoint Copy(ExtrusionPathPoint original) { 
            return new ExtrusionPathPoint(original); 
        }

        /// <summary>
        /// The result is the builder's output or the serialized copy, then each cached modifier in
        /// turn edits the list left by the previous one.
        /// </summary>
        public void GetBuildPath(List<ExtrusionPathPoint> path) {
            path.Clear();
            if(HasPathBuilder) {
                IPathBuilder builder = GetComponent<IPathBuilder>();
                builder.BuildPath(this.closedPath, path);
            } else {
                Copy(_path, path, Copy);
            }

            if(HasPathModifier) {
                for(int i = 0; i < _pathModifiers.Count; i++) {
                    if(_pathModifiers[i] != null) {
                        _pathModifiers[i].ModifyPath(this.closedPath, path);
                    } else DirtyPathModifiers();
                }
            }
        }

        private ExtrusionProfilePoint Copy(ExtrusionProfilePoint original) { 
            return new ExtrusionProfilePoint(original); 
        }

        /// <summary>
        /// Same flow as GetBuildPath, using IProfileBuilder and IProfileModifier.
        /// </summary>
        public void GetBuildProfile(List<ExtrusionProfilePoint> profile) {
            profile.Clear();
            if(HasProfileBuilder) {
                IProfileBuilder builder = GetComponent<IProfileBuilder>();
                builder.BuildProfile(closedProfile, profile);
            } else {
                Copy(_profile, profile, Copy);
            }

            if(HasProfileModifier) {
                for(int i = 0; i < _profileModifiers.Count; i++) {
                    if(_profileModifiers[i] != null) {
                        _profileModifiers[i].ModifyProfile(closedProfile, profile);
                    } else DirtyProfileModifiers();
                }
            } else if(closedProfile) {
                // Without modifiers, a closed profile gets the first serialized point appended.
                // BuildMesh then overwrites that last entry with `profile[0]`.
                profile.Add(_profile[0]);
            }
        }

        public override void BuildMesh() {
            // Returns without building when the component is disabled or its scene is not valid.
            if(!enabled || !gameObject.scene.IsValid()) return;

            // The flag is cleared before ValidateMesh, so a failed validation is not retried every
            // frame until DirtyMesh runs again.
            _meshDirty = false;
            MeshFilter mf = GetComponent<MeshFilter>();
            
            if(!ValidateMesh()) return;
            _mesh.Clear();

            // Pooled lists, released on both the early-return path and the normal path.
            List<ExtrusionPathPoint> path = ListPool<ExtrusionPathPoint>.Get();
            this.GetBuildPath(path);
            List<ExtrusionProfilePoint> profile = ListPool<ExtrusionProfilePoint>.Get();
            this.GetBuildProfile(profile);

            // With fewer than two path or profile points the mesh stays cleared, no event is
            // raised and the filter is not reassigned.
            if(path == null || path.Count < 2 || profile == null || profile.Count < 2) {
                ListPool<ExtrusionPathPoint>.Release(path);    
                ListPool<ExtrusionProfilePoint>.Release(profile);
                return;
            }
            // A raw serialized path is closed by appending its first point, so a 4-point square
            // gives 5 rings. A path from a builder or modifier is assumed to end with a closing
            // point, which is overwritten with the first.
            if(closedPath && !HasPathBuilder && !HasPathModifier)
                path.Add(path[0]);
            else if(closedPath) 
                path[path.Count - 1] = path[0];
            if(closedProfile) 
                profile[profile.Count - 1] = profile[0];

            Vector3[] PATH_POINTS = PathPoints(path).ToArray();
            Color[] PATH_COLORS = PathColor(path).ToArray();
            Vector3[] PATH_SCALES = PathScale(path).ToArray();
            Vector3[] PROFILE = ProfilePoints(profile).ToArray();

            // Vertices are stored ring by ring, at index `ei * ringLength + ri`. For example, 3
            // rings of 4 points give 12 vertices.
            int extrusionLength = PATH_POINTS.Length;        // vertical count (rings)
            int ringLength = profile.Count; // horizontal count (stuff per ring)
            int m1Ring = ringLength - 1;

            Vector3[] vertices = new Vector3[extrusionLength * ringLength];
            Color[] colors = new Color[extrusionLength * ringLength];
            Vector2[] uvs = new Vector2[extrusionLength * ringLength];
            Vector4[] tangents = new Vector4[extrusionLength * ringLength];
            // Two triangles per quad: 3 rings × 4 points gives 6 × 2 × 3 = 36 indices.
            int[] faces = new int[3 * 2 * (extrusionLength - 1) * m1Ring];

            // Tangents

            Vector3 normal;
            // Reference up axis for the ring frame. OrthoNormalize rewrites it each ring and it
            // carries into the next, so the frame follows the path.
            Vector3 right = Vector3.up;
            Vector3 binorm, tang;
            bool firstTangent = false;
            // Grid steps: 5 rings give v = 0.25, and 3 profile points give u = 0.5.
            float v = 1f / (PATH_POINTS.Length - 1), u = 1f / (ringLength - 1);
            float y;
            int i;

            List<Vector2> profilePoints;
            List<Color> profileColors;

            // Determine profile UV scale
            float profileLength = 0f;
            // Below, `ringLengths[ei - 1] / profileLength` is added at each ring to advance the
            // path-direction UV coordinate.
            float[] ringLengths = RetroPolyLineUtility.Lengths(out profileLength, PATH_POINTS);

            // Determine the relative lengths of the inscribed profile sides
            float currentRingLength = 0f;
            float currentPathLength = 0f;
            // A leading 0 is inserted, then each entry is divided by the total and added to the
            // previous one. Entries [1, 3] with total 4 become [0, 0.25, 1.0], giving U per
            // profile point.
            List<float> uValues = new List<float>(RetroPolyLineUtility.Lengths(out currentRingLength, PROFILE));
            uValues.Insert(0, 0f);
            for(int uI = 1; uI < uValues.Count; uI++) {
                uValues[uI] /= currentRingLength;
                uValues[uI] += uValues[uI - 1];
            }

            // There has to be at least two rings to create something
            if(extrusionLength > 1) {

                // Iterate the rings
                for(int ei = 0; ei < extrusionLength; ei++) {

                    // Compute normal
                    if(ei == 0) {
                        // The last point of a closed path repeats the first, so the incoming
                        // segment for ring 0 starts at the second-to-last point. Lerp at 0.5
                        // averages the two segments.
                        if(closedPath)
                            normal = Vector3.Lerp(PATH_POINTS[ei + 1] - PATH_POINTS[ei], PATH_POINTS[ei] - PATH_POINTS[PATH_POINTS.Length - 2], 0.5f);
                        else
                            normal = PATH_POINTS[ei + 1] - PATH_POINTS[ei];
                    } else if(ei + 1 >= extrusionLength) {
                        if(closedPath) {
                            // Mirrors ring 0's normal using `PATH_POINTS[1]`, and resets `right`
                            // to up before the frame is rebuilt.
                            normal = Vector3.Lerp(PATH_POINTS[1] - PATH_POINTS[ei], PATH_POINTS[ei] - PATH_POINTS[ei - 1], 0.5f);
                            right = Vector3.up;
                        } else
                            normal = PATH_POINTS[ei] - PATH_POINTS[ei - 1];
                    } else {
                        normal = ((PATH_POINTS[ei + 1] - PATH_POINTS[ei]) + (PATH_POINTS[ei] - PATH_POINTS[ei - 1])) * 0.5f;
                    }

                    // Only the first ring checks whether the direction lies near `right`. For a
                    // path heading straight down, |dot(normal, up)| = 1 > 0.8, so `right` becomes
                    // Vector3.right, whose dot with the normal is 0.
                    if(!firstTangent) {
                        normal.Normalize();
                        if(Mathf.Abs(Vector3.Dot(normal, right)) > 0.8f) {
                            if(Mathf.Abs(Vector3.Dot(normal, Vector3.right)) < 0.8f)
                                right = Vector3.right;
                            else
                                right = Vector3.forward;
                        }
                        firstTangent = true;
                    }
                    
                    binorm = Vector3.Cross(normal, right);
                    binorm.Normalize();

                    // Leaves `normal`, `binorm` and `right` mutually perpendicular unit vectors,
                    // with `right` carried to the next ring.
                    Vector3.OrthoNormalize(ref normal, ref binorm, ref right);

                    var R = new Vector3(PATH_POINTS[ei].x, PATH_POINTS[ei].y, PATH_POINTS[ei].z);

                    // Profile positions are taken as Vector2, so the implicit conversion in
                    // Vector3.Scale gives z = 0. Every offset therefore lies in the ring plane.
                    profilePoints = profile.ConvertAll(delegate(ExtrusionProfilePoint pt) { return pt.position; });
                    profileColors = profile.ConvertAll(delegate(ExtrusionProfilePoint pt) { return pt.color; });

                    i = ei * ringLength;
                    // Ring 0 has path coordinate 0; each later ring adds either the grid step or
                    // its segment share.
                    if(ei > 0) {
                        if(this.uvsAsGrid) {
                            currentPathLength += v;
                        } else {
                            currentPathLength += ringLengths[ei - 1] / profileLength;
                        }
                    }

                    for(int ri = 0; ri < ringLength; ri++) {
                        if(ri >= profilePoints.Count)
                            Debug.Log(string.Format("Knot overwrite {0} >= {1}", ri, profilePoints.Count));
                        if(i + ri >= vertices.Length)
                            Debug.Log(string.Format("Vert overwrite {0} >= {1}", (i + ri), vertices.Length));
                        // On a closed path the last ring copies ring 0's positions, so the seam
                        // vertices coincide exactly.
                        if(closedPath && ei == extrusionLength - 1) {
                            vertices[i + ri] = vertices[ri];
                        } else {
                            // Each vertex equals the path point plus the scaled x times `binorm`
                            // plus the scaled y times `right`.
                            vertices[i + ri] = R + ProjectVector(Vector3.Scale(profilePoints[ri], PATH_SCALES[ei]), binorm, right, normal);
                        }

                        if(!uvsAsGrid) {
                            y = uValues[ri];
                        } else {
                            y = u * ri;
                        }

                        // uvSwap puts the path coordinate on U and the profile coordinate on V.
                        // With fitUVs off, the ratio stretches the path axis only.
                        if(uvSwap) {
                            uvs[i + ri] = new Vector2(currentPathLength * uvScale.x, y * uvScale.y);
                            if(!fitUVs)
                                uvs[i + ri].x *= (profileLength / currentRingLength);
                            uvs[i + ri] += uvOffset;
                        } else {
                            uvs[i + ri] = new Vector2(y * uvScale.x, currentPathLength * uvScale.y);
                            if(!fitUVs)
                                uvs[i + ri].y *= (profileLength / currentRingLength);
                            uvs[i + ri] += uvOffset;
                        }

                        tangents[i + ri] = new Vector4(0f, 0f, 0f, 1f);
                        // A componentwise product of path color, profile color and the component's
                        // color.
                        colors[i + ri] = (PATH_COLORS[ei] * profileColors[ri] * color);
                    }

                    // Link vertices into faces
                    i = ei * 6 * m1Ring;

                    if(ei + 1 < extrusionLength) {
                        for(int ri = 0; ri < m1Ring; ri++) {
                            faces[i + ri * 6 + 0] = ei * ringLength + ri;
                            faces[i + ri * 6 + 1] = (ei + 1) * ringLength + ri;
                            faces[i + ri * 6 + 2] = (ei + 1) * ringLength + ri + 1;

                            faces[i + ri * 6 + 3] = (ei + 1) * ringLength + ri + 1;
                            faces[i + ri * 6 + 4] = ei * ringLength + ri + 1;
                            faces[i + ri * 6 + 5] = ei * ringLength + ri;
                        }
                    }
                }

                // Open path with a closed profile: caps come from MeshFunctions.Triangles over the
                // first ring (start 0) and the last ring (start `vertices.Length - ringLength`).
                if(!closedPath && closedProfile) {
                    if(capPathStart || capPathEnd) {
                        var capFaces = new List<int>(ringLength);
                        var allFaces = new List<int>(faces);

                        if(capPathStart) {
                            //Make face for start cap
                            MeshFunctions.Triangles(vertices, 0, ringLength - 1, 1, ctr: 0, faces: capFaces);
                            capFaces.Reverse(); //cleaner normals for open start face
                            allFaces.AddRange(capFaces);
                        }

                        if(capPathEnd) {
                            //Make face for end cap
                            int _endIdx = vertices.Length - ringLength;
                            MeshFunctions.Triangles(vertices, _endIdx, ringLength - 1, 1, ctr: _endIdx, faces: capFaces);
                            allFaces.AddRange(capFaces);
                        }

                        // Cap triangles follow the side faces in the final index array.
                        faces = allFaces.ToArray();
                    }
                }

                // Closed path with an open profile: caps run over the first profile column (start
                // 0) and the last column (start `ringLength - 1`), passing ringLength as the
                // stride.
                if(!closedProfile && closedPath) {
                    if(capProfileStart || capProfileEnd) {
                        var capFaces = new List<int>(ringLength);
                        var allFaces = new List<int>(faces);

                        if(capProfileStart) {
                            //Make face for start cap
                            MeshFunctions.Triangles(vertices, 0, vertices.Length - ringLength, ringLength, ctr: 0, faces: capFaces);
                            capFaces.Reverse(); //cleaner normals for open start face
                            allFaces.AddRange(capFaces);
                        }

                        if(capProfileEnd) {
                            //Make face for end cap
                            int _endIdx = ringLength - 1;
                            MeshFunctions.Triangles(vertices, _endIdx, vertices.Length - ringLength, ringLength, ctr: _endIdx, faces: capFaces);
                            capFaces.Reverse(); //cleaner normals for closed end face
                            allFaces.AddRange(capFaces);
                        }

                        faces = allFaces.ToArray();
                    }
                }

                // Create meshes from these arrays
                this._mesh.vertices = vertices;
                this._mesh.uv = uvs;
                this._mesh.colors = colors;
                this._mesh.triangles = faces;

                // Order matters: welding edits the recalculated normals, and SolveTangents reads
                // those normals together with the UVs.
                this._mesh.RecalculateNormals();
                if(weldNormals > 0f) {
                    WeldNormals(this._mesh, weldNormals);
                }
                SolveTangents(this._mesh);
                this._mesh.RecalculateBounds();
            }

            // Listeners see the finished `_mesh` before it is assigned to the MeshFilter.
            OnMeshBuilt(_mesh);
            onExtrusionBuilt?.Invoke();
            mf.mesh = _mesh;//Set the mesh
            ListPool<ExtrusionPathPoint>.Release(path);
            ListPool<ExtrusionProfilePoint>.Release(profile);
        }

        void UpdateColor() {
            // Rebuilds the whole mesh, since colors are baked per vertex.
            BuildMesh();
        }

        /// <summary>
        /// Maps local coordinates onto the given basis, so (2,3,0) becomes 2·right + 3·up.
        /// </summary>
        public static Vector3 ProjectVector(Vector3 point, Vector3 right, Vector3 up, Vector3 forward) {
            return point.x * right + point.y * up + point.z * forward;
        }

        /// <summary>
        /// Pairwise O(n²) search. A vertex closer than 0.0001 to an unvisited vertex i, with a
        /// normal within the angle of i's normal, joins i's group. Each group of two or more gets
        /// its averaged, normalized normal. On a closed ring's seam this smooths the duplicates,
        /// while corners sharper than the threshold keep separate normals.
        /// </summary>
        public static void WeldNormals(Mesh mesh, float angleThreshold) {
            Vector3[] _verts = mesh.vertices;
            Vector3[] _nrms = mesh.normals;

            BitArray visited = new BitArray(_verts.Length, false);
            List<int> located = ListPool<int>.Get();

            Vector3 v;
            float threshold = Mathf.Cos(angleThreshold * Mathf.Deg2Rad);

            for(int i = 0; i < _verts.Length; i++) {
                if(visited[i]) continue;

                located.Clear();

                visited[i] = true;
                located.Add(i);
                v = _nrms[i];

                for(int j = i + 1; j < _verts.Length; j++) {
                    if(visited[j])
                        continue;

                    // Compared against the group's first normal, `_nrms[i]`, not the running sum
                    // `v`.
                    if(Vector3.Distance(_verts[i], _verts[j]) < 0.0001f && Vector3.Dot(_nrms[i], _nrms[j]) >= threshold) {
                        visited[j] = true;
                        located.Add(j);
                        v += _nrms[j];
                    }
                }

                if(located.Count > 1) {
                    // Dividing before Normalize does not change the direction; only the normalized
                    // result is stored.
                    v = v / located.Count;
                    v.Normalize();

                    for(int p = 0; p < located.Count; p++)
                        _nrms[located[p]] = v;
                }
            }

            ListPool<int>.Release(located);
            mesh.normals = _nrms;
        }

        /// <summary>
        /// Sums per-triangle UV-space directions for each vertex, then makes each sum perpendicular
        /// to the vertex normal and stores the handedness in w.
        /// </summary>
        public static void SolveTangents(Mesh mesh) {

            Vector3[] _verts = mesh.vertices;
            Vector3[] _nrms = mesh.normals;
            Vector2[] _uvs = mesh.uv;
            int[] _triangles = mesh.triangles;

            Vector4[] _tangents = new Vector4[_verts.Length];
            Vector3[] tan1 = new Vector3[_verts.Length];
            Vector3[] tan2 = new Vector3[_verts.Length];

            for(int i = 0; i < _triangles.Length; i += 3) {
                int i1 = _triangles[i];
                int i2 = _triangles[i + 1];
                int i3 = _triangles[i + 2];

                Vector3 v1 = _verts[i1];
                Vector3 v2 = _verts[i2];
                Vector3 v3 = _verts[i3];

                Vector2 w1 = _uvs[i1];
                Vector2 w2 = _uvs[i2];
                Vector2 w3 = _uvs[i3];

                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;

                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                // `r` inverts the UV determinant. When a triangle's UV deltas are collinear the
                // determinant is 0 and `r` becomes infinite.
                float r = 1.0f / (s1 * t2 - s2 * t1);
                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;
            }

            for(int i = 0; i < _verts.Length; ++i) {
                Vector3 n = _nrms[i];
                Vector3 t = tan1[i];
                // Normalizes `n` and makes `t` a unit vector perpendicular to it.
                Vector3.OrthoNormalize(ref n, ref t);
                _tangents[i] = t;

                // w is -1 when n × t opposes the accumulated bitangent, as with mirrored UVs, and
                // 1 otherwise.
                int w = Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0f ? -1 : 1;
                _tangents[i].w = w;
            }

            mesh.tangents = _tangents;
        }

    }
}
