// Stand-in for the Facebook SDK (Facebook.Unity) as a local sign-in: the player is the user named by
// env GAME_FACEBOOK_USER (default "local-player"); the session is kept in the data folder like the SDK's
// cached token. Also Facebook.MiniJSON's parser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public interface IResult { string Error { get; } }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }

    class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        static string SessionFile => Path.Combine(StandIn.Device.DataPath, "facebook-session.txt");

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => IsInitialized && AccessToken.CurrentAccessToken != null;
        public static bool isInitCalled { get; private set; }

        // Initialised on a later frame, with the session saved by an earlier login.
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            isInitCalled = true;
            StandIn.Frames.Later(() =>
            {
                IsInitialized = true;
                AccessToken.CurrentAccessToken = File.Exists(SessionFile) ? new AccessToken(File.ReadAllText(SessionFile).Trim()) : null;
                onInitComplete?.Invoke();
            });
        }

        public static void ActivateApp() { }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            File.Delete(SessionFile);
        }

        // The player accepts on a later frame; without a connection the login fails.
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            StandIn.Frames.Later(() =>
            {
                var result = new LoginResult();
                if (!IsInitialized) result.Error = "Facebook is not initialized";
                else if (!StandIn.Device.Online) result.Error = "No connection";
                else
                {
                    string user = Environment.GetEnvironmentVariable("GAME_FACEBOOK_USER");
                    result.AccessToken = AccessToken.CurrentAccessToken = new AccessToken(string.IsNullOrEmpty(user) ? "local-player" : user);
                    File.WriteAllText(SessionFile, result.AccessToken.UserId);
                }
                callback?.Invoke(result);
            });
        }
    }

    public class AccessToken
    {
        internal AccessToken(string userId) { UserId = userId; }
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; }
        /// "fb-token:" followed by the user id.
        public string TokenString => "fb-token:" + UserId;
    }
}
namespace Facebook.MiniJSON
{
    // Objects become Dictionary<string, object>, arrays List<object>, whole numbers long, other numbers
    // double; null for input that is not JSON.
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement); }
            catch (JsonException) { return null; }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (var v in e.EnumerateArray()) l.Add(Convert(v));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
