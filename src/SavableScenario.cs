/*
 * Holds a serializable list of objective snapshots; Add appends one entry copying an objective's
 * key, visibility and status, but not its title or show-on key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SavableScenario
{
	public List<ScenarioObjectiveSavable> objectives = new List<ScenarioObjectiveSavable>();

	public void Add(ScenarioObjective scenarioObjective)
	{
		objectives.Add(new ScenarioObjectiveSavable
		{
			key = scenarioObjective.Key,
			visible = scenarioObjective.IsVisible,
			scenarioStatus = scenarioObjective.ScenarioStatus
		});
	}

	[Serializable]
	public class ScenarioObjectiveSavable
	{
		public string key;
		public bool visible;
		public ScenarioStatus scenarioStatus;
	}
}
