/*
 * End-to-end tests that drive the game with scripted commands through Play.Run and check the text
 * it prints. Each run starts the game in a folder under a profile name and performs commands such
 * as wait, tap, click, type, show and quit. A show prints "[path]" entries and "path: value"
 * pairs, which Value and All read back. Tests that pass one folder to several runs rely on the
 * save surviving between starts, and Pref, Obscured, Treasure and Gems seed that save beforehand.
 * Expected wording comes from the localization table through Text, so the asserts follow the
 * language instead of fixed strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests
{
    // Options, statistics, language, cloud save, friends and the boss fight, played through the start.
    public class MetaTests
    {
        /// <summary>
        /// TOP, INFO and WIN are path prefixes used both in commands and as keys for Value, while
        /// OPTIONS is a complete click command.
        /// </summary>
        const string TOP = "Menu/UI/Top/Canvas/", OPTIONS = "click " + TOP + "OptionsButton", INFO = "Options(Clone)/InfoContainer/", WIN = "CloudDataWindow(Clone)/";
        /// <summary>
        /// A newline inside one string carries several commands, as FIGHT and items also do. The
        /// trailing slash lets a button name be appended, as in EVENTS + "SocialButton", which
        /// opens tab 3 and then clicks that button in the events list.
        /// </summary>
        const string EVENTS = "click Menu/UI/Bottom/Menu/ButtonCanvas/button3\nclick Menu/UI/Bottom/Menu/Layers/Canvas Events/layer 0/ScrollView/Content/";
        const string FR = "Social(Clone)/Container/", PAUSE = "Game/UICanvas/PauseScreen/", POSTER = "Tavern/Scroll View/Viewport/Content/WantedPoster_0/SelectBossButton";

        static string En(string screen, int id) { return Text("english", screen, id); }

        /// <summary>
        /// Works only on output from a run that showed INFO + "UserID".
        /// </summary>
        static string Id(string output) { return Value(output, INFO + "UserID"); }

        [Fact]
        public void StatisticsPanelShowsTheTapsAndKillsOfThisPlay()
        {
            // The statistics line must show exactly this number of tap commands.
            const int taps = 14;
            string o = Play.Run(Play.NewFolder(), "p", new[] { "wait 5" }.Concat(Enumerable.Repeat("tap 1", taps)).Concat(new[] {
                "show " + TOP, OPTIONS, "click " + INFO + "StatisticsButton", "show Options(Clone)/StatisticsContainer", "quit" }).ToArray());
            // The kill count is the first space-separated word of the sub-level text, so a value
            // starting "3 " gives 3.
            int kills = int.Parse(Value(o, TOP + "WorldSubLevel").Split(' ')[0]);
            Assert.True(kills > 0, o);
            // The trailing "\n" keeps a longer number from passing, so 14 cannot match 140.
            Assert.Contains(En("Options", 18) + ":</color> " + taps + "\n", o);
            Assert.Contains(En("Options", 19) + ":</color> " + kills + "\n", o);
        }

        [Fact]
        public void LanguageButtonCyclesAndTheNextStartSpeaksIt()
        {
            // One folder for all three starts, so each start reads the language the previous start
            // picked.
            string folder = Play.NewFolder();
            // Each start speaks the language chosen before it; the button offers the next (Options 49 German, 30 Spanish, 50 English).
            foreach (var (language, next) in new[] { ("english", 49), ("german", 30), ("spanish", 50) })
            {
                // The label is shown before the click, so it is in the current language, and the
                // restart label is shown after the click, so it names the next language.
                string o = Play.Run(folder, "p", "wait 4", OPTIONS, "show " + INFO + "LanguageButton", "click " + INFO + "LanguageButton", "show " + INFO + "RestartGameLabel", "quit");
                Assert.Equal(Text(language, "Options", 1), Value(o, "LanguageButton/Label"));
                Assert.Equal(Text(language, "Options", next), Value(o, "RestartGameLabel"));
            }
        }

        [Fact]
        public void UploadThenDownloadIntoAFreshSaveBringsTheGameBack()
        {
            string folder = Play.NewFolder();
            // Profile a collects the daily reward, taps, buys the Captain and then uploads with
            // the Facebook sign-in.
            string a = Play.Run(folder, "a", "wait 5", "click DailyRewards(Clone)/Collect_Button", "tap 150", "click Menu/UI/Bottom/Menu/ButtonCanvas/button0",
                "click Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Captain/BuyButton", "wait 3", "show " + TOP,
                OPTIONS, "show " + INFO + "UserID", "click " + INFO + "CloudUploadButton", "click " + WIN + "FacebookLogin", "wait 2", "show " + WIN, "quit");
            Assert.Equal(En("Options", 40), Value(a, WIN + "InfoText"));
            // Another device: its own account until the Facebook sign-in brings back the uploaded one.
            string b = Play.Run(folder, "b", "wait 5", OPTIONS, "click " + INFO + "CloudDownloadButton", "click " + WIN + "FacebookLogin", "wait 3", "show " + WIN, "show " + TOP, "quit");
            Assert.Equal(En("Options", 43), Value(b, WIN + "InfoText"));
            // A third start of b proves the downloaded save was kept and now carries a's user id.
            string again = Play.Run(folder, "b", "wait 5", "show " + TOP, OPTIONS, "show " + INFO + "UserID", "quit");
            Assert.Equal(Id(a), Id(again));
            // Without this, a save still at world level 1 could equal a fresh one and the
            // comparison below would prove nothing.
            Assert.NotEqual("1", Value(a, TOP + "WorldLevel"));
            // All three snapshots must agree on each value, and the name is passed as the failure
            // message.
            foreach (string shown in new[] { "Money", "WorldLevel", "WorldSubLevel", "DPT", "Fame" })
                Assert.True(Value(a, TOP + shown) == Value(b, TOP + shown) && Value(b, TOP + shown) == Value(again, TOP + shown), shown);
        }

        [Fact]
        public void DownloadIntoTheGameThatHoldsTheItemsKeepsEachOnce()
        {
            // items opens and shows the artifacts view and then the treasures view.
            string folder = Play.NewFolder(), items = "click InventoryCanvas/artifactsButtonGO\nshow InventoryCanvas\nclick InventoryCanvas/treasuresButtonGO\nshow InventoryCanvas";
            // The merchant offers an artifact; two treasures are held.
            Pref(folder, "CREW0", "20"); Pref(folder, "NUM_ARTIFACTS_GENERATED", "1"); Pref(folder, "ARTIFACT_PLACEHOLDER_0", "11"); Obscured(folder, "OBTAINED_FAME", "10");
            for (int i = 0; i < 2; i++)
                Treasure(folder, i, "+10", "crew DPS", "DPS");
            // After the purchase, one upload is followed by two downloads into the same running
            // game, with the items shown after each download.
            string o = Play.Run(folder, "p", "wait 5", "click Content/ArtifactsButton", "click ArtifactsCanvas/Offers/Offer 0", "click ArtifactsCanvas/buyButton", "wait 4",
                "show " + TOP, OPTIONS, "click " + INFO + "CloudUploadButton", "click " + WIN + "FacebookLogin", "wait 2", "click " + WIN + "CloseMenuButton",
                "click " + INFO + "CloudDownloadButton", "wait 3", "show " + TOP, items, "click " + INFO + "CloudDownloadButton", "wait 3", "show " + WIN, "show " + TOP, items, "quit");
            Assert.Equal(En("Options", 43), Value(o, WIN + "InfoText"));
            // All returns every shown value, so Distinct must reduce it to the single value Value
            // gives.
            foreach (string shown in new[] { "DPS", "DPT" }) Assert.Equal(new[] { Value(o, TOP + shown) }, All(o, TOP + shown).Distinct());
            // Both views are shown twice, so one artifact gives 2 slots and two treasures give 4.
            // Anything more means a download duplicated an item.
            Assert.Equal(new[] { 2, 4 }, new[] { "Artifacts", "Treasures" }.Select(view => Regex.Matches(o, "\\[InventoryCanvas/" + view + "ScrollView/Content/Slot\\(Clone\\)\\]").Count));
            // These are the ids one past the held items, so neither may appear in the saved prefs.
            Assert.DoesNotMatch("ART_ID_1|TRS_ID_2", File.ReadAllText(Path.Combine(folder, "p", "playerprefs.json")));
        }

        [Fact]
        public void OfflineBothCloudButtonsFailWithTheGamesMessageAndCanBeTriedAgain()
        {
            // The connection drops after start, and both cloud buttons are tried in the same run.
            string o = Play.Run(Play.NewFolder(), "p", "wait 5", "online off", OPTIONS, "click " + INFO + "CloudUploadButton", "click " + WIN + "FacebookLogin", "wait 2",
                "show " + WIN, "click " + WIN + "CloseMenuButton", "click " + INFO + "CloudDownloadButton", "click " + WIN + "FacebookLogin", "wait 2", "show " + WIN, "quit");
            Assert.Equal(2, Regex.Matches(o, Regex.Escape(WIN + "InfoText: " + En("Options", 38))).Count);
            // The last listed FacebookLogin entry ends right after its bracket, without the "(not
            // now)" mark checked in the boss tests.
            Assert.StartsWith(WIN + "FacebookLogin]\n", o.Substring(o.LastIndexOf(WIN + "FacebookLogin]")));
        }

        [Fact]
        public void AddedFriendIsRankedByZoneRaisesTheFlagAndRemovingDropsIt()
        {
            const string ADD = "click " + FR + "ManageFriends/AddFriendButton";
            // row is b's entry in the friend list, and flag is the text compared before adding,
            // while a friend is held, and after removal.
            string folder = Play.NewFolder(), row = FR + "Friendlist/Scroll View/Viewport/Content/Friend(Clone)/", flag = FR + "ArtifactContainer/DescriptionBackground/Value2Text";
            // Profile b taps to raise its world level, and its shown user id is what a types in.
            string b = Play.Run(folder, "b", "wait 5", "tap 150", EVENTS + "SocialButton", "wait 3", "show " + TOP + "WorldLevel", OPTIONS, "show " + INFO + "UserID", "quit");
            // The first add uses an unknown id to raise the popup. Adding b's id twice makes the
            // second add report an existing friend, and the removal goes through its confirmation.
            string a = Play.Run(folder, "a", "wait 5", EVENTS + "SocialButton", "wait 3", "show " + flag, "type " + FR + "ManageFriends/IdInputField NOSUCHPLAYER",
                ADD, "wait 0.5", "show Social(Clone)/InfoPopup", "type " + FR + "ManageFriends/IdInputField " + Id(b),
                ADD, "wait 3", ADD, "wait 0.5", "show Social(Clone)", "click " + row + "RemoveButton", "wait 1",
                "click " + FR + "ManageFriends/RemoveFriendConfirmation/Popup/YesButton", "wait 3", "show Social(Clone)", "quit");
            // ADD.Substring(5) drops "click", so this finds the last "clicked" line of the add
            // button, and yes is the first click inside the removal confirmation.
            int add = a.LastIndexOf("clicked" + ADD.Substring(5)), yes = a.IndexOf("clicked " + FR + "ManageFriends/RemoveFriendConfirmation");
            // The output is cut into three slices: before the last add, from it up to the removal,
            // and after the removal. friend starts at b's id, so row values read there belong to
            // b's entry.
            string added = a.Substring(add, yes - add), removed = a.Substring(yes), friend = added.Substring(added.IndexOf(Id(b)));
            // The game's own texts: no such player, then already a friend.
            Assert.Equal(En("SocialScreen", 16), Value(a.Substring(0, add), "InfoPopup/MessageText"));
            Assert.Equal(En("SocialScreen", 17), Value(added, "InfoPopup/MessageText"));
            Assert.Equal(Value(b, TOP + "WorldLevel"), Value(friend, row + "Texts/Value"));
            Assert.Equal("1", Value(friend, row + "Texts/Position"));
            Assert.StartsWith("1/", Value(added, "FriendsCounterText"));
            Assert.NotEqual(Value(a, flag), Value(added, flag));
            Assert.DoesNotContain(Id(b), removed);
            Assert.StartsWith("0/", Value(removed, "FriendsCounterText"));
            Assert.Equal(Value(a, flag), Value(removed, flag));
        }

        /// <summary>
        /// LEVEL sits above the unlock level of 25 that the offline poster shows.
        /// </summary>
        const string LEVEL = "26", GEMS = "Tavern/BossSelectedScreen/ButtonFightWithGems";
        /// <summary>
        /// Dismisses the tavern tutorial, picks the first poster and starts the fight, then
        /// continues past three pause screens with taps between them.
        /// </summary>
        const string FIGHT = "click Tavern/TavernTutorial/BackgroundButton\nclick " + POSTER + "\nwait 1\nclick Tavern/BossSelectedScreen/ButtonFight\nwait 3\n"
            + "click " + PAUSE + "continueButton\nwait 2\ntap 70\nwait 2\nclick " + PAUSE + "continueButton\nwait 2\ntap 50\nwait 2\nclick " + PAUSE + "continueButton\nwait 2";

        // A player past the first boss's unlock level, with prefs as an earlier play left them.
        static string Fighter()
        {
            string folder = Play.NewFolder();
            // World level, highest zone and captain level are written to the prefs before the game
            // ever starts in this folder.
            Pref(folder, "WORLD_LEVEL", LEVEL); Pref(folder, "WORLD_SUB_LEVEL", "1"); Pref(folder, "HIGHEST_ZONE", LEVEL); Pref(folder, "CAPTAIN_LEVEL", "10");
            return folder;
        }

        [Fact]
        public void WonBossFightPaysEventPointsAndMarksThePosterDefeated()
        {
            // tap 110 after FIGHT wins the fight, and wait 8 lets the damage numbers fade before
            // the UI is shown.
            string o = Play.Run(Fighter(), "p", "wait 5", "show " + TOP + "DPT", EVENTS + "TavernButton\nwait 2", FIGHT, "tap 110", "show Game/TextCanvas", "wait 8",
                "show Game/UICanvas", "click " + PAUSE + "continueButton", "wait 5", "show " + TOP, EVENTS + "TavernButton\nwait 2", "show " + POSTER, "quit");
            // Each damage number goes back to the pool once it has faded (1.1 s): none is left after the taps.
            Assert.DoesNotContain("DamageText(Clone)", o);
            Assert.Equal(En("ShichibukaiNames", 0) + " " + En("Shichibukai", 8), Value(o, PAUSE + "pauseScreenTextImage1"));
            Assert.True(int.Parse(Value(o, PAUSE + "dataText5_0")) > 0);
            // Fighter seeds no event points, so the top bar's total must equal this fight's
            // reward.
            Assert.Equal(Value(o, PAUSE + "dataText5_0"), Value(o, TOP + "EventPoints"));
            // The fight leaves the world level where Fighter set it.
            Assert.Equal(LEVEL, Value(o, TOP + "WorldLevel"));
            Assert.Contains("[" + POSTER + "] (not now)", o);
        }

        [Fact]
        public void LostBossFightAsksGemsForARematchAndRefusesWithoutThem()
        {
            // With no taps after FIGHT, waiting 40 s ends the fight in a loss. The gem button is
            // then clicked by a player holding no gems.
            string o = Play.Run(Fighter(), "p", "wait 5", EVENTS + "TavernButton\nwait 2", FIGHT, "wait 40", "click " + PAUSE + "replayButton", "wait 3", "show " + PAUSE,
                "click " + PAUSE + "continueButton", "wait 5", EVENTS + "TavernButton\nwait 2", "click " + POSTER, "wait 1",
                "click " + GEMS, "wait 3", "show Tavern/BossSelectedScreen", "quit");
            Assert.Equal(En("Shichibukai", 6), Value(o, PAUSE + "pauseScreenTextImage1"));
            Assert.Equal("50", Value(o, "ButtonFightWithGems/Text"));
            // The gem button is still listed without a mark after the refused click.
            Assert.Contains("[" + GEMS + "]\n", o);
        }

        [Fact]
        public void ARematchTappedTwiceWhileItsChargeIsPendingIsPaidOnce()
        {
            string f = Fighter();
            // A first start writes the profile's save, and the gem balance and boss flag are set
            // in it afterwards.
            Play.Run(f, "p", "wait 5", "quit");
            Gems(f, 200); Pref(f, "S_BOSS0", "1");   // the boss was lost before
            // The Replace makes the gem fight button be clicked twice, and replay is also clicked
            // twice after the loss.
            Play.Run(f, "p", "wait 5", EVENTS + "TavernButton\nwait 2", FIGHT.Replace("ButtonFight\n", "ButtonFightWithGems\nclick " + GEMS + "\n"), "wait 40",
                "click " + PAUSE + "replayButton", "click " + PAUSE + "replayButton", "wait 3", "quit");
            // 200 gems less two charges of 50, one for the gem fight and one for the replay,
            // leaves 100. A second payment for either double click would leave less.
            Assert.Equal("100", Value(Play.Run(f, "p", "wait 5", "show " + TOP + "Gems", "quit"), TOP + "Gems"));
        }

        [Fact]
        public void OfflineTheTavernShowsItsPostersAndAWonFightMarksTheBossDefeated()
        {
            // This overload passes GAME_OFFLINE=1 in the game's environment.
            string o = Play.Run(new Dictionary<string, string> { ["GAME_OFFLINE"] = "1" }, Fighter(), "p", "wait 5", EVENTS + "TavernButton\nwait 2",
                "show Tavern/Scroll View/Viewport/Content/WantedPoster_0", FIGHT, "tap 110", "wait 8", "show " + PAUSE + "pauseScreenTextImage1",
                "click " + PAUSE + "continueButton", "wait 5", EVENTS + "TavernButton\nwait 2", "show " + POSTER, "quit");
            Assert.Equal(En("Tavern", 4) + " 25", Value(o, "WantedPoster_0/Texts/Level"));   // the default unlock level
            Assert.Equal(En("ShichibukaiNames", 0) + " " + En("Shichibukai", 8), Value(o, PAUSE + "pauseScreenTextImage1"));
            Assert.Contains("[" + POSTER + "] (not now)", o);
        }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, and these share the in-process
    /// game and StandIn.Device.
    /// </summary>
    [Collection("InProcess")]
    public class MetaInProcessTests
    {
        [Fact]
        public void GemFightWhoseBalanceRequestFailsHidesTheLoadingAndCanBeTappedAgain()
        {
            const string GEMS = "Tavern/BossSelectedScreen/ButtonFightWithGems";
            // A player past the first boss's unlock level who lost to it before.
            InProcess(() => { UnityEngine.PlayerPrefs.SetInt("WORLD_LEVEL", 26); UnityEngine.PlayerPrefs.SetInt("HIGHEST_ZONE", 26); UnityEngine.PlayerPrefs.SetInt("S_BOSS0", 1); },
                "wait 5", "click Menu/UI/Bottom/Menu/ButtonCanvas/button3", "click Menu/UI/Bottom/Menu/Layers/Canvas Events/layer 0/ScrollView/Content/TavernButton", "wait 2",
                "click Tavern/TavernTutorial/BackgroundButton", "click Tavern/Scroll View/Viewport/Content/WantedPoster_0/SelectBossButton", "wait 1");
            string o;
            // Set after the tavern is opened and before the click, so the gem charge request
            // fails.
            StandIn.Device.Online = false;   // the network drops before the device reports it
            try { o = Host.Game.Run("click " + GEMS) + Host.Game.Run("wait 2") + Host.Game.Run("show " + GEMS); }
            finally { StandIn.Device.Online = true; }
            Assert.Contains("clicked " + GEMS, o);
            Assert.Contains("[" + GEMS + "]\n", o);
            Assert.Null(UnityEngine.GameObject.Find("Loading(Clone)"));
        }

        [Fact]
        public void TabClosedOrLeftWhileSlidingUpStaysDown()
        {
            const string TAB = "click Menu/UI/Bottom/Menu/ButtonCanvas/button", LAYERS = "Menu/UI/Bottom/Menu/Layers/Canvas ";
            // Reads the local y of a layer canvas.
            System.Func<string, float> y = c => UnityEngine.GameObject.Find(LAYERS + c).transform.localPosition.y;
            // Each second click comes within the panel's slide up: tab 0 closed, then (another start) tab 1 left for tab 2.
            InProcess(() => { }, "wait 5", TAB + "0", TAB + "0", "wait 1");
            float closed = y("Deck");
            InProcess(() => { }, "wait 5", TAB + "1", TAB + "2", "wait 1");
            // -120 is a panel left down and 972 is the one tab left open.
            Assert.Equal(new[] { -120f, -120f, 972f }, new[] { closed, y("Crew"), y("Artifacts") });
        }
    }
}
