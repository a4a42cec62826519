/*
 * Static helpers for logging, reading LM.XMLDoc, random numbers, gold and damage figures that
 * scale with LevelController.worldLevel, and saving and parsing times. The three figure methods
 * each repeat one enemy-value expression, so a change to it must be made in all three.
 */
using System.Xml;
using UnityEngine;
using System;

namespace Global {
    public class GlobalMethods {
        public enum TREASURE_TYPE { COMMON = 0, MAGICAL = 1, RARE = 2, EPIC = 3, LEGENDARY = 4, SET = 5 }
        public enum WORD_GENDERS { FEMALE = 0, MALE = 1 }

        #region  LOGGER

        /// <summary>
        /// The Conditional attribute drops every call, argument evaluation included, unless
        /// LOGGING_DEBUG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("LOGGING_DEBUG")]
        public static void Log(string format, params object[] arguments) {
            Debug.Log(string.Format(format, arguments));
        }

        /// <summary>
        /// Returns the child count of the pantalla element whose id equals screenName, or 0 when
        /// none matches; with no break, a later duplicate id wins.
        /// </summary>
        public static int TotalChildrenNodes(string screenName) {
            XmlNodeList screenNodes = LM.XMLDoc.GetElementsByTagName("pantalla");
            int totalChildren = 0;
            int n = screenNodes.Count;
            for (int i = 0; i < n; i++) {
                if (screenNodes[i].Attributes["id"].Value == screenName) {
                    totalChildren = screenNodes[i].ChildNodes.Count;
                }
            }
            return totalChildren;
        }
        #endregion

        #region Operations

        static System.Random rand = new System.Random();

        public static double GetRandomDouble(double min, double max) {
            // NextDouble lies in [0, 1), so the result lies in [min, max).
            return rand.NextDouble() * (max - min) + min;
        }
        #endregion

        // Money top calculations
        public static double GetMoneyMadePerSecond(int seconds) {
            // At worldLevel 1 every power is 1, so coins is 10 and waiting is ceil(10/15) = 1 with
            // bonuses of 1; with dps 10 and seconds 30, 30 / (1 + 0.5) * 1 = 20. A dps of zero
            // gives 0.
            double coins = Math.Ceiling(((10 * (Math.Pow(1.6f, (Math.Min(LevelController.worldLevel, 140) - 1)) + Math.Min(LevelController.worldLevel, 140) - 1))) * Math.Pow(1.15f, Math.Max(LevelController.worldLevel - 140, 0)));
            double waiting = Math.Ceiling(coins / 15 * ((Math.Min(3, Math.Pow(1.025f, Math.Max(0, LevelController.worldLevel - 75)))) * GameController.GlobalGoldBonus * FriendsArtifact.ExtraGold));
            double moneyMade = (seconds / ((coins / GameController.dps) + 0.5)) * waiting;
            return moneyMade;
        }
        public static double GetHighestEnemyCoinValue() {
            double coins = Math.Ceiling(10 * (Math.Pow(1.6f, (Math.Min(LevelController.worldLevel, 140) - 1)) + Math.Min(LevelController.worldLevel, 140) - 1) *
                Math.Pow(1.15f, Math.Max(LevelController.worldLevel - 140, 0)));
            // Unlike GetMoneyMadePerSecond, this also multiplies GoldVideoBonus; the 1.025 growth
            // starts above level 75 and reaches its cap of 3 at level 120.
            double highestValue = Math.Ceiling(coins / 15f * Math.Min(3, Math.Pow(1.025f, Math.Max(0, LevelController.worldLevel - 75))) * GameController.GlobalGoldBonus * GameController.GoldVideoBonus * FriendsArtifact.ExtraGold); // GLOBAL GOLD BONUS
            return highestValue;
        }

        public static double GetDamageToKillHighestEnemy() {
            // Same expression as coins above but in float via Mathf, so it overflows to infinity
            // at far lower levels.
            return Mathf.Ceil(10 * (Mathf.Pow(1.6f, (Mathf.Min(LevelController.worldLevel, 140) - 1)) + Mathf.Min(LevelController.worldLevel, 140) - 1) * Mathf.Pow(1.15f, Mathf.Max(LevelController.worldLevel - 140, 0)));
        }

        public static void SaveCurrentTime(DateTime currentTime) {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString(GlobalConstants.LAST_SAVED_TIME, currentTime.ToBinary().ToString());
        }

        public static DateTime GetCurrentTime() {
            return DateTime.Now;
        }

        public static DateTime ConvertKeyToDateTime(string savedKey) {
            long number;
            // If parsing fails, number stays 0 and the result is the minimum DateTime.
            long.TryParse(savedKey, out number);
            return DateTime.FromBinary(number);
        }

        public static TimeSpan CalculateTimeDifference(DateTime currentTime, DateTime oldTime) {
            return currentTime.Subtract(oldTime);
        }
    }
}
