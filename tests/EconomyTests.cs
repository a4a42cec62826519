using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Game.Tests.EconomyTests;
using static Game.Tests.Play;

namespace Game.Tests
{
    // Missions, saving and offline gold, videos, the store and the daily prize, played through the start.
    public class EconomyTests
    {
        // Paths by their ends (the start finds an object by the end of its path).
        internal const string TOP = "Menu/UI/Top/Canvas/", MIS = "Content/Mission 0/", GOLD = "GoldScreen(Clone)/", COLLECT = "click DailyRewards(Clone)/Collect_Button";
        /// <summary>
        /// CREW and CAPTAIN end in a slash so that a child such as "BuyButton" or "Level/Text" can
        /// be appended; COLLECT, SHOP and YES are whole click commands.
        /// </summary>
        internal const string CREW = "Crew (0)/", CAPTAIN = "Content/Captain/", SHOP = "click ButtonCanvas/ShopButton", YES = "click BuyConfirmation(Clone)/Popup/YesButton";

        internal static string[] Show(params string[] paths) { return paths.Select(p => "show " + p).ToArray(); }
        /// <summary>
        /// Flattens any nesting of strings and arrays into one command list: a string is kept,
        /// anything else is cast to IEnumerable&lt;object&gt; and flattened again. For example,
        /// C("wait 5", new[] { "a", "b" }, "quit") gives wait 5, a, b, quit. A part that is neither
        /// a string nor an enumerable throws.
        /// </summary>
        internal static string[] C(params object[] parts) { return parts.SelectMany(p => p is string s ? new[] { s } : C(((IEnumerable<object>)p).ToArray())).ToArray(); }

        /// <summary>
        /// Every start made through Day or Start ends with "quit", so the session saves and exits.
        /// GAME_SERVER_CLOCK_DAYS gives the day number that the daily-prize test moves forward.
        /// </summary>
        static string Day(string f, int day, params object[] c) { return Play.Run(new Dictionary<string, string> { ["GAME_SERVER_CLOCK_DAYS"] = day.ToString() }, f, "p", C(c, "quit")); }
        static string Start(string f, params object[] c) { return Day(f, 0, c); }
        /// <summary>
        /// A shared opening that collects the daily prize and buys the first crew member, which the
        /// offline-gold and store tests need before their own steps.
        /// </summary>
        static readonly string[] Crew = { "wait 5", COLLECT, "wait 4", "click " + CREW + "BuyButton", "wait 1" };

        // Time away: the save's LAST_SAVED_TIME moved back.
        static void Away(string f, int seconds)
        {
            string p = Path.Combine(f, "p", "obscuredprefs.txt");
            // Only the number after the LAST_SAVED_TIME tab changes, at 10,000,000 units per
            // second. Away(f, 600) subtracts 6,000,000,000, and the next start sees a save written
            // ten minutes earlier. A negative value is matched too, through the optional minus
            // sign.
            File.WriteAllText(p, Regex.Replace(File.ReadAllText(p), @"(LAST_SAVED_TIME\t)(-?\d+)", m => m.Groups[1].Value + (long.Parse(m.Groups[2].Value) - seconds * 10000000L)));
        }

        [Fact]
        public void ProgressComesBackAfterQuitAndAfterEscapeTwice()
        {
            string f = Play.NewFolder();
            string[] shown = { TOP + "Money", TOP + "WorldSubLevel", TOP + "DPS", TOP + "DPT", CREW + "Level/Text", CAPTAIN + "Level/Text", MIS + "Description", MIS + "Slider/Text" };
            // The first start plays and buys, then records every path; the second start records
            // the same paths before doing anything, so its first readings are what was restored
            // from the save.
            string a = Start(f, "wait 5", COLLECT, "wait 4", "tap 100", "click " + CAPTAIN + "BuyButton", "click " + CREW + "BuyButton", "wait 1", Show(shown));
            string b = Play.Run(f, "p", C(Show(shown), "tap 100", "click " + CAPTAIN + "BuyButton", "key escape", "show ExitWindow(Clone)", "key escape"));
            // The first run's readings carry a " DPS" or " DPT" suffix that the comparison strips
            // off.
            foreach (string p in shown) Assert.Equal(All(a, p)[0].Replace(" DPS", "").Replace(" DPT", ""), All(b, p)[0]);
            Assert.Contains("Exit the game?", b);
            Assert.EndsWith("quit", b.TrimEnd());   // the second Escape saves and ends the program
            // The second start bought one more captain level after its readings and then quit with
            // Escape, so a third start must show that level plus one.
            Assert.Equal(N(b, CAPTAIN + "Level/Text") + 1, N(Start(f, "show " + CAPTAIN + "Level"), CAPTAIN + "Level/Text"));
        }

