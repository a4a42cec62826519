// Stand-in for the engine (no part of Unity's API): the frame hook that the other stand-ins run their
// work on (tweens, animation callbacks, server and ad callbacks "on a later frame"), and the device
// settings the host sets (network, data folders).
using System;
using System.Collections.Generic;
using System.IO;

namespace StandIn
{
    public static class Frames
    {
        /// Raised once a frame by the engine loop, after the scripts' Update and LateUpdate.
        public static event Action Tick;

        static List<KeyValuePair<int, Action>> later = new List<KeyValuePair<int, Action>>();

        /// Runs the action on a later frame (never inside the call that asks for it).
        public static void Later(Action action, int frames = 1)
        {
            later.Add(new KeyValuePair<int, Action>(Math.Max(1, frames), action));
        }

        /// Called by the engine once a frame.
        public static void Run()
        {
            Tick?.Invoke();
            var due = new List<Action>();
            for (int i = 0; i < later.Count; i++)
            {
                var entry = later[i];
                if (entry.Key <= 1) { due.Add(entry.Value); later.RemoveAt(i); i--; }
                else later[i] = new KeyValuePair<int, Action>(entry.Key - 1, entry.Value);
            }
            foreach (var action in due) action();
        }

        public static void Clear() { Tick = null; later.Clear(); }
    }

    public static class Device
    {
        static bool online = true;
        /// The network state that the connectivity stand-in reports.
        public static bool Online { get { return online; } set { if (online == value) return; online = value; OnlineChanged?.Invoke(value); } }
        public static event Action<bool> OnlineChanged;

        /// The player's data folder (prefs, anti-cheat prefs, device id): GAME_DATA_DIR, else a folder in the user's data dir.
        public static string DataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pirate-idle", "player");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// The game server stand-in's folder, shared by every player folder beside it: GAME_SERVER_DIR, else "server" beside the data folder.
        public static string ServerPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_SERVER_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetDirectoryName(DataPath.TrimEnd(Path.DirectorySeparatorChar)), "server");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// What the game asked of the device (URLs opened, quit), for the host to report.
        public static event Action<string> Reported;
        public static void Report(string what) { Reported?.Invoke(what); }
    }
}
