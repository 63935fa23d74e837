// The start: plays Unity's part. It builds the scenes the game loads by name, loads the entry scene and runs the player loop.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Entry);
            bool refused = PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.DrmFailed, 3000);
            System.Console.WriteLine(refused
                ? "Loaded scene \"DRMFailed\": the licence check refused (start the game through Steam)."
                : "The entry scene did not finish.");
            return refused ? 0 : 1;
        }
    }
}
