using UnityEngine;

/// <summary>
/// Base class for default <see cref="IDetectionSource"/> implementations.
/// </summary>
public abstract class DetectionSourceBehaviour : MonoBehaviour, IDetectionSource, IInitializable
{
    [SerializeField]
    protected DetectionType _detectionType = default;

    [SerializeField]
    protected PlayerType _detectingPlayerType = default;

    /// <inheritdoc />
    public DetectionType DetectionType => _detectionType;

    /// <inheritdoc />
    public PlayerType DetectingPlayerType => _detectingPlayerType;

    protected Detectable _detectable;

    /// <summary>
    /// Gets Detectable property.
    /// </summary>
    public Detectable Detectable => _detectable;

    private bool _isInitialized;

    private void Awake()
    {
        Initializer.Register(this, InitializerOrder.Detection);
        _detectable = GetComponent<Detectable>();
    }

    /// <inheritdoc />
    public virtual void Initialize()
    {
        _isInitialized = true;
        if (gameObject.activeInHierarchy)
        {
            AddSelfToDetectable();
        }
    }

    /// <inheritdoc />
    public void Setup(DetectionType detectionType, PlayerType detectingPlayerType)
    {
        _detectionType = detectionType;
        _detectingPlayerType = detectingPlayerType;
    }

    protected void OnEnable()
    {
        AddSelfToDetectable();
    }

    protected void OnDisable()
    {
        RemoveSelfFromDetectable();
    }

    /// <summary>
    /// Adds this behaviour as a detection source to the cell's detectable.
    /// </summary>
    protected void AddSelfToDetectable()
    {
        if (_isInitialized && _detectable != null)
        {
            _detectable.AddDetectionSource(this, false);
        }
    }

    /// <summary>
    /// Removes this behaviour as a detection source from the cell's detectable.
    /// </summary>
    protected void RemoveSelfFromDetectable()
    {
        if (_isInitialized && _detectable != null)
        {
            _detectable.RemoveDetectionSource(this, false);
        }
    }

    string IDetectionSource.name => name;
}
