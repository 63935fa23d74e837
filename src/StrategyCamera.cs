/*
 * Orbits a camera around a ground focal point at a fixed rotation and tilt, at a zoom distance
 * from it, for strategy-style panning and zooming. Update only gathers scroll input and the
 * middle-button press; FixedUpdate consumes them. Each FixedUpdate either snaps toward a target
 * set by JumpTo or runs regular movement, which turns zoom, keyboard, drag and window-edge input
 * into a new target focal point and smooths the actual focal point toward it. The focal point is
 * then optionally clamped so the visible ground stays inside the map bounds, and ApplyFocalPoint
 * writes the transform. Awake registers the component with Initializer under the GameCamera order,
 * and pan deltas are reported through onPanned.
 */
using UnityEngine;
using Retro;
using UnityEngine.Events;

[System.Serializable]
public class MoveEvent : UnityEvent<Vector3> { }

[RequireComponent(typeof(Camera))]
public class StrategyCamera : MonoBehaviour, IInitializable
{
    [SerializeField]
    private PanSettings _panSettings;
    [SerializeField]
    private ZoomSettings _zoomSettings;

    /// <summary>
    /// Returns 0 at zoomMax and 1 at zoomMin; with min 5, max 100 and a distance of 52.5,
    /// InverseLerp gives 0.5, so the result is 0.5.
    /// </summary>
    public float ProportionZoomed
    {
        get { return 1.0f - Mathf.InverseLerp(_zoomSettings.zoomMin, _zoomSettings.zoomMax, _distanceToFocalPoint); }
    }

    public bool IsSnapping
    {
        get { return _snapping; }
    }

    public Camera Camera
    {
        get { return _camera; }
    }

    public Vector3 TargetFocalPoint
    {
        get { return _targetFocalPoint; }
    }

    /// <summary>
    /// Recovers the focal point from the transform, so it matches _focalPoint only after
    /// ApplyFocalPoint has run with the current angles and distance.
    /// </summary>
    public Vector3 FocalTargetPoint
    {
        get
        {
            return transform.position - FocalPointOffset;
        }
    }

    /// <summary>
    /// Spherical offset: tilt lifts the camera above the ground, rotation turns it around Y. With
    /// the defaults of -π and 0.9 it is about (0, 0.783, -0.622) times the distance, so the camera
    /// sits above and behind on -z, looking toward +z.
    /// </summary>
    Vector3 FocalPointOffset
    {
        get
        {
            return new Vector3(Mathf.Sin(_rotationAngle) * Mathf.Cos(_tiltAngle), Mathf.Sin(_tiltAngle), Mathf.Cos(_rotationAngle) * Mathf.Cos(_tiltAngle)) * _distanceToFocalPoint;
        }
    }

    void Awake()
    {
        _camera = GetComponent<Camera>();
        // Forces edge scrolling on, whatever the inspector value.
        _panSettings.allowWindowEdgeScrolling = true;

        Initializer.Register(this, InitializerOrder.GameCamera);
    }

    public void Initialize()
    {
        // Setting current and target together starts fully zoomed out with no zoom animation.
        _targetDistanceToFocalPoint = _distanceToFocalPoint = _zoomSettings.zoomMax;

        Headquarters headquarters = SingletonBehaviour<PlayerManager>.Instance.HumanPlayer.GetStructureBehaviour<Headquarters>();
        if (headquarters != null)
            JumpTo(headquarters.transform.position);
    }

    /// <summary>
    /// Sets snapping, so FixedUpdate moves the camera with SnappingMovement until it arrives or a
    /// right or middle button is held.
    /// </summary>
    public void JumpTo(Vector3 targetfocalPoint)
    {
        _snapping = true;
        _targetFocalPoint = targetfocalPoint;
    }

    /// <summary>
    /// Leaves the move to RegularMovement's SmoothDamp, which eases toward the new target.
    /// </summary>
    public void PanTo(Vector3 targetfocalPoint)
    {
        _snapping = false;
        _targetFocalPoint = targetfocalPoint;
    }

