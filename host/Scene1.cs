// The start: scene 1, the boss-event fight, as its scene file would hold it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Scene1
    {
        /// Builds the boss-fight scene (build index 1).
        public static void Build()
        {
            Host.Build.Begin();
            Camera cam = Host.Build.Add<Camera>("Main Camera");
            // The tag is set directly on the camera's GameObject.
            cam.gameObject.tag = "MainCamera";

            GameObject game = Host.Build.Obj("Game");
            Host.Build.Add<SpriteRenderer>("GameBackground", game);
            // Nine wave skeletons under Game, where scene 0 builds five.
            for (int i = 0; i < 9; i++) Host.Build.Add<SkeletonAnimation>("Sea/wave " + i, game);
            Host.Build.Add<Canvas>("TextCanvas", game);
            Host.Build.Add<Canvas>("UICanvas", game);
            Host.Build.Add<Image>("UICanvas/Timer/Clock", game);
            Host.Build.Add<Text>("UICanvas/Timer/TimeText", game);

            Host.Build.Add<SkeletonAnimation>("CaptainSetup/Captain", game);
            // S_CaptainAnimation shares the Captain object with the skeleton added just before it.
            S_CaptainAnimation cpt = Host.Build.Add<S_CaptainAnimation>("CaptainSetup/Captain", game);
            cpt.slashGO = Host.Build.Add<SkeletonAnimation>("CaptainSetup/Slash", game).gameObject;
            cpt.a_idle = "Idle";
            cpt.a_attack_1 = "Attack_1"; cpt.a_attack_2 = "Attack_2"; cpt.a_attack_3 = "Attack_3"; cpt.a_attack_4 = "Attack_4"; cpt.a_attack_5 = "Attack_5";
            Host.Build.Fill(Host.Build.Add<S_FinalWantedPoster>("UICanvas/WantedPoster_Final", game));

            S_Controller s = game.AddComponent<S_Controller>();
            s.backgroundSprites = new Sprite[5];
            s.bossLogo = Host.Build.Add<SkeletonAnimation>("UICanvas/PauseScreen/bossLogo", game);
            GameObject pause = Host.Build.Obj("UICanvas/PauseScreen", game);
            // For each public field of S_Controller whose type is a Graphic or a Button, a child
            // of PauseScreen named after the field gets that component, which is then stored in
            // the field. For example, a Text field named X becomes PauseScreen/X holding a Text.
            // Button is checked separately because it is not a Graphic.
            foreach (var f in typeof(S_Controller).GetFields())
                if (typeof(Graphic).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(Button))
                {
                    GameObject g = Host.Build.Obj(f.Name, pause);
                    // A Button object also gets an Image and a child named "Text" holding a Text.
                    if (f.FieldType == typeof(Button)) { g.AddComponent<Image>(); T(g, "Text"); }
                    f.SetValue(s, g.AddComponent(f.FieldType));
                }
            game.AddComponent<TimerController>();
            game.AddComponent<TextsManager>();
        }

        static void T(GameObject g, string name) => Host.Build.Add<Text>(name, g);
    }
}
