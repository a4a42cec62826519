using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Game.Tests
{
    // Artifacts, treasures, cargo boxes and the wheel, the tutorial and the rating prompt, played through the start.
    public class ItemsTests
    {
        const string TOP = "Menu/UI/Top/Canvas/", BAR = "click Menu/UI/Bottom/Menu/ButtonCanvas/", ART = "click Menu/UI/Bottom/Menu/Layers/Canvas Artifacts/layer 0/ScrollView/Content/";
        const string WHEEL = "SpinningWheel(Clone)/Canvas/", ACCEPT = "click " + WHEEL + "Empty/Canvas/ReplaySet/AcceptPrizeButton", TC = "TreasureCanvas(Clone)/";
        const string TUT = "show Tutorial(Clone)", CAPTAIN = "click Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Captain/BuyButton";
        const string CREW = "click Menu/UI/Bottom/Menu/Layers/Canvas Crew/layer 0/ScrollView/Content/Crew (0)/BuyButton";

        // The wheel stops where the drag sends it (it starts at rest): these drags land on the treasure, the bag and the gems.
        static string[] Spin(string drag) { return new[] { BAR + "Warehouse", "wait 2", "drag " + drag + " " + WHEEL + "wheel", "wait 20" }; }
        static readonly string[] Treasure = Spin("-10 5 10").Concat(new[] { ACCEPT, "wait 2", "show " + TC, "click " + TC + "RevealTreasureButton", "wait 3", "show " + TC }).ToArray();
        static readonly string[] Keep = Treasure.Concat(new[] { "click " + TC + "GetTreasureButton", "wait 4" }).ToArray();

        static string[] Cmds(params object[] parts) { return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).Concat(new[] { "quit" }).ToArray(); }

        static string Value(string o, string path, int nth = 0) { return Regex.Matches(o, Regex.Escape(path) + ": ([^\n]*)")[nth].Groups[1].Value; }
        static double Num(string o, string path, int nth = 0) { return double.Parse(Regex.Match(Value(o, path, nth), @"-?[\d.]+").Value, System.Globalization.CultureInfo.InvariantCulture); }

        static string Text(string screen, int id)
        {
            XDocument x = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "Languages", "english.xml"));
            return x.Descendants("pantalla").First(p => (string)p.Attribute("id") == screen).Elements("t").First(t => (string)t.Attribute("id") == id.ToString()).Value.Split("\\n")[0];
        }

        // Saved state written before a start, the way the game saves it (player prefs, anti-cheat prefs, the server's balance).
        static void Pref(string folder, string key, string value, string type = "int")
        {
            string f = Path.Combine(folder, "p", "playerprefs.json");
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            var d = File.Exists(f) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(f)) : new Dictionary<string, string[]>();
            d[key] = new[] { type, value };
            File.WriteAllText(f, JsonSerializer.Serialize(d));
        }
        static void Obscured(string folder, string key, string value)
        {
            Directory.CreateDirectory(Path.Combine(folder, "p"));
            File.AppendAllText(Path.Combine(folder, "p", "obscuredprefs.txt"), key + "\t" + value + "\n");
        }
        static void Gems(string folder, int gems)
        {
            string f = Path.Combine(folder, "server", "server.json");
            JsonNode d = JsonNode.Parse(File.ReadAllText(f));
            foreach (var account in d.AsObject()) account.Value["Money"]["GM"] = gems;
            File.WriteAllText(f, d.ToJsonString());
        }

        [Fact]
        public void ArtifactIsBoughtLevelledUpAndSoldForFame()
        {
            string f = Play.NewFolder();
            Pref(f, "CREW0", "20"); Obscured(f, "OBTAINED_FAME", "10");
            string a = Play.Run(f, "p", Cmds("wait 5", "show " + TOP, ART + "ArtifactsButton", "click ArtifactsCanvas/Offers/Offer 0", "show ArtifactsCanvas",
                "click ArtifactsCanvas/buyButton", "wait 4", "show " + TOP, ART + "InventoryButton", "show InventoryCanvas", "click InventoryCanvas/LvlUpButton", "show " + TOP));
            Assert.Equal(10 - Num(a, "ArtifactsCanvas/buyArtifactPrice"), Num(a, TOP + "Fame", 1));
            Assert.Equal(Value(a, "ArtifactsCanvas/artifactName"), Value(a, "InventoryCanvas/Description/TreasureName"));
            Assert.Equal(Num(a, TOP + "Fame", 1) - Num(a, "InventoryCanvas/LvlUpButton/Text"), Num(a, TOP + "Fame", 2));
            Assert.True(Num(a, TOP + "DPS") < Num(a, TOP + "DPS", 1) && Num(a, TOP + "DPS", 1) < Num(a, TOP + "DPS", 2), a);

            string b = Play.Run(f, "p", Cmds("wait 5", "show " + TOP, ART + "InventoryButton", "show InventoryCanvas", "click InventoryCanvas/sellArtifactButtonGO",
                "show SellArtifact(Clone)", "click SellArtifact(Clone)/sellNormalButton", "wait 3", "show " + TOP, "show InventoryCanvas"));
            Assert.Equal("Lvl. 2", Value(b, "Slot(Clone)/LevelText"));
            Assert.Equal(Num(a, TOP + "DPS", 2), Num(b, TOP + "DPS"));
            Assert.Equal(Num(b, TOP + "Fame") + Num(b, "SellArtifact(Clone)/normalFameText"), Num(b, TOP + "Fame", 1));
            Assert.Equal(Num(a, TOP + "DPS"), Num(b, TOP + "DPS", 1));
            Assert.Single(Regex.Matches(b, @"Slot\(Clone\)/LevelText"));
        }

        [Fact]
        public void WithLessFameThanThePriceTheBuyChangesNothing()
        {
            string f = Play.NewFolder();
            Obscured(f, "OBTAINED_FAME", "1");
            string o = Play.Run(f, "p", Cmds("wait 5", ART + "ArtifactsButton", "click ArtifactsCanvas/Offers/Offer 0", "click ArtifactsCanvas/buyButton",
                "click ArtifactsCanvas/rerollButton", "wait 3", "show " + TOP + "Fame", "click ArtifactsCanvas/rerollButton"));
            Assert.Contains("ArtifactsCanvas/buyButton is not clickable now", o);
            Assert.Equal(0, Num(o, TOP + "Fame"));
            Assert.Contains("ArtifactsCanvas/rerollButton is not clickable now", o);
            string again = Play.Run(f, "p", Cmds("wait 5", ART + "InventoryButton", "show InventoryCanvas"));
            Assert.DoesNotContain("Slot(Clone)", again);
        }

        [Fact]
        public void WheelTreasureIsRevealedKeptAndStillHeldAfterARestart()
        {
            string f = Play.NewFolder();
            Pref(f, "NUM_BOXES", "5");
            string o = Play.Run(f, "p", Cmds(Keep, ART + "InventoryButton", "show InventoryCanvas"));
            string name = Value(o, TC + "InfoContainer/TreasureName");
            Assert.Single(Regex.Matches(o, Regex.Escape(TC + "InfoContainer/TreasureName")));   // hidden until the reveal
            Assert.Equal(name, Value(o, "InventoryCanvas/Description/TreasureName"));
            Assert.Equal(name, Value(Play.Run(f, "p", Cmds("wait 5", ART + "InventoryButton", "show InventoryCanvas")), "InventoryCanvas/Description/TreasureName"));
        }

        [Fact]
        public void RerollIsRefusedWithoutGemsAndPaidWithThem()
        {
            string f = Play.NewFolder();
            Pref(f, "NUM_BOXES", "5");
            string poor = Play.Run(f, "p", Cmds(Treasure, "click " + TC + "GenerateNewTreasure", "wait 3", "show " + TC, "click " + TC + "DiscardTreasureButton", "wait 3", "show " + TC));
            Assert.Equal(Value(poor, TC + "InfoContainer/TreasureName"), Value(poor, TC + "InfoContainer/TreasureName", 1));
            Assert.Equal("45", Value(poor, TC + "GenerateNewTreasure/CostText", 2));
            Assert.Contains("nothing at " + TC, poor);
            Gems(f, 100); Pref(f, "NUM_BOXES", "5");
            string rich = Play.Run(f, "p", Cmds(Treasure, "click " + TC + "GenerateNewTreasure", "wait 3", "show " + TC, "show " + TOP + "Gems"));
            Assert.Equal("90", Value(rich, TC + "GenerateNewTreasure/CostText", 2));
            Assert.Equal("72%", Value(rich, TC + "Odds/Common", 2));
            Assert.Equal(55, Num(rich, TOP + "Gems"));
        }

        [Fact]
        public void SwapReplacesTheHeldTreasureAndItsBonus()
        {
            string f = Play.NewFolder();
            Pref(f, "CREW0", "20"); Pref(f, "NUM_BOXES", "5");
            for (int i = 0; i < 3; i++)
                Pref(f, "TRS_ID_" + i, "<slot><name>Held " + i + "</name><type>Common</type><color>#FFFFFF</color><frameimage>t_comun</frameimage><treasureimage>trs_goblet_0</treasureimage>" +
                    "<effects><effect quantity=\"+10\" description=\"crew DPS\" type=\"DPS\" /></effects><expression>%</expression></slot>", "string");
            string o = Play.Run(f, "p", Cmds("wait 5", "show " + TOP + "DPS", Keep, "show TreasureSubstitution(Clone)", "click TreasureSubstitution(Clone)/MainContainer/SubstituteButton",
                "wait 4", "show " + TOP + "DPS", ART + "InventoryButton", "show InventoryCanvas"));
            Assert.Equal("<color=#FFFFFF>Held 0</color>", Value(o, "InventoryTreasureName"));
            Match dps = Regex.Match(o.Split("NewTreasure/Effects: ")[1].Split("clicked")[0], @"\+(\d+)% crew DPS");
            double bonus = dps.Success ? double.Parse(dps.Groups[1].Value) : 0;
            Assert.Equal(Math.Round(Num(o, TOP + "DPS") / 1.3 * (1.2 + bonus / 100)), Num(o, TOP + "DPS", 1), 0);
            string name = Value(o, TC + "InfoContainer/TreasureName");
            Assert.Equal(name, Value(o, "InventoryCanvas/Description/TreasureName"));
            string again = Play.Run(f, "p", Cmds("wait 5", "show " + TOP + "DPS", ART + "InventoryButton", "show InventoryCanvas"));
            Assert.Equal(name, Value(again, "InventoryCanvas/Description/TreasureName"));
            Assert.Equal(Num(o, TOP + "DPS", 1), Num(again, TOP + "DPS"));
        }

        [Fact]
        public void PickedUpBoxOpensTheWheelWhoseBagPaysGold()
        {
            // A new save: the tutorial raises the box drop chance once the first crew member is bought; the save starts with four boxes.
            string f = Play.NewFolder();
            string o = Play.Run(f, "p", Cmds("wait 5", "tap 60", BAR + "button0", CAPTAIN, "tap 700", BAR + "button1", CREW, "wait 1", "tap 30", "touch CargoBox(Clone)",
                Spin("-20 5 10"), "show " + WHEEL, "show " + TOP + "Money", ACCEPT, "wait 3", "show " + TOP + "Money", BAR + "Warehouse", "wait 2", "show " + WHEEL));
            Assert.Contains("touched CargoBox(Clone)", o);
            Assert.Equal(Value(o, WHEEL + "wheel/Prizes/prize_1/prize_text"), Value(o, WHEEL + "FinalPrize/prize_text"));
            Assert.True(Num(o, TOP + "Money", 1) >= Num(o, TOP + "Money") + Num(o, WHEEL + "FinalPrize/prize_text"), o);
            Assert.Contains("nothing at " + WHEEL, o);
            Assert.Contains("\"NUM_BOXES\":[\"int\",\"0\"]", File.ReadAllText(Path.Combine(f, "p", "playerprefs.json")));
        }

        [Fact]
        public void WheelNeedsFiveBoxesAndTheNetworkAndAShortSpinWinsNothing()
        {
            string f = Play.NewFolder();
            Pref(f, "NUM_BOXES", "4");
            Assert.Contains("nothing at " + WHEEL, Play.Run(f, "p", Cmds("wait 5", BAR + "Warehouse", "wait 2", "show " + WHEEL)));
            Pref(f, "NUM_BOXES", "5");
            string o = Play.Run(f, "p", Cmds("wait 5", "online off", BAR + "Warehouse", "wait 2", "show " + WHEEL, "online on", "wait 1", BAR + "Warehouse", "wait 2",
                "drag -1 1 3 " + WHEEL + "wheel", "wait 10", "show " + WHEEL));
            Assert.Contains("nothing at " + WHEEL, o);
            Assert.Equal(Text("SpinningWheelScreen", 2), Value(o, "ReplaySet/ReplayText"));
            Pref(f, "NUM_BOXES", "5");
            string gems = Play.Run(f, "p", Cmds("wait 5", Spin("-10 5 5"), "show " + WHEEL, ACCEPT, "wait 3", "show " + TOP + "Gems"));
            Assert.Equal(Value(gems, WHEEL + "wheel/Prizes/prize_3/prize_text"), Value(gems, WHEEL + "FinalPrize/prize_text"));
            Assert.Equal(Math.Round(Num(gems, WHEEL + "FinalPrize/prize_text")), Num(gems, TOP + "Gems"), 0);
        }

        [Fact]
        public void TutorialWelcomesANewSaveAndGoesOnFromTheSavedStep()
        {
            string f = Play.NewFolder();
            string a = Play.Run(f, "p", Cmds("wait 5", TUT, "tap 60", BAR + "button0", CAPTAIN, "wait 1", TUT));
            Assert.Equal(Text("Tutorial", 0), Value(a, "TutorialText"));
            Assert.Equal(Text("Tutorial", 2), Value(a, "TutorialText", 1));
            string b = Play.Run(f, "p", Cmds("wait 5", "tap 700", BAR + "button0", CAPTAIN, "wait 1", TUT, BAR + "button1", CREW, "wait 1", TUT, "tap 30", "touch CargoBox(Clone)", "wait 1", TUT));
            Assert.Equal(Text("Tutorial", 3), Value(b, "TutorialText"));
            Assert.Equal(Text("Tutorial", 5), Value(b, "TutorialText", 1));
            Assert.Equal(2, Regex.Matches(b, "TutorialText").Count);
        }

        [Fact]
        public void RatingPromptComesAfterThreeKeptTreasuresUntilNever()
        {
            string f = Play.NewFolder();
            Pref(f, "NUM_BOXES", "5"); Obscured(f, "TIMES_GOT_TREASURE", "3");
            string o = Play.Run(f, "p", Cmds(Keep, "show Rating Screen(Clone)", "click Rating Screen(Clone)/Screen/ButtonGroup/NeverButton", "wait 1", "show Rating Screen(Clone)"));
            Assert.Contains("[Rating Screen(Clone)/Screen/ButtonGroup/NeverButton]", o);
            Assert.Contains("nothing at Rating Screen(Clone)", o);
            Pref(f, "NUM_BOXES", "5"); Obscured(f, "TIMES_GOT_TREASURE", "6");
            Assert.Contains("nothing at Rating Screen(Clone)", Play.Run(f, "p", Cmds(Keep, "show Rating Screen(Clone)")));
        }
    }

    [Collection("InProcess")]
    public class ItemsInProcessTests
    {
        [Fact]
        public void ForceNoTutorialShowsNoTutorial()
        {
            string f = Play.NewFolder();
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(f, "p"));
            Environment.SetEnvironmentVariable("GAME_SERVER_DIR", Path.Combine(f, "server"));
            StandIn.Engine.Reset(); StandIn.Server.Reload();
            // The scene as built with the inspector's "force no tutorial" ticked.
            StandIn.Engine.RegisterScene(0, () => { Host.Scene0.Build(); UnityEngine.GameObject.Find("GlobalVariables").GetComponent<Global.GlobalVariables>().forceNoTutorial = true; });
            Host.Prefabs.Make();
            StandIn.Engine.LoadScene(0);
            string o = string.Concat(new[] { "wait 5", "tap 20", "show Menu/UI/Top/Canvas/WorldSubLevel", "show Tutorial(Clone)" }.Select(Host.Game.Run));
            StandIn.Engine.Reset();
            Assert.Matches("WorldSubLevel: [1-9]", o);
            Assert.Contains("nothing at Tutorial(Clone)", o);
        }
    }
}
