using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // Missions, saving and offline gold, videos, the store and the daily prize, played through the start.
    public class EconomyTests
    {
        const string TOP = "Menu/UI/Top/Canvas/", MIS = "MissionCanvas/Missions/Content/", GOLD = "GoldScreen(Clone)/", COLLECT = "click DailyRewards(Clone)/Collect_Button";
        const string CREW = "Menu/UI/Bottom/Menu/Layers/Canvas Crew/layer 0/ScrollView/Content/Crew (0)/", CAPTAIN = "Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Captain/";
        const string SHOP = "click Menu/UI/Bottom/Menu/ButtonCanvas/ShopButton", STORE = "StoreCanvas/generalStoreGO/ScrollView/Content/", YES = "click BuyConfirmation(Clone)/Popup/YesButton";

        internal static List<string> All(string o, string path) { return Regex.Matches(o, Regex.Escape(path) + ": ([^\n]*)").Select(m => m.Groups[1].Value).ToList(); }
        // A shown number with its thousands suffix (1.44K).
        internal static double N(string s)
        {
            Match m = Regex.Match(s, @"([\d.]+)([KMBT]?)");
            return double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * Math.Pow(1000, " KMBT".IndexOf(m.Groups[2].Value.PadLeft(1)));
        }
        internal static double N(string o, string path, int nth = 0) { return N(All(o, path)[nth]); }

        static string Day(string f, int day, params string[] c) { return Play.Run(new Dictionary<string, string> { ["GAME_SERVER_CLOCK_DAYS"] = day.ToString() }, f, "p", c.Append("quit").ToArray()); }
        static string Start(string f, params string[] c) { return Day(f, 0, c); }

        // Time away: the save's LAST_SAVED_TIME moved back.
        static void Away(string f, int seconds)
        {
            string p = Path.Combine(f, "p", "obscuredprefs.txt");
            File.WriteAllText(p, Regex.Replace(File.ReadAllText(p), @"(LAST_SAVED_TIME\t)(-?\d+)", m => m.Groups[1].Value + (long.Parse(m.Groups[2].Value) - seconds * 10000000L)));
        }

        [Fact]
        public void DailyPrizeGoesDayByDayAndAGapStartsAgain()
        {
            string f = Play.NewFolder();
            string o = Start(f, "wait 5", "show DailyRewards(Clone)", COLLECT, "wait 4", "show " + TOP + "Money");
            Assert.Equal(N(o, "Day_1/InfoText"), N(o, TOP + "Money"));
            o = Start(f, "wait 5", "show DailyRewards(Clone)", "show " + GOLD);
            Assert.Contains("nothing at DailyRewards(Clone)", o);
            Assert.Contains("nothing at " + GOLD, o);   // no crew, no offline gold
            Day(f, 1, "wait 5", COLLECT, "wait 4");
            o = Day(f, 2, "wait 5", "show DailyRewards(Clone)", COLLECT, "wait 4", "show " + TOP + "Gems");
            Assert.Equal(N(o, "Day_3/InfoText"), N(o, TOP + "Gems"));
            // Two days after the last claim: day 1 again.
            o = Day(f, 4, "wait 5", "show DailyRewards(Clone)", "show " + TOP + "Money", COLLECT, "wait 4", "show " + TOP + "Money");
            Assert.Equal(N(o, TOP + "Money") + N(o, "Day_1/InfoText"), N(o, TOP + "Money", 1));
        }

        [Fact]
        public void OfflineNoDailyScreenNoVideoAndTheStoreSaysOffline()
        {
            string o = Play.Run(new Dictionary<string, string> { ["GAME_OFFLINE"] = "1" }, Play.NewFolder(), "p", "wait 5", "show DailyRewards(Clone)", SHOP,
                "show StoreCanvas/offlineLabel", "show " + STORE, "click InternetPopup(Clone)/Screen/OkButton", "wait 1", "click " + TOP + "VideoButton", "show PopUp(Clone)", "show InternetPopup(Clone)", "quit");
            Assert.Contains("nothing at DailyRewards(Clone)", o);
            Assert.Contains("StoreCanvas/offlineLabel: Offline", o);
            Assert.DoesNotContain("Price", o);
            Assert.Contains("nothing at PopUp(Clone)", o);
            Assert.Contains("InternetPopup(Clone)/Screen/InfoText: No internet connection", o);
        }
    }
}
