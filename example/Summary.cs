// Prints what a player sees: after each turn (and at `show`) a summary (points, hearts and minds, objectives, the units and structures on
// the map, the screen: the open page or popup with its controls, the selected unit's orders, the detected mines, the abilities; what the
// game logged and the event log's messages), and after each input line what of the screen changed.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Summary
    {
        static readonly List<string> s_logged = new List<string>();
        static readonly List<string> s_events = new List<string>();
        static readonly HashSet<object> s_readEvents = new HashSet<object>();
        static readonly Dictionary<string, string> s_shown = new Dictionary<string, string>();

        /// <summary>Collects what the game logs (Application.logMessageReceived) from now on.</summary>
        public static void Listen()
        {
            Application.logMessageReceived += (condition, stackTrace, type) =>
                s_logged.Add(type == LogType.Log ? condition : type + ": " + condition);
        }

        /// <summary>The summary: the mission's state (when one is on) and all of the screen, what the game logged and the event log's new messages.</summary>
        public static void Print(string title)
        {
            if (!PlayerManager.HasInstance)
                Write("=== " + title);
            else
                PrintMission(title);
            foreach (KeyValuePair<string, List<string>> section in Screen())
            {
                if (section.Key != "selected")
                    section.Value.ForEach(Write);
                s_shown[section.Key] = string.Join("\n", section.Value);
            }
            PrintLog();
            PrintEvents();
        }

        /// <summary>What of the screen changed since it was printed (selection, page or popup and its controls, orders, mines, abilities), and the event log's new messages.</summary>
        public static void PrintChanges()
        {
            if (GameManager.HasInstance && GameManager.Instance.HasLoadingUi)
                return; // the loading screen is all there is to see
            foreach (KeyValuePair<string, List<string>> section in Screen())
            {
                string text = string.Join("\n", section.Value);
                if (s_shown.TryGetValue(section.Key, out string shown) && shown == text)
                    continue;
                s_shown[section.Key] = text;
                if (section.Value.Count == 0)
                    Write("  " + section.Key + ": none");
                section.Value.ForEach(Write);
            }
            PrintEvents();
        }

        static void PrintMission(string title)
        {
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            Write("=== " + title + ": turn " + human.CurrentTurn + ", political points " + human.PoliticalPoints
                + ", average hearts and minds " + human.AverageHeartsAndMinds);
            if (SelectionManager.Instance.SelectedObject != null)
                Write("  selected: " + SelectionManager.Instance.SelectedObject.name);
            foreach (ScenarioObjective objective in Scenario.Instance.ScenarioObjectives)
                Write("  objective \"" + objective.Title + "\": " + objective.ScenarioStatus);

            var junctions = new Dictionary<string, int>();
            List<GameObject> all = InputLines.Objects(false);
            foreach (Player player in PlayerManager.Instance.AllPlayers)
            {
                foreach (Unit unit in player.AllUnits)
                    Write("  unit " + Describe(unit, unit.Army, unit.UnitType.ToString(), Named(unit.gameObject, all))
                        + (unit.HasPromotion ? " rank " + unit.Promotion.CurrentRank : "") // the rank insignia over the unit
                        + (unit.IsStored ? " in " + ((INamable)unit.CurrentStorage.CellObject).Title : ""));
                foreach (Structure structure in player.AllStructures)
                {
                    if (structure.GetComponent<Junction>() != null)
                    {
                        string kind = structure.GetComponent<Junction>().GetType().Name;
                        junctions[kind] = junctions.TryGetValue(kind, out int count) ? count + 1 : 1;
                        continue;
                    }
                    string type = structure.GetComponents<StructureBehaviour>().Select(b => b.GetType().Name).FirstOrDefault() ?? structure.StructureType.ToString();
                    Text counter = structure.GetComponent<Village>() != null ? (Text)structure.GetComponent<Village>().Get("_hmCounter") : null; // over the village with Show Village HM
                    Write("  structure " + Describe(structure, structure.Army, type, Named(structure.gameObject, all))
                        + (counter != null && counter.gameObject.activeInHierarchy ? " hearts and minds " + counter.text : ""));
                }
            }
            if (junctions.Count > 0)
                Write("  network: " + string.Join(", ", junctions.Select(j => j.Value + " " + j.Key)));
        }

        /// <summary>The screen as a player sees it, a list of lines per part.</summary>
        static Dictionary<string, List<string>> Screen()
        {
            var screen = new Dictionary<string, List<string>> { { "page", Page() } };
            if (GUIUtility.systemCopyBuffer != "")
                screen["clipboard"] = new List<string> { "  clipboard: " + GUIUtility.systemCopyBuffer };
            if (!PlayerManager.HasInstance)
                return screen;
            SelectableObject selected = SelectionManager.Instance.SelectedObject;
            screen["selected"] = new List<string> { "  selected: " + (selected != null ? selected.name : "nothing") };
            screen["orders"] = Orders();
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            screen["mines"] = Object.FindObjectsOfType<Mine>().Where(m => m.Cell != null && m.Detectable != null && m.Detectable.IsDetectedBy(human))
                .Select(m => "  mine " + m.MineType + " " + Position(m)).ToList();
            screen["abilities"] = human.Abilities.Select(a =>
            {
                int cost = a.FreeForTurns > 0 ? 0 : a.PoliticalPointsCost;
                bool ready = human.IsActive && a.IsAvailable && (cost == 0 || human.CanSpendPoliticalPoints(cost, a.PoliticalPointsAllowDeficitSpend));
                return "  ability " + a.Get("_displayName") + ": cost " + cost + ", " + (ready ? "ready" : "not now");
            }).ToList();
            return screen;
        }

        /// <summary>The open menu page or popup (or panel), and each active control on it: its press/type name and number, and its visible text.</summary>
        static List<string> Page()
        {
            var lines = new List<string>();
            List<GameObject> active = InputLines.Objects(true);
            foreach (Component page in Pages().Where(p => p != null && p.gameObject.activeInHierarchy))
            {
                lines.Add("  " + (page is Dialog ? "page " : page is UIManager.PopupDialog ? "popup " : "panel ") + page.GetType().Name);
                if (page is UIManager.PopupDialog && UIManager.Instance.PopupGuardButton.gameObject.activeInHierarchy) // a click beside the popup
                    lines.Add("  button " + InputLines.Reach(UIManager.Instance.PopupGuardButton.gameObject, active));
                foreach (Transform part in page.GetComponentsInChildren<Transform>())
                {
                    GameObject go = part.gameObject;
                    Text text = go.GetComponent<Text>();
                    string label = part != page.transform ? Label(go) : ""; // a page that closes on a click holds texts of its own
                    if (go.GetComponent<Toggle>() != null)
                        lines.Add("  toggle " + InputLines.Reach(go, active) + ": " + (label != "" ? label + ", " : "") + (go.GetComponent<Toggle>().isOn ? "on" : "off")
                            + (go.GetComponent<Toggle>().IsInteractable() ? "" : " (disabled)"));
                    else if (InputLines.Pressable(go))
                        lines.Add("  button " + InputLines.Reach(go, active) + (label != "" ? ": " + label : "")
                            + (go.GetComponent<Selectable>() != null && !go.GetComponent<Selectable>().interactable ? " (disabled)" : ""));
                    else if (go.GetComponent<InputField>() != null)
                        lines.Add("  field " + InputLines.Reach(go, active) + ": " + go.GetComponent<InputField>().text);
                    else if (go.GetComponent<Slider>() != null)
                        lines.Add("  slider " + InputLines.Reach(go, active) + ": " + go.GetComponent<Slider>().value + Volume(go));
                    else if (go.GetComponent<AwardButton>() != null)
                        lines.Add("  award " + Award(go.GetComponent<AwardButton>()));
                    else if (go.GetComponent<UpdateUniformTexture>() != null) // the uniform picture wears the rank's insignia
                        lines.Add("  uniform " + go.name + ": rank " + PlayerProfile.Instance.RankName);
                    else if (page is UniformMenu && go.GetComponent<Image>() == (Image)page.Get("_experienceFill"))
                        lines.Add("  bar " + go.name + ": " + go.GetComponent<Image>().fillAmount);
                    else if (text != null && text.enabled && text.text != "" && !InControl(part, page.transform))
                        lines.Add("  text " + go.name + ": " + Flat(text.text) + Tip(part.parent));
                }
            }
            return lines;
        }

        static IEnumerable<Component> Pages()
        {
            if (DialogManager.HasInstance)
                yield return DialogManager.Instance.TopDialog;
            if (!UIManager.HasInstance)
                yield break;
            UIManager ui = UIManager.Instance;
            yield return (Component)ui.Get("_openDialog");
            yield return ui.DebriefDialog;
            yield return ui.RenameUnitDialog;
            var info = (Component)ui.SelectedObjectDisplay.Get("_unitInfoPanel");
            if (((Component)info.Get("_statsContentParent")).gameObject.activeSelf) // empty until a click on the unit's icon fills it
                yield return info;
        }

        /// <summary>What a volume slider changes: the level of its mixer channel.</summary>
        static string Volume(GameObject slider)
        {
            AudioMixerVolumeSlider volume = slider.GetComponent<AudioMixerVolumeSlider>();
            return volume != null && ((UnityEngine.Audio.AudioMixer)volume.Get("_audioMixer")).GetFloat((string)volume.Get("_channelName"), out float level)
                ? ", mixer " + level.ToString("0.#") + " dB" : "";
        }

        /// <summary>An award's icon, lit when earned (with a badge while new), and its tooltip.</summary>
        static string Award(AwardButton award)
        {
            bool earned = ((Image)award.Get("_icon")).color != (Color)award.Get("_lockedColor");
            return (earned ? "earned" : "not earned") + (((GameObject)award.Get("_newBadge")).activeSelf ? ", new" : "") + ": " + Flat(((Tooltip)award.Get("_tooltip")).Text);
        }

        /// <summary>A text that is part of a control (its label) below the page.</summary>
        static bool InControl(Transform part, Transform page)
        {
            for (Transform t = part.parent; t != null && t != page; t = t.parent)
                if (InputLines.Pressable(t.gameObject) || InputLines.Typeable(t.gameObject))
                    return true;
            return false;
        }

        /// <summary>What a row shows when the mouse is over it (its Tooltip), such as the name of a unit's stat.</summary>
        static string Tip(Transform row)
        {
            Tooltip tip = row != null ? row.GetComponent<Tooltip>() : null;
            return tip != null && !string.IsNullOrEmpty(tip.Text) ? " (" + Flat(tip.Text) + ")" : "";
        }

        /// <summary>A control's visible text: its child texts, or else its tooltip (an icon button's).</summary>
        static string Label(GameObject control)
        {
            string texts = string.Join(", ", control.GetComponentsInChildren<Text>().Where(t => t.enabled).Select(t => Flat(t.text)).Where(t => t != ""));
            Tooltip tooltip = control.GetComponentInChildren<Tooltip>();
            return texts == "" && tooltip != null && tooltip.Text != null ? Flat(tooltip.Text) : texts;
        }

        /// <summary>The selected unit's action bar: its action points and stance, and per order the key (the first ten) or the press name, the tooltip and whether it can be given now.</summary>
        static List<string> Orders()
        {
            var lines = new List<string>();
            Unit unit = SelectionManager.Instance.SelectedUnit;
            UnitActionBar bar = Object.FindObjectOfType<UnitActionBar>();
            if (unit == null || !unit.Player.IsHuman || bar == null)
                return lines;
            lines.Add("  orders of " + unit.name + ": action points " + unit.ActionPoints.AvailablePoints + "/" + unit.ActionPoints.StartingPoints
                + ", stance " + (unit.IsInStance ? unit.CurrentStance.GetType().Name : "none"));
            List<GameObject> active = InputLines.Objects(true);
            UnitActionButton[] buttons = bar.GetComponentsInChildren<UnitActionButton>();
            for (int slot = 0; slot < buttons.Length; slot++)
            {
                var action = (UnitAction)buttons[slot].Get("_action");
                var hotkey = buttons[slot].GetComponent<HudButtonHotkey>();
                var keys = hotkey != null && hotkey.enabled ? (List<InControl.Key>)hotkey.Get("_action")?.Get("_bindings") : null;
                string reach = keys != null && keys.Count > 0 ? "key " + keys[0].ToString().Replace("Key", "Alpha") : "press " + InputLines.Reach(buttons[slot].gameObject, active);
                lines.Add("  order " + reach + ": " + Flat(action.GetTooltipText()) + ", " + (action.CanBePerformedNow() ? "ready" : "not now")
                    + (SelectionManager.Instance.SelectedUnitAction == action ? ", selected" : ""));
            }
            return lines;
        }

        /// <summary>What the game logged since the last summary.</summary>
        public static void PrintLog()
        {
            foreach (string line in s_logged)
                Write("  log: " + line);
            s_logged.Clear();
        }

        /// <summary>Reads the event log's messages, each once, as they are added (EventLogReader), before the display drops them.</summary>
        public static void ReadEvents()
        {
            if (!UIManager.HasInstance)
                return;
            foreach (object message in (IEnumerable)UIManager.Instance.EventLog.Get("_messages"))
                if (s_readEvents.Add(message))
                    s_events.Add(Flat((string)message.Get("text")));
        }

        static void PrintEvents()
        {
            ReadEvents();
            foreach (string message in s_events)
                Write("  event: " + message);
            s_events.Clear();
        }

        static string Describe(CellObject cellObject, ArmyType army, string type, string name)
        {
            Health health = cellObject.GetComponent<Health>();
            string goods = string.Join(" ", cellObject.GetComponents<IGoodsStore>().Select(g => g.GoodsType + ":" + g.CurrentGoodsAmount));
            return string.Format("{0} {1} {2} {3} health {4} {5}", army, type, name, Position(cellObject),
                health != null ? health.CurrentHealth + "/" + health.MaxHealth : "-", goods).TrimEnd();
        }

        /// <summary>The object's name as `inspector` takes it: quoted, and its number when the name repeats.</summary>
        static string Named(GameObject go, List<GameObject> all)
        {
            List<GameObject> same = all.FindAll(g => g.name == go.name);
            return "\"" + go.name + "\"" + (same.Count > 1 ? " " + (same.IndexOf(go) + 1) : "");
        }

        /// <summary>The cell and the screen position (where the camera shows it now).</summary>
        static string Position(CellObject cellObject)
        {
            string cell = cellObject.Cell != null ? cellObject.Cell.Coordinate.ToString() : "-";
            Vector3 screen = Camera.main != null ? Camera.main.WorldToScreenPoint(cellObject.transform.position) : Vector3.zero;
            return string.Format("cell {0} screen ({1:0},{2:0})", cell, screen.x, screen.y);
        }

        static string Flat(string text)
        {
            return text.Trim().Replace("\n", " - ").Replace("\t", " ");
        }

        static void Write(string line)
        {
            System.Console.WriteLine(line);
        }
    }

    /// <summary>On each message of the event log (a message comes alive with each one added): reads the log's messages for the summary.</summary>
    public class EventLogReader : MonoBehaviour
    {
        void OnEnable()
        {
            Summary.ReadEvents();
        }

        void LateUpdate()
        {
            Summary.ReadEvents();
        }
    }
}