        [Fact]
        public void TimeAwayWithCrewEarnsGoldThatTheButtonsAddOnceOrTwice()
        {
            string f = Play.NewFolder();
            Start(f, Crew);
            Away(f, 600);
            string o = Start(f, Show(GOLD, TOP + "Money"), "click " + GOLD + "NormalGoldButton", "show " + TOP + "Money", "pause", "resume", "show " + GOLD);
            Assert.True(N(o, GOLD + "MoneyInfo") > 0, o);
            Assert.InRange(N(o, TOP + "Money", 1) - N(o, TOP + "Money"), N(o, GOLD + "MoneyInfo"), N(o, GOLD + "MoneyInfo") + 1);   // shown floored, paid rounded up
            Assert.EndsWith("nothing at " + GOLD, o.TrimEnd());   // no time away on resume
            Away(f, 600);
            o = Start(f, Show(GOLD, TOP + "Money"), "click " + GOLD + "DoubleGoldButton", "wait 1", "show " + TOP + "Money");
            // Doubling widens the rounding slack from one to two, for the same floored-display
            // reason given above.
            Assert.InRange(N(o, TOP + "Money", 1) - N(o, TOP + "Money"), 2 * N(o, GOLD + "MoneyInfo"), 2 * N(o, GOLD + "MoneyInfo") + 2);
        }

        [Fact]
        public void GoldVideoDoublesTheGoldOfEachKillAndThenWaits()
        {
            string f = Play.NewFolder();
            // Three single kills before the video and three after, all in level 1 (a fixed gold per kill).
            object[] kills = Enumerable.Repeat(C("tap 12", "wait 2", Show(TOP + "Money", TOP + "WorldSubLevel")), 3).ToArray();
            string o = Start(f, "wait 5", COLLECT, "wait 4", Show(TOP + "Money", TOP + "WorldSubLevel"), kills, "click " + TOP + "VideoButton",
                "click PopUp(Clone)/Screen/OkLeftButton", "wait 2", Show(TOP + "Money", TOP + "WorldSubLevel"), kills, "show " + TOP);
            // The gold of a plain kill: the least one kill paid (a rare mimic pays ten times more).
            Func<int, double> kill = from => Enumerable.Range(from, 3).Where(i => N(o, TOP + "WorldSubLevel", i + 1) - N(o, TOP + "WorldSubLevel", i) == 1)
                .Min(i => N(o, TOP + "Money", i + 1) - N(o, TOP + "Money", i));
            Assert.Equal(2 * kill(0), kill(4));
            // The last Money reading comes from the final "show TOP", and a video button during
            // its wait would be listed after it.
            Assert.DoesNotContain("VideoButton]", o.Substring(o.LastIndexOf(TOP + "Money")));
            Assert.DoesNotContain("VideoButton]", Start(f, "wait 2", "show " + TOP));   // it waits its time across a restart
        }

