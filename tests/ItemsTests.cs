/*
 * Plays artifacts, wheel treasures, cargo boxes and the spinning wheel, the tutorial and the
 * rating prompt through the same command-driven start, then reads values back from the output and
 * the saved prefs. Most tests seed a fresh folder with prefs or protected prefs, such as boxes
 * held, fame, tutorial steps or held items, so one short run reaches the state under test. They
 * often restart against the same folder to show that the result was saved. Shared command
 * sequences (Spin, Treasure, Keep) build on each other, so a change to the wheel flow or the
 * treasure screen affects many tests. The in-process class changes scene objects and statics
 * directly and reads live fields afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests
{
    // Artifacts, treasures, cargo boxes and the wheel, the tutorial and the rating prompt, played through the start.
    public class ItemsTests
    {
        // Paths are matched by their end (the start's lookup).
        const string TOP = "Top/Canvas/", BAR = "click ButtonCanvas/", INV = "click Content/InventoryButton", MERCHANT = "click Content/ArtifactsButton", TUT = "show Tutorial(Clone)";
        /// <summary>
        /// W and TC end in a slash and are prefixed to child paths; ACCEPT, CAPTAIN and CREW are
        /// whole click commands.
        /// </summary>
        const string W = "SpinningWheel(Clone)/Canvas/", ACCEPT = "click ReplaySet/AcceptPrizeButton", TC = "TreasureCanvas(Clone)/", CAPTAIN = "click Captain/BuyButton", CREW = "click Crew (0)/BuyButton";
        /// <summary>
        /// Waits two seconds for the tutorial popup, then closes it, so the next step can take the
        /// input.
        /// </summary>
        const string CLOSE = "wait 2\nclick Tutorial(Clone)/Tutorial Popup/TutorialCanvas/CloseButton";

        // The wheel starts at rest, so a drag decides the prize: "-10 5 10" the treasure, "-20 5 10" the bag.
        static string[] Spin(string drag) { return new[] { BAR + "Warehouse", "wait 2", "drag " + drag + " " + W + "wheel", "wait 20" }; }
        /// <summary>
        /// The screen is shown before and after the reveal, so the treasure name appears only in
        /// the second reading.
        /// </summary>
        static readonly string[] Treasure = Spin("-10 5 10").Concat(new[] { ACCEPT, "wait 2", "show " + TC, "click " + TC + "RevealTreasureButton", "wait 3", "show " + TC }).ToArray();
        /// <summary>
        /// Keep is Treasure plus taking the treasure into the inventory, with time for the screen
        /// to close.
        /// </summary>
        static readonly string[] Keep = Treasure.Concat(new[] { "click " + TC + "GetTreasureButton", "wait 4" }).ToArray();

        /// <summary>
        /// Every run starts with a five-second wait and ends with quit, so the session saves. Each
        /// argument is either a single command or a whole string array and is flattened one level
        /// only. Any other argument fails the cast to string.
        /// </summary>
        static string Run(string f, params object[] cmds) { return Play.Run(f, "p", new object[] { "wait 5" }.Concat(cmds).Append("quit").SelectMany(c => c as string[] ?? new[] { (string)c }).ToArray()); }
        /// <summary>
        /// The lookup is split on a literal backslash-n, and only the first line is kept, to
        /// compare with the first line the game shows.
        /// </summary>
        static string Text(string screen, int id) { return Play.Text("english", screen, id).Split("\\n")[0]; }

        [Fact]
        public void ArtifactIsBoughtLevelledUpAndSoldForFame()
        {
            string f = Play.NewFolder();
            // The merchant's saved offer is the tap damage artifact (id 11).
            Pref(f, "CREW0", "20"); Pref(f, "CAPTAIN_LEVEL", "50"); Pref(f, "NUM_ARTIFACTS_GENERATED", "1"); Pref(f, "ARTIFACT_PLACEHOLDER_0", "11"); Obscured(f, "OBTAINED_FAME", "10");
            string a = Run(f, "show Menu/UI/Top", MERCHANT, "click ArtifactsCanvas/Offers/Offer 0",
                "show ArtifactsCanvas", "click ArtifactsCanvas/buyButton", "wait 4", "show Menu/UI/Top", INV, "show InventoryCanvas", "click InventoryCanvas/LvlUpButton", "show Menu/UI/Top");
            // Fame reading 1 is the one after the buy, and reading 2 the one after the level-up.
            Assert.Equal(10 - N(a, "ArtifactsCanvas/buyArtifactPrice"), N(a, TOP + "Fame", 1));
            Assert.Equal(Value(a, "ArtifactsCanvas/artifactName"), Value(a, "InventoryCanvas/Description/TreasureName"));
            Assert.Equal(N(a, TOP + "Fame", 1) - N(a, "InventoryCanvas/LvlUpButton/Text"), N(a, TOP + "Fame", 2));
            // DPS and DPT must rise at both steps: from before the buy to after it, and again with
            // the level-up.
            foreach (string stat in new[] { "DPS", "DPT" }) Assert.True(N(a, TOP + stat) < N(a, TOP + stat, 1) && N(a, TOP + stat, 1) < N(a, TOP + stat, 2), a);
            string b = Run(f, "show Menu/UI/Top", INV, "show InventoryCanvas", "click InventoryCanvas/sellArtifactButtonGO", "show SellArtifact(Clone)",
                "click SellArtifact(Clone)/sellNormalButton", "wait 3", "show Menu/UI/Top", "show InventoryCanvas");
            // The restart still shows the artifact at level 2, the level reached by the level-up.
            Assert.Equal("Lvl. 2", Value(b, "Slot(Clone)/LevelText"));
            Assert.Equal(N(b, TOP + "Fame") + N(b, "SellArtifact(Clone)/normalFameText"), N(b, TOP + "Fame", 1));
            // The restart must show the last stats of the first run, and the sale must return them
            // to the values from before the buy.
            foreach (string stat in new[] { "DPS", "DPT" }) Assert.Equal((N(a, TOP + stat, 2), N(a, TOP + stat)), (N(b, TOP + stat), N(b, TOP + stat, 1)));
            // Only one slot level appears, from before the sale, so the inventory shown after it
            // holds no artifact.
            Assert.Single(Regex.Matches(b, @"Slot\(Clone\)/LevelText"));
        }

        [Fact]
        public void WithLessFameThanThePriceTheBuyChangesNothing()
        {
            string f = Play.NewFolder();
            Obscured(f, "OBTAINED_FAME", "1");
            string o = Run(f, MERCHANT, "click ArtifactsCanvas/Offers/Offer 0",
                "click ArtifactsCanvas/buyButton", "click ArtifactsCanvas/rerollButton", "wait 3", "show Menu/UI/Top", "click ArtifactsCanvas/rerollButton");
            // Both clicks were refused: without enough fame neither buying nor rerolling is open.
            Assert.Contains("buyButton is not clickable now", o);
            Assert.Contains("rerollButton is not clickable now", o);
            Assert.Equal(0, N(o, TOP + "Fame"));
            // A new start shows no artifact slot in the inventory, so the refused buy saved
            // nothing.
            Assert.DoesNotContain("ArtifactsScrollView/Content/Slot(Clone)", Run(f, INV, "show InventoryCanvas"));
        }

        [Fact]
        public void WheelTreasureIsRevealedKeptAndStillHeldAfterARestart()
        {
            string f = Play.NewFolder();
            // The wheel opens only with five boxes, as WheelNeedsFiveBoxes shows, so tests that
            // spin seed exactly five.
            Pref(f, "NUM_BOXES", "5");
            string o = Run(f, Keep, INV, "show InventoryCanvas"), name = Value(o, TC + "InfoContainer/TreasureName");
            Assert.Single(Regex.Matches(o, Regex.Escape(TC + "InfoContainer/TreasureName")));   // hidden until the reveal
            Assert.Equal(name, Value(o, "InventoryCanvas/Description/TreasureName"));
            // The third check uses a new start, so the kept treasure came from the save.
            Assert.Equal(name, Value(Run(f, INV, "show InventoryCanvas"), "InventoryCanvas/Description/TreasureName"));
        }

        [Fact]
        public void RerollIsRefusedWithoutGemsAndPaidWithThemAndDiscardDropsTheTreasure()
        {
            string f = Play.NewFolder();
            Pref(f, "NUM_BOXES", "5");
            string poor = Run(f, Treasure, "click " + TC + "GenerateNewTreasure", "wait 3", "show " + TC, "click " + TC + "DiscardTreasureButton", "wait 3", "show " + TC, INV, "show InventoryCanvas");
            // With no gems the reroll changes nothing: the name after it matches the one after the
            // reveal.
            Assert.Equal(Value(poor, TC + "InfoContainer/TreasureName"), Value(poor, TC + "InfoContainer/TreasureName", 1));
            // The third cost reading is taken after the attempted reroll; at this point the price
            // is 45.
            Assert.Equal("45", Value(poor, TC + "GenerateNewTreasure/CostText", 2));
            Assert.Contains("nothing at " + TC, poor);
            Assert.DoesNotContain("TreasuresScrollView/Content/Slot(Clone)", poor);
            // Spinning takes the boxes, so NUM_BOXES is set back to five along with the 200 gems
            // before the second run.
            Gems(f, 200); Pref(f, "NUM_BOXES", "5");
            // While the paid-for card fades out, neither a second reroll nor a keep is taken.
            string rich = Run(f, Treasure, "click " + TC + "GenerateNewTreasure", "wait 0.3", "click " + TC + "GenerateNewTreasure", "click " + TC + "GetTreasureButton",
                "wait 3", "show " + TC, "show Menu/UI/Top");
            // One reroll was paid: 200 - 45 = 155 gems left. The next reroll now costs 90, twice
            // the first price.
            Assert.Equal("90", Value(rich, TC + "GenerateNewTreasure/CostText", 2));
            // The odds after the paid reroll show 72% for Common.
            Assert.Equal("72%", Value(rich, TC + "Odds/Common", 2));
            Assert.Equal(155, N(rich, TOP + "Gems"));
            Assert.Contains(TC + "GetTreasureButton is not clickable now", rich);
        }

        [Fact]
        public void HeldBossLifeTreasureShortensTheBoss()
        {
            string[] f = { Play.NewFolder(), Play.NewFolder(), Play.NewFolder() };
            // All three saves start at world level 5, so the same boss is compared. f[0] holds no
            // treasure and gives the base life.
            foreach (string d in f) { Pref(d, "WORLD_LEVEL", "5"); Pref(d, "HIGHEST_ZONE", "5"); }
            Treasure(f[1], 0, "50", "boss life", "BOSS_LIFE");
            // The same amount written with a decimal point, held on a phone set to German (a decimal comma).
            Treasure(f[2], 0, "50.0", "boss life", "BOSS_LIFE");
            var german = new Dictionary<string, string> { ["LANG"] = "de_DE.UTF-8", ["LC_ALL"] = "de_DE.UTF-8" };
            // Only the third folder runs under the German environment, and the others get null.
            // Each value is the boss's hit points on a fresh start.
            double[] life = f.Select(d => N(Play.Run(d == f[2] ? german : null, d, "p", "wait 5", "show " + TOP + "EnemyHitpoints", "quit"), TOP + "EnemyHitpoints")).ToArray();
            // Half the life, rounded up: a base of 101 would show 51.
            Assert.Equal(Math.Ceiling(life[0] / 2), life[1]);   // shown as -50%
            // The German run equals the run that stored plain "50", so "50.0" is read with a
            // decimal point whatever the locale.
            Assert.Equal(life[1], life[2]);
        }

        [Fact]
        public void ArtifactAndTreasureSavedOnlyInTheProtectedPrefsAreHeld()
        {
            string f = Play.NewFolder();
            // The clockwork parrot (id 5) and a treasure, as the protected prefs alone keep them.
            Obscured(f, "ART_ID_0", "<slot id=\"5\"><name>Clockwork Parrot</name><id>5</id><category>ALL_SKILL_COOLDOWN</category><influence>skill</influence><effect>-2</effect>" +
                "<expression>%</expression><effectdesc>cooldown of all skills</effectdesc><maxlvl>20</maxlvl><upgradecost>2</upgradecost><currentupgradecost>1</currentupgradecost>" +
                "<currenteffect>-2</currenteffect><currentlvl>1</currentlvl><optionalInfo>-</optionalInfo><basedps>10</basedps><currentdps>10</currentdps><price>2</price></slot>");
            Obscured(f, "TRS_ID_0", "<slot><name>Held 0</name><type>Common</type><color>#FFFFFF</color><frameimage>t_comun</frameimage><treasureimage>trs_goblet_0</treasureimage>" +
                "<effects><effect quantity=\"+10\" description=\"crew DPS\" type=\"DPS\" /></effects><expression>%</expression></slot>");
            string o = Run(f, INV, "show InventoryCanvas", "click InventoryCanvas/treasuresButtonGO", "show InventoryCanvas", "click InventoryCanvas/artifactsButtonGO",
                "click InventoryCanvas/sellArtifactButtonGO", "click SellArtifact(Clone)/sellNormalButton", "wait 3");
            // The artifact name is shown as it is, and the treasure name is wrapped in a color tag
            // built from its color field.
            Assert.Equal(new[] { "Clockwork Parrot", "<color=#FFFFFF>Held 0</color>" }, All(o, "InventoryCanvas/Description/TreasureName"));
            // Sold, it stays sold after a restart.
            Assert.DoesNotContain("ArtifactsScrollView/Content/Slot(Clone)", Run(f, INV, "show InventoryCanvas"));
        }

        [Fact]
        public void SwapReplacesTheHeldTreasureAndItsBonus()
        {
            string f = Play.NewFolder();
            Pref(f, "CREW0", "20"); Pref(f, "NUM_BOXES", "5");
            // Three held treasures each give +10% crew DPS, and keeping a fourth asks for a swap.
            for (int i = 0; i < 3; i++)
                Treasure(f, i, "+10", "crew DPS", "DPS");
            string o = Run(f, "show Menu/UI/Top", Keep, "show TreasureSubstitution(Clone)", "click TreasureSubstitution(Clone)/MainContainer/SubstituteButton", "wait 4",
                "show Menu/UI/Top", INV, "show InventoryCanvas"), name = Value(o, TC + "InfoContainer/TreasureName");
            Assert.Equal("<color=#FFFFFF>Held 0</color>", Value(o, "InventoryTreasureName"));
            // Reads the new treasure's crew DPS bonus from the effects text printed before the
            // next click. A treasure with no crew DPS effect counts as 0.
            Match bonus = Regex.Match(o.Split("NewTreasure/Effects: ")[1].Split("clicked")[0], @"\+(\d+)% crew DPS");
            // Removes the three held +10% bonuses (1 + 3 × 0.1 = 1.3), then applies two of them
            // plus the new one. For example, with 130 DPS and a new +15%: 130 / 1.3 = 100, and 100
            // × 1.35 = 135, with one unit of slack for rounding.
            double expected = N(o, TOP + "DPS") / 1.3 * (1.2 + (bonus.Success ? double.Parse(bonus.Groups[1].Value) : 0) / 100);
            Assert.InRange(N(o, TOP + "DPS", 1), expected - 1, expected + 1);
            Assert.Equal(name, Value(o, "InventoryCanvas/Description/TreasureName"));
        }

        [Fact]
        public void PickedUpBoxOpensTheWheelWhoseBagPaysGold()
        {
            // A new save starts with four boxes; the tutorial raises the drop chance once the first crew member is bought.
            string f = Play.NewFolder();
            // The taps and buys follow the tutorial up to the first crew member. A later tap
            // spawns a cargo box, and touching it makes the fifth box, enough to open the wheel.
            string o = Run(f, "tap 100", BAR + "button0", CAPTAIN, "tap 700", BAR + "button1", CREW, "wait 1", "tap 60", "touch CargoBox(Clone)",
                Spin("-20 5 10"), "show " + W, "show Menu/UI/Top", ACCEPT, "wait 3", "show Menu/UI/Top", BAR + "Warehouse", "wait 2", "show " + W);
            Assert.Contains("touched CargoBox(Clone)", o);
            // The "-20 5 10" drag lands on prize_1, the gold bag.
            Assert.Equal(Value(o, W + "wheel/Prizes/prize_1/prize_text"), Value(o, W + "FinalPrize/prize_text"));
            // At least the prize, since the crew keeps earning gold while the prize is accepted.
            Assert.True(N(o, TOP + "Money", 1) >= N(o, TOP + "Money") + N(o, W + "FinalPrize/prize_text"), o);
            // After accepting, the wheel no longer opens: the spin used up all five boxes, which
            // the saved NUM_BOXES of 0 confirms.
            Assert.Contains("nothing at " + W, o);
            Assert.Contains("\"NUM_BOXES\":[\"int\",\"0\"]", File.ReadAllText(Path.Combine(f, "p", "playerprefs.json")));
        }

        [Fact]
        public void WheelNeedsFiveBoxesAndTheNetworkAndAShortSpinWinsNothing()
        {
            string f = Play.NewFolder();
            Pref(f, "NUM_BOXES", "4");
            Assert.Contains("nothing at " + W, Run(f, BAR + "Warehouse", "wait 2", "show " + W));
            Pref(f, "NUM_BOXES", "5");
            // The steps are: offline, so the wheel stays shut; back online; a short drag that wins
            // nothing; then a full drag.
            string o = Run(f, "online off", BAR + "Warehouse", "wait 2", "show " + W, "online on", "wait 1", BAR + "Warehouse", "wait 2", "drag -1 1 3 " + W + "wheel", "wait 10", "show " + W,
                "drag -12 5 5 " + W + "wheel", "wait 20", "show " + W, ACCEPT, "wait 3", "show Menu/UI/Top");   // spun again from where the short spin left it: the gems
            Assert.Contains("nothing at " + W, o);
            // The short spin shows the retry message instead of a prize.
            Assert.Equal(Text("SpinningWheelScreen", 2), Value(o, "ReplaySet/ReplayText"));
            Assert.Equal(Value(o, W + "wheel/Prizes/prize_3/prize_text"), Value(o, W + "FinalPrize/prize_text"));
            // The gems counter may exceed the prize by one.
            Assert.InRange(N(o, TOP + "Gems"), N(o, W + "FinalPrize/prize_text"), N(o, W + "FinalPrize/prize_text") + 1);
        }

        [Fact]
        public void AGemPrizeAcceptedOfflineLeavesTheWheelForAnotherSpin()
        {
            string f = Play.NewFolder();
            Pref(f, "NUM_BOXES", "5");
            // The first FinalPrize reading is the gem prize before the offline accept; the second
            // comes from the spin made after the network returns.
            string o = Run(f, BAR + "Warehouse", "wait 2", "drag -1 1 3 " + W + "wheel", "wait 10", "drag -12 5 5 " + W + "wheel", "wait 20", "show " + W + "FinalPrize",
                "online off", ACCEPT, "wait 3", "show " + W + "wheel", "online on", "wait 1", "drag -12 5 5 " + W + "wheel", "wait 20", "show " + W + "FinalPrize", ACCEPT, "wait 3", "show " + TOP + "Gems");
            Assert.Equal(Value(o, W + "wheel/Prizes/prize_3/prize_text"), Value(o, W + "FinalPrize/prize_text"));   // the wheel still open after the offline accept
            Assert.Equal(Value(o, W + "FinalPrize/prize_text"), Value(o, W + "FinalPrize/prize_text", 1));   // spun again: the gems
            // The gems counter may exceed the prize by one.
            Assert.InRange(N(o, TOP + "Gems"), N(o, W + "FinalPrize/prize_text"), N(o, W + "FinalPrize/prize_text") + 1);
        }

        [Fact]
        public void TutorialRunsFromTheWelcomeToTheShopAndGoesOnFromTheSavedStep()
        {
            string f = Play.NewFolder();
            // The first tutorial reading is the welcome text; the second comes after the first
            // captain purchase.
            string a = Run(f, TUT, "tap 100", BAR + "button0", CAPTAIN, "wait 1", TUT);
            Assert.Equal(Text("Tutorial", 0), Value(a, "TutorialText"));
            Assert.Equal(Text("Tutorial", 2), Value(a, "TutorialText", 1));
            // This run continues from the step saved by the first one, through the crew purchase,
            // the cargo box and the wheel. Each CLOSE dismisses a popup so the next step can show.
            string b = Run(f, "tap 700", BAR + "button0", CAPTAIN, "wait 1", TUT, BAR + "button1", CREW, "wait 1", TUT, "tap 60", "touch CargoBox(Clone)", "wait 1", TUT,
                CLOSE, BAR + "Warehouse", "wait 2", TUT, CLOSE, "wait 1", "drag -20 5 10 " + W + "wheel", "wait 20", TUT);
            // Four tutorial readings are expected, matching the four TUT commands that find a
            // popup.
            Assert.Equal(new[] { 3, 5, 35, 36 }.Select(i => Text("Tutorial", i)), All(b, "TutorialText"));
            // A start at the wheel's first prize: the next prize shows its text again, and the free reroll lands on the treasure.
            Pref(f, "NUM_BOXES", "5"); Gems(f, 100);
            string c = Run(f, Spin("-20 5 10"), TUT, CLOSE, "wait 1", "click ReplaySet/ReplayButton", "wait 8", TUT, "show Menu/UI/Top", CLOSE, ACCEPT, "wait 2",
                "click " + TC + "RevealTreasureButton", "wait 3", "click " + TC + "GetTreasureButton", "wait 4", "click " + TOP + "GemsShopButton", "wait 3", TUT);
            // Step 37 points to the accept button after the reroll; step 9 is the one shown after
            // the gem shop opens.
            Assert.Equal(new[] { 36, 37, 9 }.Select(i => Text("Tutorial", i)), All(c, "TutorialText"));
            Assert.Equal("100", Value(c, TOP + "Gems"));
            Assert.Contains("clicked " + TC + "GetTreasureButton", c);
            string prefs = File.ReadAllText(Path.Combine(f, "p", "playerprefs.json"));
            // The steps from the wheel onward, and step 6, are saved as done.
            Assert.All(new[] { 6, 13, 14, 15, 16, 17, 18 }, i => Assert.Contains("\"TUTORIAL_STATUS_" + i + "\":[\"int\",\"1\"]", prefs));
            Assert.DoesNotContain("TutorialText", Run(f, TUT));   // a finished mission may bring the missions step, with no text until the missions open
        }

        [Fact]
        public void FirstMissionAndFirstFameStartTheirTutorialSteps()
        {
            string f = Play.NewFolder();
            // The main chain is done; the next kill finishes the first mission, and the crew beats the level-100 boss.
            foreach (int i in Enumerable.Range(0, 19).Except(new[] { 4, 9, 10, 11, 12 })) Pref(f, "TUTORIAL_STATUS_" + i, "1");
            // Mission type 6 stands at 4 of 5, so one more kill finishes it. The 1200 crew levels
            // beat the level-100 boss on their own, which brings the reset button used later.
            Pref(f, "WORLD_LEVEL", "99"); Pref(f, "CREW0", "1200"); Pref(f, "ACTIVE_MISSIONS", "1"); Pref(f, "MISSION_1_TYPE", "6");
            Obscured(f, "MISSION_1_COMPLETION_VALUE", "4"); Obscured(f, "MISSION_1_COMPLETION_GOAL", "5");
            string o = Run(f, "wait 15", TUT, CLOSE, "click " + TOP + "MissionsButton", "wait 2", TUT, CLOSE, "click MissionCanvas/CloseButton", "click ResetButton",
                "click BuyConfirmation(Clone)/Popup/YesButton", "wait 4", TUT, CLOSE, BAR + "button2", MERCHANT, "wait 1", TUT, CLOSE, "click ArtifactsCanvas/closeMenuButton", INV, "wait 1", TUT);
            // Step 25 comes with the finished mission, step 4 when the missions open, then 26 to
            // 28 through the reset, the merchant and the inventory.
            Assert.Equal(new[] { 25, 4, 26, 27, 28 }.Select(i => Text("Tutorial", i)), All(o, "TutorialText"));
            string prefs = File.ReadAllText(Path.Combine(f, "p", "playerprefs.json"));
            Assert.All(new[] { 4, 9, 10, 11, 12 }, i => Assert.Contains("\"TUTORIAL_STATUS_" + i + "\":[\"int\",\"1\"]", prefs));
        }

        [Fact]
        public void RatingPromptComesAfterThreeKeptTreasuresUntilNever()
        {
            string f = Play.NewFolder();
            // A count of 3 means this keep is the fourth, which brings the prompt.
            Pref(f, "NUM_BOXES", "5"); Obscured(f, "TIMES_GOT_TREASURE", "3");
            string o = Run(f, Keep, "show Rating Screen(Clone)", "click Rating Screen(Clone)/Screen/ButtonGroup/NeverButton", "wait 1", "show Rating Screen(Clone)");
            Assert.Contains("[Rating Screen(Clone)/Screen/ButtonGroup/NeverButton]", o);
            Assert.Contains("nothing at Rating Screen(Clone)", o);
            Pref(f, "NUM_BOXES", "5"); Obscured(f, "TIMES_GOT_TREASURE", "6");
            // A later run, with the count set to 6, brings no prompt after Never was chosen.
            Assert.Contains("nothing at Rating Screen(Clone)", Run(f, Keep, "show Rating Screen(Clone)"));
        }
    }

    [Collection("InProcess")]
    public class ItemsInProcessTests
    {
        [Fact]
        public void ForceNoTutorialShowsNoTutorial()
        {
            // Scene 0 as built with the inspector's "force no tutorial" ticked.
            string o = InProcess(() => UnityEngine.GameObject.Find("GlobalVariables").GetComponent<Global.GlobalVariables>().forceNoTutorial = true,
                "wait 5", "tap 20", "show Menu/UI/Top/Canvas/WorldSubLevel", "show Tutorial(Clone)");
            // A sublevel from 1 to 9 shows that the taps played normally, with no tutorial holding
            // input.
            Assert.Matches("WorldSubLevel: [1-9]", o);
            Assert.Contains("nothing at Tutorial(Clone)", o);
        }

        [Fact]
        public void RerollWhoseBalanceRequestFailsLeavesThePrizeButtonsUsable()
        {
            const string W = "SpinningWheel(Clone)/Canvas/";
            // The setup skips the tutorial and gives five boxes; the commands spin to the bag
            // prize, which offers a reroll.
            InProcess(() => { UnityEngine.GameObject.Find("GlobalVariables").GetComponent<Global.GlobalVariables>().forceNoTutorial = true; UnityEngine.PlayerPrefs.SetInt("NUM_BOXES", 5); },
                "wait 5", "click ButtonCanvas/Warehouse", "wait 2", "drag -20 5 10 " + W + "wheel", "wait 20");
            string o;
            StandIn.Device.Online = false;   // the network drops before the device reports it
            // Host.Game.Run sends one command to the game started by InProcess. The finally block
            // turns the network back on so later tests in the collection start online.
            try { o = Host.Game.Run("click ReplaySet/ReplayButton") + Host.Game.Run("wait 2") + Host.Game.Run("show " + W); }
            finally { StandIn.Device.Online = true; }
            Assert.Contains("clicked ReplaySet/ReplayButton", o);
            // Both buttons still appear, with the trailing newline, after the failed reroll, and
            // no Loading screen is left over to block them.
            Assert.Contains("[" + W + "Empty/Canvas/ReplaySet/ReplayButton]\n", o);
            Assert.Contains("[" + W + "Empty/Canvas/ReplaySet/AcceptPrizeButton]\n", o);
            Assert.Null(UnityEngine.GameObject.Find("Loading(Clone)"));
        }

        [Fact]
        public void ArtifactGrantedWhileTheMerchantIsOpenLeavesThePickToBuyAndIsNotSoldAgain()
        {
            const string OFFER = "click ArtifactsCanvas/Offers/Offer ", NAME = "ArtifactsCanvas/artifactName", BUY = "click ArtifactsCanvas/buyButton";
            // A new game with fame to spend: the merchant's three offers are looked at, offer 1 is picked.
            string o = InProcess(() => CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetLong("OBTAINED_FAME", 100),
                "wait 5", "click Content/ArtifactsButton", OFFER + "0", "show ArtifactsCanvas", OFFER + "2", "show ArtifactsCanvas", OFFER + "1", "show ArtifactsCanvas");
            // The names were read in the order offer 0, offer 2, offer 1, so names[1] is offer 2's
            // artifact and names[2] is offer 1's.
            string[] names = All(o, NAME);
            // Maps each shown name back to its artifact id through the English text table. First
            // throws if no id has that name.
            int[] ids = names.Select(name => Enumerable.Range(0, ArtifactsManager.NUM_TOTAL_ARTIFACTS).First(i => Play.Text("english", "ArtifactNames", i) == name)).ToArray();
            ArtifactsManager merchant = UnityEngine.GameObject.Find("ArtifactsCanvas").GetComponent<ArtifactsManager>();
            // Offer 0's artifact is granted (as a store pack gives it): buying it as well is refused.
            merchant.GiveArtifact(ids[0]);
            // Offer 1 is picked, and its buy runs after offer 2's artifact is granted.
            string p = string.Concat(new[] { "show ArtifactsCanvas", OFFER + "0", BUY, "wait 4", OFFER + "1" }.Select(Host.Game.Run));
            // Offer 2's is granted next: the buy that follows, with no new pick, buys offer 1.
            merchant.GiveArtifact(ids[1]);
            p += string.Concat(new[] { BUY, "wait 4", "show Menu/UI/Top" }.Select(Host.Game.Run));
            // The last artifactName reading shows offer 1, so the pick survived the grant of
            // another artifact.
            Assert.Equal(names[2], Value(p, NAME));
            // Only one buy was paid out of the 100 seeded fame, leaving 98.
            Assert.Equal(98, N(p, "Top/Canvas/Fame"));
            // The inventory holds each artifact once, in grant and buy order: offer 0, offer 2,
            // then offer 1.
            Assert.Equal(names, InventoryManager.allArtifacts.Select(a => a.name));
        }

        [Fact]
        public void InventoryGridCellsTakeTheSlotSize()
        {
            InProcess(() => { }, "wait 5");
            InventoryManager inventory = UnityEngine.GameObject.Find("InventoryCanvas").GetComponent<InventoryManager>();
            float slot = inventory.slotPrefabGO.GetComponent<UnityEngine.RectTransform>().rect.size.x;
            UnityEngine.Vector2 cell = inventory.artifactsContainerGO.GetComponent<UnityEngine.UI.GridLayoutGroup>().cellSize;
            // Each grid cell must be square, with sides equal to the slot prefab's width.
            Assert.Equal((slot, slot), (cell.x, cell.y));
        }

        [Fact]
        public void WelcomeTextComesOnScreen()
        {
            InProcess(() => { }, "wait 5");
            Assert.Equal(UnityEngine.Vector3.zero, Global.GlobalVariables.tutorialPopup.transform.position);
        }

        [Fact]
        public void AfterTheFreeRerollTheHandPointsAtTheAcceptButton()
        {
            // Saved state: the tutorial done up to the wheel, five boxes held.
            InProcess(() => { for (int i = 0; i < 7; i++) UnityEngine.PlayerPrefs.SetInt("TUTORIAL_STATUS_" + i, 1); UnityEngine.PlayerPrefs.SetInt("NUM_BOXES", 5); },
                "wait 5", "click ButtonCanvas/Warehouse", "wait 2", "drag -20 5 10 SpinningWheel(Clone)/Canvas/wheel", "wait 20",
                "wait 2", "click Tutorial(Clone)/Tutorial Popup/TutorialCanvas/CloseButton", "wait 1", "click ReplaySet/ReplayButton", "wait 8");
            // A tolerance of 100 units on each axis accepts any hand position near the button.
            UnityEngine.Vector3 off = Global.GlobalVariables.handCursor.transform.position - Global.GlobalVariables.spinningAcceptPrizeButtonGO.transform.position;
            Assert.InRange(off.x, -100, 100);
            Assert.InRange(off.y, -100, 100);
        }
    }
}
