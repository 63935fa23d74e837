// Prints what a player would read after each turn: points, hearts and minds, objectives, the units and structures on the map, and what the game logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Example
{
    public static class Summary
    {
        static readonly List<string> s_logged = new List<string>();
        static readonly HashSet<object> s_shownEvents = new HashSet<object>();

        /// <summary>Collects what the game logs (Application.logMessageReceived) from now on.</summary>
        public static void Listen()
        {
            Application.logMessageReceived += (condition, stackTrace, type) =>
                s_logged.Add(type == LogType.Log ? condition : type + ": " + condition);
        }

        public static void Print(string title)
        {
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            Write("=== " + title + ": turn " + human.CurrentTurn + ", political points " + human.PoliticalPoints
                + ", average hearts and minds " + human.AverageHeartsAndMinds);
            if (SelectionManager.Instance.SelectedObject != null)
                Write("  selected: " + SelectionManager.Instance.SelectedObject.name);
            foreach (ScenarioObjective objective in Scenario.Instance.ScenarioObjectives)
                Write("  objective \"" + objective.Title + "\": " + objective.ScenarioStatus);

            Camera camera = Camera.main;
            var junctions = new Dictionary<string, int>();
            foreach (Player player in PlayerManager.Instance.AllPlayers)
            {
                foreach (Unit unit in player.AllUnits)
                    Write("  unit " + Describe(unit, unit.Army, unit.UnitType.ToString(), unit.Title, camera));
                foreach (Structure structure in player.AllStructures)
                {
                    if (structure.GetComponent<Junction>() != null)
                    {
                        string kind = structure.GetComponent<Junction>().GetType().Name;
                        junctions[kind] = junctions.TryGetValue(kind, out int count) ? count + 1 : 1;
                        continue;
                    }
                    string type = structure.GetComponents<StructureBehaviour>().Select(b => b.GetType().Name).FirstOrDefault() ?? structure.StructureType.ToString();
                    Write("  structure " + Describe(structure, structure.Army, type, structure.Title, camera));
                }
            }
            if (junctions.Count > 0)
                Write("  network: " + string.Join(", ", junctions.Select(j => j.Value + " " + j.Key)));

            PrintLog();
            if (UIManager.HasInstance)
            {
                foreach (object message in (System.Collections.IEnumerable)UIManager.Instance.EventLog.Get("_messages"))
                {
                    if (s_shownEvents.Add(message))
                        Write("  event: " + ((string)message.Get("text")).Replace("\n", " - "));
                }
            }
        }

        /// <summary>What the game logged since the last summary.</summary>
        public static void PrintLog()
        {
            foreach (string line in s_logged)
                Write("  log: " + line);
            s_logged.Clear();
        }

        static string Describe(CellObject cellObject, ArmyType army, string type, string name, Camera camera)
        {
            string cell = cellObject.Cell != null ? cellObject.Cell.Coordinate.ToString() : "-";
            Vector3 screen = camera != null ? camera.WorldToScreenPoint(cellObject.transform.position) : Vector3.zero;
            Health health = cellObject.GetComponent<Health>();
            string goods = string.Join(" ", cellObject.GetComponents<IGoodsStore>().Select(g => g.GoodsType + ":" + g.CurrentGoodsAmount));
            return string.Format("{0} {1} \"{2}\" cell {3} screen ({4:0},{5:0}) health {6} {7}",
                army, type, name, cell, screen.x, screen.y,
                health != null ? health.CurrentHealth + "/" + health.MaxHealth : "-", goods).TrimEnd();
        }

        static void Write(string line)
        {
            System.Console.WriteLine(line);
        }
    }
}
