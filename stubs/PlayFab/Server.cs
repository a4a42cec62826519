// Stand-in for the game's server: accounts, user data, currencies, inventory, statistics and friends, kept
// in server.json in StandIn.Device.ServerPath (shared by every player folder); the catalog, currencies and
// title data come from PlayFab/server-data.json in the program folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;

namespace StandIn
{
    public static class Server
    {
        /// The server clock; env GAME_SERVER_CLOCK_DAYS moves it on by days.
        public static DateTime Now
        {
            get
            {
                double days;
                double.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_CLOCK_DAYS"), NumberStyles.Float, CultureInfo.InvariantCulture, out days);
                return DateTime.UtcNow + TimeSpan.FromDays(days);
            }
        }

        /// The logged-in player's id on this server, or null.
        public static string PlayerId { get { return session != null && sessionFile == FilePath ? session : null; } }

        /// A restart: the client session ends and the state is read from disk again when next used.
        public static void Reload() { state = null; session = null; }

        internal class Account
        {
            public string Id, Facebook, Google;
            public List<string> Devices = new List<string>(), Friends = new List<string>();
            public Dictionary<string, string> Data = new Dictionary<string, string>();
            public Dictionary<string, int> Money = new Dictionary<string, int>(), Stats = new Dictionary<string, int>();
            public List<ItemInstance> Items = new List<ItemInstance>();
        }

        internal class Item
        {
            public string ItemId, ItemClass, CustomData;
            public Dictionary<string, uint> Prices, Gives;
            public List<string> Bundled;
            public int? Uses;
        }

        internal class Title
        {
            public string CatalogVersion;
            public Dictionary<string, int> Currencies;
            public Dictionary<string, string> TitleData;
            public List<Item> Items;
        }

        class Refusal : Exception { public PlayFabError Error; }

        static Title title;
        static Dictionary<string, Account> state;
        static string stateFile, session, sessionFile;
        static DateTime stamp;

