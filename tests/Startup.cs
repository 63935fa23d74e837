// The engine stand-in is one static world: tests run one at a time, each from a clean loop, saves in a temporary folder.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "insurgency-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            PlayerLoop.Reset();
            Example.Scenes.Register();
            UnityEngine.Random.InitState(1); // as the start seeds it: Unity's seed comes from the clock, so a test would not repeat
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Directory.Delete(DataPath, true);
        }

        /// <summary>Calls the component's [ContextMenu] item, as the Inspector's menu does.</summary>
        protected static void Menu(Component component, string item)
        {
            component.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .Single(m => m.GetCustomAttributes(typeof(ContextMenu), true).Cast<ContextMenu>().Any(a => a.menuItem == item)).Invoke(component, null);
        }
    }
}
