/*
 * Holds one campaign level's designer-set data: its text fields, opposing forces, scene reference,
 * encounter coordinate and tutorial flag. All of it is exposed through get-only properties.
 */
using UnityEngine;
using System.Collections.ObjectModel;

[CreateAssetMenu(menuName = "Insurgency/CampaignLevelData")]
public class LevelData : ScriptableObject
{
    [SerializeField]
    string _title;
    public string Title { get { return _title; } }

    [SerializeField]
    string _subtitle;
    public string Subtitle { get { return _subtitle; } }

    [SerializeField]
    [TextArea]
    string _description;
    public string Description { get { return _description; } }

    [SerializeField]
    [TextArea]
    string _missionBriefing;
    public string MissionBriefing { get { return _missionBriefing; } }

    [SerializeField]
    [TextArea]
    string _objectiveSummary;
    public string ObjectiveSummary { get { return _objectiveSummary; } }

    [SerializeField]
    OpposingForceData[] _opposingForces;
    /// <summary>
    /// Returns the forces through a read-only collection, so callers cannot assign entries through
    /// this property.
    /// </summary>
    public ReadOnlyCollection<OpposingForceData> OpposingForces { get { return _opposingForces.AsReadOnly(); } }

    [SerializeField]
    SceneReference _sceneReference;
    public SceneReference SceneReference { get { return _sceneReference; } }

    [SerializeField]
    Vector2 _encounterCoordinate = new Vector2(0.5f, 0.5f);
    public Vector2 EncounterCoordinate { get { return _encounterCoordinate; } }

    [SerializeField]
    bool _isTutorial;
    public bool IsTutorial { get { return _isTutorial; } }
}
