using System.Collections.Generic;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class EntrySceneTests : GameTest
    {
        [Fact]
        public void LicenceCheckRefusesAndLoadsDrmFailed()
        {
            var log = new List<string>();
            Application.LogCallback record = (message, trace, type) => log.Add(message);
            Application.logMessageReceived += record;
            try
            {
                SceneManager.LoadScene(Scenes.Entry);
                Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.DrmFailed, 600));
                Assert.Contains("Invalid steam execution", log);
                Assert.DoesNotContain("Steam execution", log);
                Assert.Null(Object.FindObjectOfType<EntrySceneManager>());
            }
            finally
            {
                Application.logMessageReceived -= record;
            }
        }
    }
}