    void RegularMovement()
    {
        Vector3 delta = Vector3.zero;

        // Allow zoom by scrolling
        if (_zoomSettings.allowZooming)
        {
            // The scroll summed since the last step is clamped to ±1 and scaled; scroll 0.1 at
            // zoomSpeed 300 pulls the target 30 units closer, then clamps it to [zoomMin,
            // zoomMax].
            float delt = Mathf.Clamp(_scrollDelta, -1.0f, 1.0f) * _zoomSettings.zoomSpeed;

            // Positive delt lowers the distance, while shrinking distance gives negative velocity,
            // so equal signs mean the input opposes the current zoom motion; the velocity is
            // dropped before the next SmoothDamp.
            if (delt != 0.0f && Mathf.Sign(delt) == Mathf.Sign(_zoomVelocity))
                _zoomVelocity = 0.0f;

            _targetDistanceToFocalPoint -= delt;
            _targetDistanceToFocalPoint = Mathf.Clamp(_targetDistanceToFocalPoint, _zoomSettings.zoomMin, _zoomSettings.zoomMax);
        }

        // Zooming Dampening
        if (_zoomSettings.smoothDampSpeed > 0.0f)
        {
            _distanceToFocalPoint = Mathf.SmoothDamp(_distanceToFocalPoint, _targetDistanceToFocalPoint, ref _zoomVelocity, _zoomSettings.smoothDampSpeed);
        }
        else
            _distanceToFocalPoint = _targetDistanceToFocalPoint;

        // Allow movement over keyboard
        if (_panSettings.allowArrowKeyPanning && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
        {
            // Skipped while a UI element holds selection. Offsets are viewport fractions, and the
            // translation is the source minus the destination, so the signs are inverted: Left
            // moves the view left and Up moves it forward.
            Vector3 delt = Vector3.zero;
            
            if (Input.GetKey(KeyCode.LeftArrow))
                delt.x += _panSettings.keyboardPanSpeed * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.RightArrow))
                delt.x -= _panSettings.keyboardPanSpeed * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.UpArrow))
                delt.y -= _panSettings.keyboardPanSpeed * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.DownArrow))
                delt.y += _panSettings.keyboardPanSpeed * Time.unscaledDeltaTime;

            delta += CalculateTranslationFromViewportSpace(delt);
        }

        // Allow movement over WASD @HACK to not get in conflict with command panels
        if (_panSettings.allowWASDPanning && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null &&
            !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.LeftControl))
        {
            // Also skipped while LeftShift or LeftControl is held, so those key combinations don't
            // pan.
            Vector3 delt = Vector3.zero;

            if (Input.GetKey(KeyCode.A))
                delt.x += _panSettings.keyboardPanSpeed * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.D))
                delt.x -= _panSettings.keyboardPanSpeed * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.W))
                delt.y -= _panSettings.keyboardPanSpeed * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.S))
                delt.y += _panSettings.keyboardPanSpeed * Time.unscaledDeltaTime;

            delta += CalculateTranslationFromViewportSpace(delt);
        }

        // Allow mouse drag panning
        if (Input.GetMouseButton(2) && _panSettings.allowMouseDragPanning)
        {
            // True only on the first fixed step after the press, so the drag starts from the
            // current cursor and yields no jump. Edge panning stays off until the cursor returns
            // inside the margin.
            if (_middleMousePressed)
            {
                _lastMousePosition = Input.mousePosition;
                _allowEdgePanning = false;
            }

            // The ground point under the previous cursor minus the one under the current cursor,
            // so the ground follows the cursor.
            delta += CalculateTranslationFromScreenSpace(_lastMousePosition, Input.mousePosition);
            _lastMousePosition = Input.mousePosition;
        }
        else if (!Input.GetMouseButton(2))
        {
            float margin = _panSettings.windowEdgeMargin;

            if (Rect.MinMaxRect(margin, margin, Screen.width - margin, Screen.height - margin).Contains(Input.mousePosition))
                _allowEdgePanning = true;
        }

        // Allow panning with mouse at the window edges
        if (_allowEdgePanning && !Input.GetMouseButton(2) && _panSettings.allowWindowEdgeScrolling)
        {
            // Edge panning only counts while the cursor is within the window, allowing 1 pixel of
            // slack.
            if (Rect.MinMaxRect(-1.0f, -1.0f, Screen.width + 1.0f, Screen.height + 1.0f).Contains(Input.mousePosition))
            {
                float margin = _panSettings.windowEdgeMargin;
                Vector3 delt = Vector3.zero;

                if (!Rect.MinMaxRect(margin, margin, Screen.width - margin, Screen.height - margin).Contains(Input.mousePosition))
                {
                    // The ramp counts from entering the margin. With a grace time of 0.1, the
                    // factor stays 0 until 0.1 s and reaches 1 at 0.2 s; at 0.15 s the raw value
                    // is 0.5, which cubic in-out easing leaves at 0.5.
                    _panTime += Time.deltaTime;

                    float time = Mathf.Clamp01((_panTime - _panSettings.windowEdgeGraceTime) / _panSettings.windowEdgeGraceTime);

                    RetroEase.EaseCubicInOut(ref time);

                    if (time > 0.0f)
                    {
                        if (Input.mousePosition.x < margin)
                            delt.x += _panSettings.windowEdgeScrollSpeed * Time.unscaledDeltaTime * time;
                        if (Input.mousePosition.x >= Screen.width - margin)
                            delt.x -= _panSettings.windowEdgeScrollSpeed * Time.unscaledDeltaTime * time;
                        if (Input.mousePosition.y < margin)
                            delt.y += _panSettings.windowEdgeScrollSpeed * Time.unscaledDeltaTime * time;
                        if (Input.mousePosition.y > Screen.height - margin)
                            delt.y -= _panSettings.windowEdgeScrollSpeed * Time.unscaledDeltaTime * time;

                        delta += CalculateTranslationFromViewportSpace(delt);
                    }
                }
                else
                    _panTime = 0.0f;
            }
            else
                _panTime = 0.0f;
        }
        else
            _panTime = 0.0f;

        // Panning stays horizontal even when the raycast hit points differ in height.
        delta.y = 0.0f;

        // Deltas under about 0.03 units are discarded, not accumulated, and raise no event.
        if (delta.sqrMagnitude > 0.001f)
        {
            _targetFocalPoint += delta;

            if (onPanned != null)
                onPanned.Invoke(delta);
        }

        // LERP Dampening and update values
        if (_panSettings.lerpSpeed > 0)
        {
            // lerpSpeed 10 gives a smooth time of 0.1 s.
            _focalPoint = Vector3.SmoothDamp(_focalPoint, _targetFocalPoint, ref _cameraVelocity, 1.0f / _panSettings.lerpSpeed);
        }
        else
        {
            _focalPoint = _targetFocalPoint;
            _cameraVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Returns zero if the source ray misses the world or the destination ray misses the horizontal
    /// plane at the hit's height.
    /// </summary>
    Vector3 CalculateTranslationFromScreenSpace(Vector3 source, Vector3 destination)
    {
        Vector3 point;

        if (CellManager.Instance.GetRaycastPoint(out point, _camera.ScreenPointToRay(source)))
        {
            Plane plane = new Plane(Vector3.up, point);
            float clickDistance;
            Ray screenray = _camera.ScreenPointToRay(destination);
            
            if (plane.Raycast(screenray, out clickDistance))
                return point - screenray.GetPoint(clickDistance);
        }

        return Vector3.zero;
    }

    Vector3 CalculateTranslationFromViewportSpace(Vector3 delta)
    {
        // Maps viewport fractions to pixels around screen centre; delta.x 0.1 on a 1920-wide
        // screen moves from x 960 to x 1152.
        Vector3 from = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f);
        Vector3 to = new Vector3(Screen.width * (0.5f + delta.x), Screen.height * (0.5f + delta.y), 0.0f);

        return CalculateTranslationFromScreenSpace(from, to);
    }

    void ConstrainFocalPoint()
    {
        // The Rect lies in the XZ plane, with Rect y as world z. It is centred on the grid offset,
        // grown by the padding, and the left side grows by a further fixed amount.
        Rect worldBounds = new Rect(CellManager.Instance.WorldpaceMapDimensions * -0.5f + Scenario.Instance.GridOffset, CellManager.Instance.WorldpaceMapDimensions);
        worldBounds.yMax += _panSettings.boundryPaddingTop;
        worldBounds.xMin -= _panSettings.boundryPaddingLeft + 6.4951897f; // @HACK Half width of UI panel.
        worldBounds.yMin -= _panSettings.boundryPaddingBottom;
        worldBounds.xMax += _panSettings.boundryPaddingRight;

        Plane groundPlane = new Plane(Vector3.up, Vector3.zero);

        // Places the camera first so the viewport rays below see this step's movement.
        ApplyFocalPoint();

        Vector3 t, v, w;
        // Samples top-centre, bottom-left and bottom-right of the view on the y = 0 plane. If any
        // ray misses, as when looking above the horizon, no constraint is applied.
        if (!WorldPointFromPlane(out t, groundPlane, new Vector3(0.5f, 1.0f, 0)))
            return;
        if (!WorldPointFromPlane(out v, groundPlane, new Vector3(0, 0, 0)))
            return;
        if (!WorldPointFromPlane(out w, groundPlane, new Vector3(1.0f, 0, 0)))
            return;

        // Each value is positive by the distance the view overshoots that bound.
        float transY = t.z - worldBounds.yMax;
        float transMinX = worldBounds.xMin - v.x;
        float transMinZ = worldBounds.yMin - v.z;
        float transMaxX = w.x - worldBounds.xMax;

        // When the view overshoots top and bottom at once, it is centred between them and the
        // target is pinned to it.
        if(transY > 0.0f && transMinZ > 0.0f)
        {
            _focalPoint.z -= (transY - transMinZ) * 0.5f;
            _targetFocalPoint.z = _focalPoint.z;
        }
        else
        {
            if (transY > 0.0f)
            {
                _focalPoint.z -= transY;

                // The target is only pulled in when it lies beyond the corrected point, so targets
                // inside the bounds keep easing normally.
                if (_targetFocalPoint.z > _focalPoint.z)
                    _targetFocalPoint.z = _focalPoint.z;
            }

            if (transMinZ > 0.0f)
            {
                _focalPoint.z += transMinZ;

                if (_targetFocalPoint.z < _focalPoint.z)
                    _targetFocalPoint.z = _focalPoint.z;
            }
        }

        if (transMinX > 0.0f)
        {
            _focalPoint.x += transMinX;

            if (_targetFocalPoint.x < _focalPoint.x)
                _targetFocalPoint.x = _focalPoint.x;
        }

        if (transMaxX > 0.0f)
        {
            _focalPoint.x -= transMaxX;

            if (_targetFocalPoint.x > _focalPoint.x)
                _targetFocalPoint.x = _focalPoint.x;
        }
    }

    bool WorldPointFromPlane(out Vector3 worldPoint, Plane worldPlane, Vector3 viewportPoint)
    {
        float alpha;
        Ray ray = _camera.ViewportPointToRay(viewportPoint);

        if (worldPlane.Raycast(ray, out alpha))
        {
            worldPoint = ray.GetPoint(alpha);
            return true;
        }

        worldPoint = Vector3.zero;
        return false;
    }

    void SnappingMovement()
    {
        // The Lerp factor grows with distance. At distance 10, snapSpeed 5 and a 0.02 s step it
        // reaches 1, so the camera lands at once. Snapping ends once the pre-step distance is
        // under about 0.71 units.
        Vector3 delta = _focalPoint - _targetFocalPoint;

        _focalPoint = Vector3.Lerp(_focalPoint, _targetFocalPoint, Time.unscaledDeltaTime * _panSettings.snapSpeed * delta.magnitude);

        if (delta.sqrMagnitude < 0.5f)
            _snapping = false;
    }

    void Update()
    {
        // Summed here and cleared after a fixed step, because a frame may run zero or several
        // fixed steps and a button-down exists only for one frame.
        _scrollDelta += Input.GetAxis("Mouse ScrollWheel");
        if (Input.GetMouseButtonDown(2))
            _middleMousePressed = true;
    }

    void FixedUpdate()
    {
        // Nothing moves until both singletons exist.
        if (!CellManager.HasInstance || !Scenario.HasInstance)
            return;

        // Holding right or middle cancels a snap, so manual control takes over.
        if (Mouse.GetButton(Mouse.Button.Right) || Mouse.GetButton(Mouse.Button.Middle))
            _snapping = false;

        if (_snapping)
            SnappingMovement();
        else
            RegularMovement();   

        // Cleared after use so several fixed steps in one frame apply the scroll and the press
        // once.
        _scrollDelta = 0.0f;
        _middleMousePressed = false;

        // Restrain movement to visible world
        if (_panSettings.constrainToBoundary)
            ConstrainFocalPoint();

        ApplyFocalPoint();
    }

    void ApplyFocalPoint()
    {
        Vector3 focalPointOffset = new Vector3(Mathf.Sin(_rotationAngle) * Mathf.Cos(_tiltAngle), Mathf.Sin(_tiltAngle), Mathf.Cos(_rotationAngle) * Mathf.Cos(_tiltAngle)) * _distanceToFocalPoint;

        // Same offset formula as FocalPointOffset.
        transform.position = focalPointOffset + _focalPoint;
        transform.rotation = Quaternion.LookRotation(_focalPoint - transform.position, Vector3.up);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(_targetFocalPoint, 1.0f);
        Gizmos.DrawRay(_targetFocalPoint, Vector3.up * 10);
    }

    [System.Serializable]
    public class PanSettings
    {
        [Header("Boundaries")]
        public float boundryPaddingTop;
        public float boundryPaddingLeft;
        public float boundryPaddingBottom;
        public float boundryPaddingRight;

        [Header("Window Edge Scrolling")]
        public bool allowWindowEdgeScrolling = false;
        public bool allowMouseDragPanning = true;
        public bool allowWASDPanning = true;
        public bool allowArrowKeyPanning = true;
        public bool constrainToBoundary = true;
        /// <summary>
        /// Margin in pixels; the edge tests compare it directly with Input.mousePosition.
        /// </summary>
        public int windowEdgeMargin = 25;
        public float windowEdgeScrollSpeed = 1.0f;
        public float windowEdgeGraceTime = 0.1f;
        public float keyboardPanSpeed = 1.0f;
        public int lerpSpeed = 10;
        public int snapSpeed = 5;
    }

    [System.Serializable]
    public class ZoomSettings
    {
        public bool allowZooming = true;
        public int zoomSpeed = 300;
        public int zoomMin = 5;
        public int zoomMax = 100;
        public float smoothDampSpeed = 0.3f;
    }

    /// <summary>
    /// Angles are in radians and feed the sine and cosine in the offset formulas.
    /// </summary>
    float _rotationAngle = -Mathf.PI;
    float _tiltAngle = 0.9f;
    float _distanceToFocalPoint = 140;
    float _targetDistanceToFocalPoint = 140;

    bool _snapping;
    Vector3 _focalPoint;
    Vector3 _targetFocalPoint;
    float _zoomVelocity;
    Vector3 _cameraVelocity;

    Vector3 _lastMousePosition;
    bool _allowEdgePanning = false;
    float _panTime = 0;
    float _scrollDelta = 0.0f;
    bool _middleMousePressed = false;

    Camera _camera;

    public MoveEvent onPanned;
}
