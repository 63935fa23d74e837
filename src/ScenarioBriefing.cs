/*
 * Unity component that stores a description and an objective summary, edited as multiline
 * Inspector text and exposed to code only for reading.
 */
using UnityEngine;

public class ScenarioBriefing: MonoBehaviour
{
    [SerializeField]
    [Multiline]
    private string _description;
    [SerializeField]
    [Multiline]
    private string _objectiveSummary;

    public string Description { get { return _description; } }

    public string ObjectiveSummary { get { return _objectiveSummary; } }
}
