/*
 * Builds one UI element per scenario objective under this transform. It refreshes them whenever
 * the scenario reports that its objectives changed. Setup runs through the Initializer, registered
 * in Awake, so elements exist only after Initialize. The listener is removed on destroy only if
 * the scenario still exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectiveDisplay : MonoBehaviour, IInitializable
{
    [SerializeField]
    private ObjectiveElement _objectiveElementPrefab;

    private List<ObjectiveElement> _objectiveElements = new List<ObjectiveElement>();

    private void Awake()
    {
        Initializer.Register(this, InitializerOrder.TempDefault);
    }

    public void Initialize()
    {
        Scenario.Instance.onScenarioObjectivesChanged.AddListener(UpdateObjectives);
        InitializeObjectives(Scenario.Instance.ScenarioObjectives);
    }

    private void OnEnable()
    {
        // If this runs before Initialize has built the elements, the list is empty and nothing is
        // refreshed.
        UpdateObjectives();
    }

    void OnDestroy()
    {
        if (Scenario.HasInstance)
        {
            Scenario.Instance.onScenarioObjectivesChanged.RemoveListener(UpdateObjectives);
        }
    }

    private void InitializeObjectives(IList<ScenarioObjective> scenarioObjectives)
    {
        // Elements are only ever added, so each call to Initialize creates a further set.
        for (int i = 0; i < scenarioObjectives.Count; ++i)
        {
            ObjectiveElement element = Instantiate(_objectiveElementPrefab);
            _objectiveElements.Add(element);
            // The local transform is reset after parenting, so each element starts at the parent's
            // origin with unit scale and no rotation.
            element.transform.SetParent(transform);
            element.transform.localPosition = Vector3.zero;
            element.transform.localScale = Vector3.one;
            element.transform.localRotation = Quaternion.identity;
            element.Populate(scenarioObjectives[i]);
        }
    }

    private void UpdateObjectives()
    {
        for (int i = 0; i < _objectiveElements.Count; ++i)
        {
            _objectiveElements[i].UpdateObjective();
        }
    }
}
