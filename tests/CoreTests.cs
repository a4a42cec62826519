// Core play through the start: taps, levels and bosses; captain and crew; active skills; prestige.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Command strings reused below. Use is completed with a skill index and "Button", as in
        /// Use + "0Button". Group followed by X10 switches buys to ten levels a click.
        /// </summary>
        const string Top = "show Menu/UI/Top/Canvas", Times = "show SkillCanvas/SkillTimes", Yes = "click BuyConfirmation(Clone)/Popup/YesButton",
            X10 = "click Flags_BuyGroup/x10", Group = "click Canvas Crew/layer 0/BuyGroupButton", Use = "click SkillCanvas/SkillActivationButtons/Skill";

        /// A player folder with prefs saved as the game saves them: "KEY=5" ints, "KEY=s5" strings; obscured "KEY\tV;KEY\tV".
        static string Saved(string prefs, string obscured = "")
        {
            string folder = Play.NewFolder();
            // Each comma-separated "KEY=value" pair becomes one pref, and a leading s marks a
            // string: GAME_MONEY=s200000 stores the string 200000, while WORLD_LEVEL=10 stores the
            // int 10. TrimStart drops every leading s. An empty prefs string has no '=' and fails
            // at kv[1], so callers always pass at least one pair.
            foreach (string[] kv in prefs.Split(',').Select(kv => kv.Split('='))) Pref(folder, kv[0], kv[1].TrimStart('s'), kv[1][0] == 's' ? "string" : "int");
            // Empty entries are dropped, so the default empty string adds no obscured value. Each
            // entry is split at the tab into a key and a value, as with QUEUED_FAME and
            // LAST_SAVED_TIME in the prestige test.
            foreach (string[] kv in obscured.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(kv => kv.Split('\t'))) Obscured(folder, kv[0], kv[1]);
            return folder;
        }

        /// <summary>
        /// Every run uses the player subfolder "p", whose playerprefs.json the prestige test reads.
        /// A second Run on the same folder therefore continues the saved game.
        /// </summary>
        static string Run(string folder, params string[] c) => Play.Run(folder, "p", c);
        /// <summary>
        /// Like Run, but with GAME_SERVER_CLOCK_DAYS set; the cooldown test passes 0, 1.1 and 2.2
        /// on successive runs of one folder.
        /// </summary>
        static string Day(string folder, string days, params string[] c) => Play.Run(new Dictionary<string, string> { ["GAME_SERVER_CLOCK_DAYS"] = days }, folder, "p", c);
        /// <summary>
        /// Prefixes zero hours, so a shown time of "00:35" parses as 0:00:35, that is 35 seconds,
        /// and readings compare as TimeSpans.
        /// </summary>
        static TimeSpan T(string clock) => TimeSpan.Parse("0:" + clock);

        [Fact]
        public void TapsKillEnemiesForCoinsAndLevelFiveBringsAMiniBoss()
        {
            // The first tap comes before any enemy; the hitpoints are read right after it, and the
            // money after ten more taps.
            var c = new List<string> { "tap 1", Top + "/EnemyHitpoints", "tap 10", Top + "/Money" };
            // Sixty rounds, each of which taps, buys a crew level and a captain level, enters the
            // boss and shows the top bar, so the world level can climb past five.
            for (int i = 0; i < 60; i++) c.AddRange(new[] { "tap 10", "click Crew (0)/BuyButton", "click Captain/BuyButton", "click EnterBossButton", Top });
            string o = Run(Play.NewFolder(), c.Append("quit").ToArray());
            Assert.DoesNotContain("Exception", o);
            // The tap before the first enemy came did nothing: it arrives unhurt; its kill pays its coins.
            string[] life = All(o, "EnemyHitpoints")[0].Split('/');
            Assert.Equal(life[0].Trim(), life[1].Trim());
            Assert.True(N(All(o, "Money")[0]) >= Math.Ceiling(N(life[1]) / 15), o);
            // Splitting at each "tapped 10" and skipping two pieces drops the output before the
            // first ten taps and the money reading after them. That leaves exactly one piece per
            // round.
            string[] rounds = o.Split("tapped 10").Skip(2).ToArray();
            // Some round on world level 1 already counts kills toward its ten, so its sub-level
            // reads more than 0 / 10.
            Assert.Contains(rounds, r => Last(r, "WorldLevel") == "1" && Last(r, "WorldSubLevel") != "0 / 10");
            string[] boss = rounds.Where(r => Last(r, "WorldLevel") == "5").ToArray();
            Assert.NotEmpty(boss);
            // Every round spent on level 5 shows the mini boss banner and its timer, and no
            // sub-level counter.
            Assert.All(boss, r => Assert.True(Last(r, "BossBanner/Text1") == "MINI BOSS" && Last(r, "BossTime") != null && Last(r, "WorldSubLevel") == null, r));
            Assert.Contains(rounds, r => int.Parse(Last(r, "WorldLevel")) > 5);
        }

        [Fact]
        public void LevelTenBossTimerSendsBackAndItsKillOpensTheNextWorld()
        {
            // Starts on level 10 with money enough for the ten-level crew buys below.
            string f = Saved("WORLD_LEVEL=10,WORLD_SUB_LEVEL=1,GAME_MONEY=s200000");
            // Thirty seconds at the level-10 boss outlast its timer. The crew bought after that
            // kills the boss within three seconds of entering again.
            string o = Run(f, "wait 3", Top, "wait 30", Top, Group, X10, "click Crew (0)/BuyButton", "click Crew (1)/BuyButton", "click Crew (2)/BuyButton",
                "click Crew (3)/BuyButton", "click EnterBossButton", "wait 3", Top, "show TransitionScreen(Clone)", "quit");
            // One reading per Top: level 10 at the start, 9 after the timer ran out, and 11 after
            // the second fight.
            Assert.Equal(new[] { "10", "9", "11" }, All(o, "WorldLevel"));
            Assert.Equal("BOSS", All(o, "BossBanner/Text1")[0]);
            Assert.Single(All(o, "BossTime"));
            // The sub-level is hidden during the boss, so its first reading comes from level 9,
            // where all ten kills are done.
            Assert.Equal("10 / 10", All(o, "WorldSubLevel")[0]);
            Assert.Contains("Canvas/EnterBossButton]", o);
            Assert.False(string.IsNullOrEmpty(Last(o, "t_WorldCompleted")), o);
            // A fresh run on the same folder starts at 11, so the new world was saved.
            Assert.Equal("11", Last(Run(f, "wait 3", Top, "quit"), "WorldLevel"));
        }

        [Fact]
        public void KillsAfterTheBossTimerSentBackStillDropBoxes()
        {
            // Tutorial steps 0 to 18 are marked done and the captain is at level 100, so taps
            // alone can kill at level 9.
            string f = Saved("WORLD_LEVEL=10,WORLD_SUB_LEVEL=1,CAPTAIN_LEVEL=100," + string.Join(",", Enumerable.Range(0, 19).Select(i => "TUTORIAL_STATUS_" + i + "=1")));
            Treasure(f, 0, "2500", "cargo box", "CARGO_BOX_PROBABILITY");   // every roll drops a box
            // Thirty-five seconds outlast the boss timer, as thirty did in the test above.
            string o = Run(f, "wait 35", Top, "tap 10", Top, "touch CargoBox(Clone)", "quit");
            Assert.Equal(new[] { "9", "9" }, All(o, "WorldLevel"));
            Assert.True(N(Last(o, "Money")) > 0, o);   // taps killed there with no crew: each kill takes long
            Assert.Contains("touched CargoBox(Clone)", o);
        }

        [Fact]
        public void BossesPayTheFameTheyShowOnlyFromLevelHundred()
        {
            // Fame reads obtained fame, then queued fame in brackets, as "3 (+7)" in the prestige
            // test shows.
            string o = Run(Saved("WORLD_LEVEL=150,WORLD_SUB_LEVEL=1,CREW0=1200"), "wait 2", Top, "wait 10", Top, "quit");
            // No fame obtained, and the boss's shown fame queued: with BossFame reading +12, Fame
            // reads 0 (+12).
            Assert.Equal("0 (" + Last(o, "BossFame/FameText") + ")", Last(o, "Fame"));
            Assert.NotEqual("0 (+0)", Last(o, "Fame"));
            o = Run(Saved("WORLD_LEVEL=95,WORLD_SUB_LEVEL=1,CREW0=1200"), "wait 6", Top, "quit");
            Assert.NotEqual("95", Last(o, "WorldLevel"));   // its boss fell, and paid nothing
            Assert.Equal("0 (+0)", Last(o, "Fame"));
        }

        [Fact]
        public void CaptainBuyFromTapGoldRaisesTapDamage()
        {
            // Taps earn the gold; Captain and the top bar are shown once before and once after a
            // single buy.
            string f = Play.NewFolder(), o = Run(f, "tap 150", "show Captain", Top, "click Captain/BuyButton", "show Captain", Top, "quit");
            string[] level = All(o, "Captain/Level/Text"), cost = All(o, "Captain/BuyButton/Cost"), money = All(o, "Money"), dpt = All(o, "Canvas/DPT");
            Assert.Equal(int.Parse(level[0]) + 1, int.Parse(level[1]));
            Assert.Equal(N(money[0]) - N(cost[0]), N(money[1]));
            Assert.NotEqual(cost[0], cost[1]);
            Assert.NotEqual(N(dpt[0]), N(dpt[1]));
            // After the buy, the tap damage in the top bar equals the captain's shown damage.
            Assert.Equal(N(Last(o, "Captain/Damage")), N(dpt[1]));
            // The bought level survives a restart.
            Assert.Equal(level[1], Last(Run(f, "wait 3", "show Captain", "quit"), "Captain/Level/Text"));
        }

        [Fact]
        public void CrewTimesTenReachesItsFirstSkillAndKeepsItsLevel()
        {
            // 1100 coins pay for ten crew levels once but not twice.
            string f = Saved("GAME_MONEY=s1100");
            string o = Run(f, "wait 3", "show Crew (0)", Group, X10, "show Crew (0)", "click Crew (0)/BuyButton", "show Crew (0)", Top, "click Crew (0)/InfoButton",
                "show Menu/UI/CrewInfo", "click Crew (0)/BuyButton", "show Crew (0)/Level", Top + "/Money", "show Captain", "quit");
            // Third reading, after the ten-level buy; the first two come before and after
            // switching to x10.
            Assert.Equal("10", All(o, "Crew (0)/Level/Text")[2]);
            // With Next reading 5 per level, ten levels give 50, doubled to 100.
            Assert.Equal(2 * 10 * N(All(o, "Crew (0)/BuyButton/Next")[0]), N(All(o, "Crew (0)/Damage")[2]));   // the level-10 skill doubles it
            // Money[0] is read after the buy; cost[1] is the ten-level cost shown after switching
            // to x10.
            double paid = 1100 - N(All(o, "Money")[0]), cost = N(All(o, "Crew (0)/BuyButton/Cost")[1]);
            Assert.True(paid >= cost && paid < cost + 10, o);   // the cost is shown cut to two decimals
            Assert.Equal("10", Last(o, "CrewInfo/Level"));
            // At level 10 skill 0 shows no level requirement, while skill 1 still does.
            Assert.DoesNotContain("Skill 0/t_level_requirement", o);
            Assert.Contains("Skill 1/t_level_requirement", o);
            Assert.Contains("Crew (0)/BuyButton is not clickable now", o);   // ten more cost more than is left: nothing changes
            // Level and money are unchanged after the refused click. The captain's buy button also
            // reads x 10, so the chosen amount applies there too.
            Assert.Equal(new[] { "10", All(o, "Money")[0], "x 10" }, new[] { Last(o, "Crew (0)/Level/Text"), Last(o, "Money"), Last(o, "Captain/BuyButton/Next") });
            // The ten levels survive a restart.
            Assert.Equal("10", Last(Run(f, "wait 3", "show Crew (0)", "quit"), "Crew (0)/Level/Text"));
        }

        [Fact]
        public void AutoTapSkillTapsForItsDurationThenCoolsDownAcrossARestart()
        {
            string f = Saved("GAME_MONEY=s100000"), sub = Top + "/WorldSubLevel";
            // The sub-level is read one, eleven, thirty-six and forty-six seconds after the skill
            // is used. The second use click comes while the skill is still cooling.
            string o = Run(f, "wait 3", "show Skill 0", "click Skill 0/BuyButton", "show Skill 0", Top + "/Money", Use + "0Button", "wait 1", sub,
                "wait 10", sub, "wait 25", sub, Times, "wait 10", sub, Use + "0Button", Times, "quit");
            // cost[0] is read before the buy and cost[1] after it; cool[0] is read 36 seconds
            // after use and cool[1] at the end.
            string[] cost = All(o, "Skill 0/BuyButton/coste"), s = All(o, "WorldSubLevel"), cool = All(o, "Skill0Time");
            Assert.Equal(new[] { "0", "1" }, All(o, "Skill 0/level scroll/nivel"));
            Assert.NotEqual(cost[0], cost[1]);
            Assert.Equal(100000 - N(cost[0]), N(Last(o, "Money")));
            Assert.NotEqual(s[0], s[1]);   // kills without a tap while it lasts
            Assert.Equal(s[2], s[3]);      // and none once it ended
            Assert.True(T(cool[1]) < T(cool[0]) && T(cool[1]).TotalSeconds > 30, o);   // cooling down, not used again
            // A restart keeps the skill level, and the cooldown keeps counting: it is never longer
            // than when the last run ended.
            o = Run(f, "wait 3", "show Skill 0", Times, "quit");
            Assert.Equal("1", Last(o, "Skill 0/level scroll/nivel"));
            Assert.True(T(Last(o, "Skill0Time")) <= T(cool[1]), o);
        }

        [Fact]
        public void SkillsBoostWhileActiveAndReloadWithTheValuesBought()
        {
            // Money enough for every buy; skills names the deck list whose texts are compared
            // after a restart.
            string f = Saved("GAME_MONEY=s20000000000000000"), skills = "show Canvas Deck/layer 0/ScrollView/Content", dps = Top + "/DPS";
            // Skill 1 is used between the first and second DPS readings, and the third reading
            // comes 31 seconds later.
            string o = Run(f, "wait 3", "click Skill 1/BuyButton", "click Skill 1/BuyButton", "click Skill 2/BuyButton", "click Skill 2/BuyButton",
                "click Skill 3/BuyButton", "click Skill 4/BuyButton", "click Skill 4/BuyButton", Group, X10, "click Crew (0)/BuyButton", dps, Use + "1Button", dps, "wait 31", dps, skills, "quit");
            double[] d = All(o, "DPS").Select(N).ToArray();
            // During skill 1, DPS is scaled by its status percent: 20 turns 100 into 120. After 31
            // seconds it is back at the base.
            Assert.Equal(new[] { d[0] * (1 + N(Last(o, "Skill 1/status_text")) / 100), d[0] }, new[] { d[1], d[2] });
            string again = Run(f, "wait 3", skills, "quit");
            // Every bought skill's status and level read the same after a restart.
            foreach (string t in new[] { "Skill 1/status_text", "Skill 2/status_text", "Skill 3/status_text", "Skill 4/status_text", "Skill 2/level scroll/nivel", "Skill 4/level scroll/nivel" })
                Assert.Equal(Last(o, t), Last(again, t));
        }

        [Fact]
        public void GemsResetACooldownOnlyWhenThePlayerHasThem()
        {
            string f = Saved("GAME_MONEY=s100000"), reset = "click Skill 0/BuyCooldownButton", collect = "click DailyRewards(Clone)/Collect_Button";
            // On clock day 0 the run ends with 0 gems, and the paid reset does not go through.
            string o = Day(f, "0", "wait 3", collect, "click Skill 0/BuyButton", Use + "0Button", "wait 35", reset, Yes, "wait 3", Times, Top + "/Gems", "quit");
            Assert.Equal("0", Last(o, "Gems"));
            Assert.NotNull(Last(o, "Skill0Time"));   // refused: still cooling down
            // Later clock days collect the reward again, which brings gems to spend.
            Day(f, "1.1", "wait 3", collect, "wait 2", "quit");
            o = Day(f, "2.2", "wait 3", collect, "wait 3", Top + "/Gems", "show Skill 0/BuyCooldownButton", reset, Yes, "wait 3",
                Top + "/Gems", Times, Use + "0Button", "wait 1", Times, "quit");
            string[] gems = All(o, "Gems");
            // The reset takes exactly the shown price from the gems.
            Assert.Equal(N(gems[0]) - N(Last(o, "PriceText")), N(gems[1]));
            Assert.Single(All(o, "Skill0Time"));   // hidden once reset, shown again when used
            // Used again after the reset, the skill starts a fresh cooldown of at most thirty
            // seconds.
            Assert.True(T(Last(o, "Skill0Time")).TotalSeconds <= 30, o);
        }

        [Fact]
        public void PrestigeTwiceInOneRunTurnsQueuedFameIntoFame()
        {
            // Level 300 with 3 fame obtained and 7 queued, both obscured; LAST_SAVED_TIME is a day
            // back, in DateTime.ToBinary form.
            string f = Saved("WORLD_LEVEL=300,HIGHEST_ZONE=300,CREW0=1000,CAPTAIN_LEVEL=40,SKILL_AUTO_TAP=1,SKILL_TAP_DAMAGE=1",
                "QUEUED_FAME\t7;OBTAINED_FAME\t3;LAST_SAVED_TIME\t" + DateTime.Now.AddDays(-1).ToBinary());
            // The offline gold of a day at level 300, taken after the first reset, buys 2000 crew levels: one queued fame.
            // The tap damage skill is in use when the run is reset: taps after it deal the plain level-1 damage.
            var c = new List<string> { "wait 3", Use + "4Button", Top, "click ResetButton", Yes, "wait 4", Top, "show Crew (0)/Level", "show Captain", "show Skill 0/level scroll",
                "click GoldScreen(Clone)/NormalGoldButton", Group, "click Flags_BuyGroup/x100" };
            // i % 10 walks crews 0 to 9 twice, so at x100 that is twenty buys of a hundred levels,
            // 2000 in all.
            for (int i = 0; i < 20; i++) c.Add("click Crew (" + i % 10 + ")/BuyButton");
            c.AddRange(new[] { Top + "/Fame", "click ResetButton", Yes, "wait 4", Top, "tap 20", Top + "/Money", "quit" });
            string o = Run(f, c.ToArray());
            Assert.DoesNotContain("Exception", o);
            // Readings: before the reset, after the first reset (3 + 7 = 10 obtained), after the
            // crew buys (one queued), and after the second reset (11).
            Assert.Equal(new[] { "3 (+7)", "10 (+0)", "10 (+1)", "11 (+0)" }, All(o, "Fame"));
            // Level 300 before, and 1 after each reset.
            Assert.Equal(new[] { "300", "1", "1" }, All(o, "WorldLevel"));
            // After the first reset: crew 0 at level 0, the captain at 1, skill 0 back at 0, and
            // no money until the offline gold is taken.
            Assert.Equal(new[] { "0", "1", "0", "0" }, new[] { All(o, "Crew (0)/Level/Text")[0], All(o, "Captain/Level/Text")[0], Last(o, "nivel"), All(o, "Money")[1] });
            Assert.Equal(N(All(o, "Captain/Damage")[0]), N(All(o, "Canvas/DPT")[1]));   // taps deal the level-1 captain's damage
            Assert.NotEqual("0", Last(o, "Money"));   // plays on
            o = Run(f, "wait 3", Top, "quit");
            Assert.Equal(new[] { "11 (+0)", "1" }, new[] { Last(o, "Fame"), Last(o, "WorldLevel") });
            // The prefs file records the two resets as an int.
            Assert.Contains("\"numResets\":[\"int\",\"2\"]", File.ReadAllText(Path.Combine(f, "p", "playerprefs.json")));
        }
    }
}
