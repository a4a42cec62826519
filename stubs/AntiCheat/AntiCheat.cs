// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat): obscured value types that hold their value
// plainly, and ObscuredPrefs, a second persistent store in its own file in the player's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    // Structs with default 0/false; arithmetic and comparisons go through the implicit conversions.
    public struct ObscuredInt
    {
        static int cryptoKey = 444444;   // kept only as the current key: values are held plainly
        private int v;
        /// <summary>
        /// Here the key is only stored and no value changes. In the toolkit, a new key changes how
        /// values are encrypted, while this stub holds every value in the clear either way.
        /// </summary>
        public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }
        public static implicit operator ObscuredInt(int value) => new ObscuredInt { v = value };
        public static implicit operator int(ObscuredInt value) => value.v;
        public static ObscuredInt operator ++(ObscuredInt i) { i.v++; return i; }
        public static ObscuredInt operator --(ObscuredInt i) { i.v--; return i; }
        public override string ToString() => v.ToString();
    }
    public struct ObscuredLong
    {
        private long v;
        public static implicit operator ObscuredLong(long value) => new ObscuredLong { v = value };
        public static implicit operator long(ObscuredLong value) => value.v;
        public override string ToString() => v.ToString();
    }
    public struct ObscuredFloat
    {
        private float v;
        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat { v = value };
        public static implicit operator float(ObscuredFloat value) => value.v;
        public override string ToString() => v.ToString();
    }
    public struct ObscuredDouble
    {
        private double v;
        public static implicit operator ObscuredDouble(double value) => new ObscuredDouble { v = value };
        public static implicit operator double(ObscuredDouble value) => value.v;
        public override string ToString() => v.ToString();
    }
    public struct ObscuredBool
    {
        private bool v;
        public static implicit operator ObscuredBool(bool value) => new ObscuredBool { v = value };
        public static implicit operator bool(ObscuredBool value) => value.v;
        public override string ToString() => v.ToString();
    }
    // Compared by value.
    public sealed class ObscuredString
    {
        private string v;
        public static implicit operator ObscuredString(string value) => new ObscuredString { v = value };
        public static implicit operator string(ObscuredString value) => value?.v;
        public static bool operator ==(ObscuredString a, ObscuredString b) => (string)a == (string)b;
        public static bool operator !=(ObscuredString a, ObscuredString b) => !(a == b);
        public override bool Equals(object o) => o is ObscuredString s && s == this;
        public override int GetHashCode() => v?.GetHashCode() ?? 0;
        public override string ToString() => v;
    }

    // One "key<TAB>value" line per entry (backslash escapes), rewritten on every change. Missing keys read as 0/false/"".
    public static class ObscuredPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static string loadedFrom;

        static string FilePath => Path.Combine(StandIn.Device.DataPath, "obscuredprefs.txt");

        static Dictionary<string, string> Store
        {
            get
            {
                string path = FilePath;
                // The store loads the text file once per data path and serves that cache until
                // DataPath changes; the toolkit's ObscuredPrefs keeps its values in PlayerPrefs
                // instead.
                if (path == loadedFrom) return values;
                values.Clear();
                loadedFrom = path;
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab >= 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        static void Write()
        {
            var sb = new StringBuilder();
            foreach (var kv in values) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
            File.WriteAllText(loadedFrom, sb.ToString());
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    c = s[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        static void Set(string key, string value) { Store[key] = value ?? ""; Write(); }
        static string Get(string key) => Store.TryGetValue(key, out string s) ? s : null;
        static IFormatProvider Inv => CultureInfo.InvariantCulture;

        public static void DeleteAll() { Store.Clear(); Write(); }
        public static void DeleteKey(string key) { if (Store.Remove(key)) Write(); }
        public static bool HasKey(string key) => Store.ContainsKey(key);
        public static bool GetBool(string key) => Get(key) == "1";
        public static void SetBool(string key, bool value) => Set(key, value ? "1" : "0");
        public static double GetDouble(string key) => double.TryParse(Get(key), NumberStyles.Float, Inv, out double d) ? d : 0;
        public static void SetDouble(string key, double value) => Set(key, value.ToString("R", Inv));
        public static float GetFloat(string key) => float.TryParse(Get(key), NumberStyles.Float, Inv, out float f) ? f : 0;
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", Inv));
        public static int GetInt(string key) => int.TryParse(Get(key), NumberStyles.Integer, Inv, out int i) ? i : 0;
        public static void SetInt(string key, int value) => Set(key, value.ToString(Inv));
        public static long GetLong(string key) => long.TryParse(Get(key), NumberStyles.Integer, Inv, out long l) ? l : 0;
        public static void SetLong(string key, long value) => Set(key, value.ToString(Inv));
        public static string GetString(string key) => Get(key) ?? "";
        public static void SetString(string key, string value) => Set(key, value);
    }
}
namespace CodeStage.AntiCheat.Storage { internal sealed class NamespaceAnchor { } }   // `using CodeStage.AntiCheat.Storage;` only