        internal static Title Data
        {
            get { return title ?? (title = JsonConvert.DeserializeObject<Title>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFab", "server-data.json")))); }
        }

        static string FilePath { get { return Path.Combine(Device.ServerPath, "server.json"); } }

        /// Read when first used, and again when the folder or the file changed.
        internal static Dictionary<string, Account> Accounts
        {
            get
            {
                string f = FilePath;
                DateTime t = File.Exists(f) ? File.GetLastWriteTimeUtc(f) : DateTime.MinValue;
                if (state == null || f != stateFile || t != stamp)
                {
                    state = t == DateTime.MinValue ? new Dictionary<string, Account>() : JsonConvert.DeserializeObject<Dictionary<string, Account>>(File.ReadAllText(f));
                    stateFile = f;
                    stamp = t;
                }
                return state;
            }
        }

        internal static void Save()
        {
            File.WriteAllText(stateFile + ".tmp", JsonConvert.SerializeObject(state, Formatting.Indented));
            File.Move(stateFile + ".tmp", stateFile, true);
            stamp = File.GetLastWriteTimeUtc(stateFile);
        }

        internal static Exception Fail(PlayFabErrorCode code, string message, int http = 400)
        {
            return new Refusal { Error = new PlayFabError { Error = code, ErrorMessage = message, HttpCode = http } };
        }

        /// The request is answered on a later frame: the work runs there and its result or error goes to the callback.
        internal static void Call<T>(bool login, Func<Account, T> work, Action<T> ok, Action<PlayFabError> fail)
        {
            Frames.Later(() =>
            {
                T result = default(T);
                PlayFabError error = null;
                try
                {
                    if (!Device.Online) throw Fail(PlayFabErrorCode.ServiceUnavailable, "Cannot connect to the server", 0);
                    Account me = null;
                    if (PlayerId != null) Accounts.TryGetValue(PlayerId, out me);
                    if (login && me == null) throw Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method", 401);
                    result = work(me);
                }
                catch (Refusal r) { error = r.Error; }
                if (error != null) { if (fail != null) fail(error); }
                else if (ok != null) ok(result);
            });
        }

        internal static string NewId() { return Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(); }

        internal static Account Find(string id)
        {
            Account a;
            if (string.IsNullOrEmpty(id) || !Accounts.TryGetValue(id, out a)) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
            return a;
        }

        internal static LoginResult LogIn(string key, Func<Account, bool> match, bool? create, Action<Account> link)
        {
            if (string.IsNullOrEmpty(key)) throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
            Account a = Accounts.Values.FirstOrDefault(match);
            if (a == null)
            {
                if (create != true) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                a = new Account { Id = NewId() };
                link(a);
                state[a.Id] = a;
                Save();
            }
            session = a.Id;
            sessionFile = stateFile;
            // The result sets only PlayFabId and SessionTicket. NewlyCreated stays false even when
            // the account was just made here, and EntityToken, InfoResultPayload and LastLoginTime
            // are left unset, whereas PlayFab's login result fills them.
            return new LoginResult { PlayFabId = a.Id, SessionTicket = a.Id + "-" + NewId() };
        }

        /// Links an id (device, Facebook, Google) to the player unless another account holds it.
        internal static T Link<T>(Account me, string key, Func<Account, bool> holds, Func<Account, bool> hasOther, Action<Account> link, T result)
        {
            if (string.IsNullOrEmpty(key)) throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
            if (Accounts.Values.Any(a => a != me && holds(a))) throw Fail(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Another account is already linked to this id");
            if (hasOther(me)) throw Fail(PlayFabErrorCode.AccountAlreadyLinked, "This account is already linked to another id");
            link(me);
            Save();
            return result;
        }

        internal static int Bal(Account a, string currency)
        {
            int v;
            return a.Money.TryGetValue(currency, out v) || Data.Currencies.TryGetValue(currency, out v) ? v : 0;
        }

        internal static Dictionary<string, int> Money(Account a)
        {
            return Data.Currencies.Keys.ToDictionary(c => c, c => Bal(a, c));
        }

        /// Changes a balance; refuses an unknown currency, a negative amount or too small a balance.
        internal static ModifyUserVirtualCurrencyResult Change(Account a, string currency, int amount, int sign)
        {
            if (currency == null || !Data.Currencies.ContainsKey(currency)) throw Fail(PlayFabErrorCode.InvalidVirtualCurrency, "Invalid virtual currency");
            if (amount < 0) throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
            if (Bal(a, currency) + sign * amount < 0) throw Fail(PlayFabErrorCode.InsufficientFunds, "Insufficient funds in " + currency);
            a.Money[currency] = Bal(a, currency) + sign * amount;
            Save();
            // Only BalanceChange is filled, and Balance, PlayFabId and VirtualCurrency stay unset,
            // unlike PlayFab's result, so a caller has to read the new balance some other way.
            return new ModifyUserVirtualCurrencyResult { BalanceChange = sign * amount };
        }

        internal static Item FindItem(string id) { return Data.Items.FirstOrDefault(i => i.ItemId == id); }

        internal static CatalogItem ToCatalog(Item i)
        {
            return new CatalogItem
            {
                ItemId = i.ItemId, ItemClass = i.ItemClass, CatalogVersion = Data.CatalogVersion, CustomData = i.CustomData,
                VirtualCurrencyPrices = i.Prices == null ? null : new Dictionary<string, uint>(i.Prices),
                Bundle = i.Gives == null && i.Bundled == null ? null : new CatalogItemBundleInfo
                {
                    BundledVirtualCurrencies = new Dictionary<string, uint>(i.Gives ?? new Dictionary<string, uint>()),
                    BundledItems = new List<string>(i.Bundled ?? new List<string>())
                }
            };
        }

        /// Grants the item, its bundled items and currencies; returns the new instances.
        internal static List<ItemInstance> Grant(Account a, Item item)
        {
            // The new instance has no CatalogVersion, though PlayFab sets one on every granted
            // item instance; Copy carries over only these same five fields.
            var got = new List<ItemInstance> { new ItemInstance { ItemId = item.ItemId, ItemClass = item.ItemClass, ItemInstanceId = NewId(), RemainingUses = item.Uses, PurchaseDate = Now } };
            a.Items.Add(got[0]);
            if (item.Gives != null) foreach (var g in item.Gives) a.Money[g.Key] = Bal(a, g.Key) + (int)g.Value;
            if (item.Bundled != null) foreach (var b in item.Bundled) { Item bi = FindItem(b); if (bi != null) got.AddRange(Grant(a, bi)); }
            return got;
        }

        internal static ItemInstance Copy(ItemInstance i)
        {
            return new ItemInstance { ItemId = i.ItemId, ItemClass = i.ItemClass, ItemInstanceId = i.ItemInstanceId, RemainingUses = i.RemainingUses, PurchaseDate = i.PurchaseDate };
        }
    }
}