        [Fact]
        public void GemItemsCostServerGemsAndTheIdolComesBackOnANewDevice()
        {
            string f = Play.NewFolder(), IDOL = "StoreIdolButton(Clone)", FAME = "StoreFameButton(Clone)", PRICE = "/PriceTexts/NormalPrice";
            string o = Start(f, Crew, SHOP, Show(IDOL, FAME, TOP + "DPS"));
            double idol = N(o, IDOL + PRICE), fame = N(o, FAME + PRICE), dps = N(o, TOP + "DPS");
            // Sets the server balance one gem short of buying both items, so the idol is
            // affordable and fame is not.
            Gems(f, idol + fame - 1);   // gems earned in play
            o = Start(f, "wait 3", SHOP, "show " + TOP, "click " + IDOL, YES, "wait 2", "show " + TOP, "click " + FAME, YES, "wait 2", "show " + TOP,
                "click StoreGreenButton(Clone)", "wait 2", "show " + TOP);
            // Reading 1 of DPS is the one after the idol purchase; the earlier "show TOP" gives
            // reading 0.
            Assert.Equal(2 * dps, N(o, TOP + "DPS", 1));
            // Worked through: the balance starts at idol + fame - 1 and the idol leaves fame - 1,
            // which is less than the fame price, so neither the refused fame purchase nor the
            // unpaid pack produces a third value.
            Assert.Equal(new[] { idol + fame - 1, fame - 1 }, All(o, TOP + "Gems").Select(N).Distinct());   // not enough for fame; the unpaid gem pack gives none
            Assert.Single(All(o, TOP + "Fame").Distinct());
            // The same account on a new install: the idol is granted again from the server inventory.
            Directory.CreateDirectory(Path.Combine(f, "q"));
            // The new profile folder "q" has only the copied android_id, so no local save comes
            // with it and the doubled DPS must come from the server.
            File.Copy(Path.Combine(f, "p", "android_id"), Path.Combine(f, "q", "android_id"));
            Assert.Equal(2 * dps, N(Play.Run(f, "q", C(Crew, "show " + TOP + "DPS", "quit")), TOP + "DPS"));
        }

        [Fact]
        public void DailyPrizeGoesDayByDayAndAGapStartsAgain()
        {
            string f = Play.NewFolder(), DAILY = "show DailyRewards(Clone)";
            string o = Start(f, "wait 5", DAILY, COLLECT, "wait 4", "show " + TOP + "Money");
            // On a new save the money after collecting equals the day-1 prize shown on the daily
            // screen.
            Assert.Equal(N(o, "Day_1/InfoText"), N(o, TOP + "Money"));
            o = Start(f, "wait 5", DAILY, "show " + GOLD);
            Assert.Contains("nothing at DailyRewards(Clone)", o);
            Assert.Contains("nothing at " + GOLD, o);   // no crew, no offline gold
            // Day 1 collects the second prize, so day 2 is a consecutive claim and shows the day-3
            // prize, which is paid in gems.
            Day(f, 1, "wait 5", COLLECT, "wait 4");
            o = Day(f, 2, "wait 5", DAILY, COLLECT, "wait 4", "show " + TOP + "Gems");
            Assert.Equal(N(o, "Day_3/InfoText"), N(o, TOP + "Gems"));
            // Two days after the last claim: day 1 again.
            o = Day(f, 4, "wait 5", DAILY, "show " + TOP + "Money", COLLECT, "wait 4", "show " + TOP + "Money");
            Assert.Equal(N(o, TOP + "Money") + N(o, "Day_1/InfoText"), N(o, TOP + "Money", 1));
        }

        [Fact]
        public void OfflineNoDailyScreenTheStoreSaysOfflineAndNoVideoPlays()
        {
            // GAME_OFFLINE=1 starts the program with no network. The run opens the store, taps the
            // video button, then waits 300 seconds and touches the event chest, which offers its
            // own video.
            string o = Play.Run(new Dictionary<string, string> { ["GAME_OFFLINE"] = "1" }, Play.NewFolder(), "p", C("wait 5", "show DailyRewards(Clone)", SHOP,
                Show("StoreCanvas/offlineLabel", "generalStoreGO"), "click InternetPopup(Clone)/Screen/OkButton", "wait 1", "click " + TOP + "VideoButton", Show("PopUp(Clone)", "InternetPopup(Clone)"),
                "wait 300", "touch EventChest", "click PopUp(Clone)/Screen/OkLeftButton", "wait 1", "show PopUp(Clone)", "quit"));
            Assert.Contains("nothing at DailyRewards(Clone)", o);
            Assert.Contains("StoreCanvas/offlineLabel: Offline", o);
            // No price text anywhere in the output means the offline store listed no purchasable
            // items.
            Assert.DoesNotContain("Price", o);
            Assert.Contains("nothing at PopUp(Clone)", o);
            Assert.Contains("InternetPopup(Clone)/Screen/InfoText: No internet connection", o);
            Assert.Equal("No video available right now", All(o, "PopUp(Clone)/Screen/InfoText").Last());   // the chest's video
        }
    }

