// Runs the start program as a player would: a data folder, typed commands, what it printed.
using System;
using System.Diagnostics;
using System.IO;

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
        public static string Run(System.Collections.Generic.IDictionary<string, string> env, string folder, string player, params string[] commands)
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
    }
}
