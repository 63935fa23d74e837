using UnityEngine;

public class DetectedVolumeModifier : MonoBehaviour, ISoundFactoryVolumeModifier, ISpawnable {
    public float Volume { get { return _volume; } set { _volume = value; } }


    private Detectable              _detectable;
    private SoundFactoryInstance    _instance;
    private bool                    _initialized;

    private bool                    _detected;
    private float                   _volume;

    public void OnSpawn() {
        if (_initialized == false) {
            Volume          = 1f;
        }
        _instance.MarkVolumeModifiersChanged();
    }
    public void OnRecycle() {
        _initialized        = false;
    }

    private void Awake() {
        _instance = GetComponent<SoundFactoryInstance>();
        _initialized = false;
    }
    private void Start() {
        if (_initialized == false) {
            Volume              = 1f;
            
        }
        _instance.MarkVolumeModifiersChanged();
    }

    public float ModifyVolume(ref float volume) {
        volume = volume * Volume;
        return volume;
    }

    public void SetDetectable(Detectable detectable) {
        if (_detectable != null) {
            _detectable.onBecameDetected      -= HandleBecameDetected;
            _detectable.onBecameUndetected    -= HandleBecameUndetected;
        }
        _detectable = detectable;
        if (_detectable != null) {
            _detectable.onBecameDetected      += HandleBecameDetected;
            _detectable.onBecameUndetected    += HandleBecameUndetected;

            UpdateDetection();

            if (_initialized == false) {
                Volume = _detected ? 1f : 0f;
                _instance.MarkVolumeModifiersChanged();
                _initialized = true;
            }
        }
    }

    private void HandleBecameUndetected() {
        UpdateDetection();
    }
    private void HandleBecameDetected(IDetectionSource source) {
        UpdateDetection();
    }
    private void UpdateDetection() {
        if (SingletonBehaviour<PlayerManager>.HasInstance) {
            _detected = _detectable == null || _detectable.IsDetectedBy(SingletonBehaviour<PlayerManager>.Instance.HumanPlayer) || _detectable.CellObject != null && _detectable.CellObject.PlayerType == PlayerType.Human;
            _instance.MarkVolumeModifiersChanged();
        }
    }

    private void Update() {
        if (_initialized == true) {
            if (_detected == true && Volume != 1f) {
                Volume = Mathf.MoveTowards(Volume, 1f, (Time.deltaTime / 0.1f));
                _instance.MarkVolumeModifiersChanged();
            }
            else if (_detected == false && Volume != 0f) {
                Volume = Mathf.MoveTowards(Volume, 0f, (Time.deltaTime / 0.1f));
                _instance.MarkVolumeModifiersChanged();
            }
        }
    }
}
