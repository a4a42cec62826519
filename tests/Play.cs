// Runs the start program as a player would: a data folder, typed commands, what it printed; reads what it
// showed and writes a save before a start.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Game.Tests
{
    public static class Play
    {
        /// A new empty folder for one test's players and server.
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pirate-idle-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// Starts the game with the player folder `player` under `folder`, types the commands, returns the output.
        public static string Run(string folder, string player, params string[] commands)
        {
            return Run(null, folder, player, commands);
        }

        /// The same with more environment settings (e.g. GAME_SERVER_CLOCK_DAYS).
        public static string Run(IDictionary<string, string> env, string folder, string player, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            start.Environment["GAME_DATA_DIR"] = Path.Combine(folder, player);
            start.Environment["GAME_SERVER_DIR"] = Path.Combine(folder, "server");
            if (env != null) foreach (var pair in env) start.Environment[pair.Key] = pair.Value;
            using (Process p = Process.Start(start))
            {
                var error = p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(string.Join("\n", commands) + "\n");
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output + error.Result;
            }
        }

        /// Starts the game in this process, scene 0 as built and then changed by `scene` (as an inspector setting does), types the commands, returns the output.
        public static string InProcess(Action scene, params string[] commands)
        {
            string f = NewFolder();
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(f, "p"));
            Environment.SetEnvironmentVariable("GAME_SERVER_DIR", Path.Combine(f, "server"));
            StandIn.Engine.Reset(); StandIn.Server.Reload();
            StandIn.Engine.RegisterScene(0, () => { Host.Scene0.Build(); scene(); });
            Host.Prefabs.Make();
            StandIn.Engine.LoadScene(0);
            // The engine is left as the commands leave it, to be read, until the next in-process start.
            return string.Concat(commands.Select(Host.Game.Run));
        }

        /// Every value shown for a path ending so ("PATH: value" lines), in order.
        public static string[] All(string output, string path) { return Regex.Matches(output, Regex.Escape(path) + ": ([^\n]*)").Select(m => m.Groups[1].Value).ToArray(); }
        public static string Value(string output, string path, int nth = 0) { return All(output, path)[nth]; }
        public static string Last(string output, string path) { return All(output, path).LastOrDefault(); }

        /// A number as the game shows it, with its thousands suffix ("1.05K", "90K", "100 DPS").
        public static double N(string shown)
        {
            Match m = Regex.Match(shown, @"([\d.]+)([KMBT]?)");
            return double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * Math.Pow(1000, " KMBT".IndexOf(m.Groups[2].Value.PadLeft(1)));
        }
        public static double N(string output, string path, int nth = 0) { return N(Value(output, path, nth)); }

        /// A text of the game's language file.
        public static string Text(string language, string screen, int id)
        {
            XDocument x = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "Languages", language + ".xml"));
            return x.Descendants("pantalla").First(p => (string)p.Attribute("id") == screen).Elements("t").First(t => (string)t.Attribute("id") == id + "").Value;
        }

        // Saved state written before a start the way the game saves it (player "p"): player prefs, a held treasure with one effect, anti-cheat prefs, the server's gem balance.
        public static void Pref(string f, string key, string value, string type = "int")
        {
            string file = Path.Combine(f, "p", "playerprefs.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var d = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) : new Dictionary<string, string[]>();
            d[key] = new[] { type, value };
            File.WriteAllText(file, JsonSerializer.Serialize(d));
        }
        public static void Treasure(string f, int i, string quantity, string description, string type)
        {
            Pref(f, "TRS_ID_" + i, "<slot><name>Held " + i + "</name><type>Common</type><color>#FFFFFF</color><frameimage>t_comun</frameimage><treasureimage>trs_goblet_0</treasureimage>" +
                "<effects><effect quantity=\"" + quantity + "\" description=\"" + description + "\" type=\"" + type + "\" /></effects><expression>%</expression></slot>", "string");
        }
        public static void Obscured(string f, string key, string value) { Directory.CreateDirectory(Path.Combine(f, "p")); File.AppendAllText(Path.Combine(f, "p", "obscuredprefs.txt"), key + "\t" + value + "\n"); }
        public static void Gems(string f, double gems)
        {
            string file = Path.Combine(f, "server", "server.json");
            JsonNode d = JsonNode.Parse(File.ReadAllText(file));
            foreach (var account in d.AsObject()) account.Value["Money"]["GM"] = gems;
            File.WriteAllText(file, d.ToJsonString());
        }
    }
}