    [Collection("InProcess")]
    public class EconomyInProcessTests
    {
        // A start in this process, the missions' type forced as the inspector's debug setting does (NONE: not forced).
        static string Play(MissionManager.MISSION_TYPE missions, params string[] c)
        {
            return InProcess(() =>
            {
                var m = UnityEngine.GameObject.Find("MissionsManager").GetComponent<MissionManager>();
                // A Play member in this class hides the Play class brought in by the static using,
                // so here Play means this method.
                m.forceMissionType = missions != MissionManager.MISSION_TYPE.NONE; m.missionType = missions;
            }, c);
        }

        [Fact]
        public void AnEarnGoldMissionFillsWithPlayPaysAndIsReplaced()
        {
            string o = Play(MissionManager.MISSION_TYPE.MAKE_MONEY, C("wait 5", Show(MIS + "Slider"), COLLECT, "wait 4", Show(MIS + "Slider"), "click " + CREW + "BuyButton", "wait 300",
                Show(MIS + "Slider", MIS + "RewardInfo", TOP + "Money"), "click " + MIS + "RewardButton", "show " + TOP + "Money", "wait 1", "show " + MIS + "Slider"));
            // The slider readings are taken in order: before collecting the daily prize, after it,
            // after 300 seconds of crew play, and after the reward has been claimed.
            var progress = All(o, MIS + "Slider/Text");
            Assert.StartsWith("0 / ", progress[0]);
            // The daily gold already counts toward an earn-gold mission, so progress is above zero
            // before any crew is bought.
            Assert.True(N(progress[1]) > 0, o);
            Assert.Equal(progress[2].Split(" / ")[1], progress[2].Split(" / ")[0]);   // finished
            // The money reading after the reward click must equal the one before it plus the
            // amount shown on the mission's reward text.
            Assert.Equal(N(o, TOP + "Money") + N(All(o, MIS + "RewardInfo/Text")[0]), N(o, TOP + "Money", 1));
            Assert.StartsWith("0 / ", progress[3]);   // a new mission in the slot
        }

        [Fact]
        public void TheEventChestCountsForAChestMissionAndPaysAfterItsVideo()
        {
            const string P = "PopUp(Clone)/Screen/";
            string o = Play(MissionManager.MISSION_TYPE.OPEN_CHESTS, C("wait 5", COLLECT, "wait 300", Show(MIS + "Slider", TOP), "touch EventChest",
                Show(MIS + "Slider", "PopUp(Clone)"), "click " + P + "OkLeftButton", "wait 2", "show " + TOP));
            // Only the counts before " / " are compared: 0 before the chest is touched and 1
            // after.
            Assert.Equal(new[] { "0", "1" }, All(o, MIS + "Slider/Text").Select(t => t.Split(' ')[0]));
            // The chest pays either gold or gems; whichever text its popup printed decides which
            // top counter is checked and by how much it must rise.
            bool gold = o.Contains(P + "Gold/GoldText");
            string what = TOP + (gold ? "Money" : "Gems");
            Assert.Equal(N(o, what) + N(o, P + (gold ? "Gold/GoldText" : "Gems/GemText")), N(o, what, 1));
        }

        [Fact]
        public void APaidGemPackIsRefusedByTheReceiptCheck()
        {
            var events = GameAnalyticsSDK.GameAnalytics.Events;
            // The analytics events form a static list shared by every test, so it is cleared here
            // to check only this run's events.
            events.Clear();
            VoxelBusters.NativePlugins.Billing.paid = true;   // the store takes the payment
            string o;
            // The finally block resets the static flag even when the run throws, so later tests in
            // the InProcess collection, which xUnit runs one after another, see an unpaid store.
            try { o = Play(MissionManager.MISSION_TYPE.NONE, "wait 5", SHOP, "click StoreGreenButton(Clone)", "wait 3", "show " + TOP + "Gems"); }
            finally { VoxelBusters.NativePlugins.Billing.paid = false; }
            Assert.Contains(events, e => e.StartsWith("Resource:Source:GM"));   // the paid transaction reached the game
            Assert.Contains(events, e => e.Contains("Couldn't validate GooglePlay purchase") && e.Contains("InvalidReceipt"));
            Assert.Equal(0, N(o, TOP + "Gems"));
        }
    }
}
