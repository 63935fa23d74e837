// The start: plays Unity's part. It builds the scenes the game loads by name, loads the entry scene and runs the player loop.
// `skirmish <map code or seed> <rounds>` starts behind the licence check, at the menu, and plays a skirmish (Skirmish.cs);
// `campaign <level number> <rounds>` plays a campaign level, `load <save file> <rounds>` a saved game (CampaignStart.cs);
// `menu <rounds>` leaves the title menu to the input lines and plays the mission they start (Mission.cs);
// `editor <scene name>` opens a scene in edit mode for the authoring tools (Editor.cs).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.Register();
            Random.InitState(1); // Unity seeds it from the clock; a fixed seed makes a run and its input lines repeat.
            if (args.Length > 1 && args[0] == "editor")
                return Editor.Open(args[1]);
            if (args.Length > 0 && args[0] == "skirmish")
                return Skirmish.Play(args.Length > 1 ? args[1] : "", args.Length > 2 ? int.Parse(args[2]) : 1);
            if (args.Length > 0 && args[0] == "campaign")
                return CampaignStart.Campaign(args);
            if (args.Length > 0 && args[0] == "load")
                return CampaignStart.Load(args);
            if (args.Length > 0 && args[0] == "menu")
                return Mission.Menu(args);

            SceneManager.LoadScene(Scenes.Entry);
            bool refused = PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.DrmFailed, 3000);
            System.Console.WriteLine(refused
                ? "Loaded scene \"DRMFailed\": the licence check refused (start the game through Steam)."
                : "The entry scene did not finish.");
            return refused ? 0 : 1;
        }
    }
}
