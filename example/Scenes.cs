// The scenes the game loads by name, built as the scene files would hold them (art as blank placeholders).
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Scenes
    {
        public const string Entry = "Entry";
        public const string DrmFailed = "DRMFailed";
        public const string Menu = "Menu";

        public static void Register()
        {
            SceneManager.RegisterBuilder(Entry, BuildEntry);
            SceneManager.RegisterBuilder(DrmFailed, BuildDrmFailed);
            CampaignStart.Register();
            Prefabs.Build();
            SceneManager.RegisterBuilder(Menu, MenuScene.Build);
            SceneManager.RegisterBuilder(MenuScene.Base, BaseScene.Build);
            SceneManager.RegisterBuilder(MenuScene.Skirmish, SkirmishLevel.Build);
        }

        /// <summary>The splash: EntrySceneManager with its texts, fade overlay and canvas group.</summary>
        static void BuildEntry()
        {
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            CanvasGroup group = canvas.AddComponent<CanvasGroup>();
            var text = Wiring.Add<Text>(canvas, "Text");
            text.text = "Loading ...";
            var respect = Wiring.Add<Text>(canvas, "RespectText");
            respect.text = "Insurgency";
            var overlay = Wiring.Add<Image>(canvas, "FadeOverlay");

            new GameObject("EntrySceneManager").AddComponent<EntrySceneManager>()
                .Set("_startScene", Wiring.Scene(Menu))
                .Set("_text", text)
                .Set("_respectText", respect)
                .Set("_fadeOverlay", overlay)
                .Set("_group", group)
                .Set("_fadeTime", 1.0f)
                .Set("_fadeAlpha", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        }

        /// <summary>What a player sees when the licence check refuses.</summary>
        static void BuildDrmFailed()
        {
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            Wiring.Add<Text>(canvas, "Message").text = "This copy must be started through Steam.";
        }
    }
}
