// Stand-in for the game's server (PlayFab client API): the calls the game makes, answered on a later frame
// by the in-process server in Server.cs. Models are the members the game uses.
using System; using System.Collections.Generic; using System.Linq;
namespace PlayFab {
  using PlayFab.ClientModels;
  using S = StandIn.Server;
  public class PlayFabError {
    public PlayFabErrorCode Error; public string ErrorMessage; public Dictionary<string, List<string>> ErrorDetails; public int HttpCode;
  }
  public static class PlayFabSettings { public static string TitleId; }
  public enum PlayFabErrorCode { AccountAlreadyLinked, AccountBanned, AccountNotFound, InvalidParams, InvalidUsername, InvalidUsernameOrPassword, LinkedAccountAlreadyClaimed,
    ServiceUnavailable, NotAuthenticated, AccountNotLinked, InsufficientFunds, InvalidVirtualCurrency, ItemNotFound, WrongVirtualCurrency, WrongPrice, NoRemainingUses,
    UsersAlreadyFriends, InvalidReceipt, CloudScriptNotFound }
  public static class PlayFabClientAPI {
    public static bool IsClientLoggedIn() => S.PlayerId != null;

    /// <summary>
    /// The customData argument is dropped here and in every call below; the PlayFab SDK hands it
    /// back on the result object.
    /// </summary>
    public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(false, me => S.LogIn(request.AndroidDeviceId, a => a.Devices.Contains(request.AndroidDeviceId), request.CreateAccount, a => a.Devices.Add(request.AndroidDeviceId)), resultCallback, errorCallback);
    public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(false, me => S.LogIn(request.AccessToken, a => a.Facebook == request.AccessToken, request.CreateAccount, a => a.Facebook = request.AccessToken), resultCallback, errorCallback);
    public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(false, me => S.LogIn(request.ServerAuthCode, a => a.Google == request.ServerAuthCode, request.CreateAccount, a => a.Google = request.ServerAuthCode), resultCallback, errorCallback);

    public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) {
      string id = request.AndroidDeviceId;
      S.Call(true, me => S.Link(me, id, a => a.Devices.Contains(id), a => false, a => { if (!a.Devices.Contains(id)) a.Devices.Add(id); }, new LinkAndroidDeviceIDResult()), resultCallback, errorCallback);
    }
    public static void UnlinkAndroidDeviceID(UnlinkAndroidDeviceIDRequest request, Action<UnlinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => {
        // Every linked device id is cleared at once. PlayFab unlinks only one: the device id named
        // in the request, or else the last one signed in with.
        if (me.Devices.Count == 0) throw S.Fail(PlayFabErrorCode.AccountNotLinked, "No device id is linked to this account");
        me.Devices.Clear(); S.Save(); return new UnlinkAndroidDeviceIDResult();
      }, resultCallback, errorCallback);
    public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) {
      string id = request.AccessToken;
      S.Call(true, me => S.Link(me, id, a => a.Facebook == id, a => a.Facebook != null && a.Facebook != id, a => a.Facebook = id, new LinkFacebookAccountResult()), resultCallback, errorCallback);
    }
    public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) {
      string id = request.ServerAuthCode;
      S.Call(true, me => S.Link(me, id, a => a.Google == id, a => a.Google != null && a.Google != id, a => a.Google = id, new LinkGoogleAccountResult()), resultCallback, errorCallback);
    }
    public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => new GetAccountInfoResult { AccountInfo = new UserAccountInfo { PlayFabId = me.Id, TitleInfo = new UserTitleInfo() } }, resultCallback, errorCallback);

    public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => {
        if (request.Data != null) foreach (var d in request.Data) { if (d.Value == null) me.Data.Remove(d.Key); else me.Data[d.Key] = d.Value; }
        S.Save(); return new UpdateUserDataResult();
      }, resultCallback, errorCallback);
    public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => new GetUserDataResult { Data = (string.IsNullOrEmpty(request.PlayFabId) ? me : S.Find(request.PlayFabId)).Data.ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value }) },
        resultCallback, errorCallback);
    public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => new GetTitleDataResult { Data = S.Data.TitleData.Where(d => request.Keys == null || request.Keys.Contains(d.Key)).ToDictionary(d => d.Key, d => d.Value) },
        resultCallback, errorCallback);
    public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => {
        // Only this one function name gets an answer, and any other fails with
        // CloudScriptNotFound; PlayFab runs whichever function the title's script defines.
        if (request.FunctionName != "getServerTime") throw S.Fail(PlayFabErrorCode.CloudScriptNotFound, "No function named " + request.FunctionName + " was found");
        return new ExecuteCloudScriptResult { FunctionResult = S.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture) };
      }, resultCallback, errorCallback);

    public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => new GetUserInventoryResult { Inventory = me.Items.Select(S.Copy).ToList(), VirtualCurrency = S.Money(me) }, resultCallback, errorCallback);
    public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => {
        if (request.InfoRequestParameters == null) throw S.Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
        return new GetPlayerCombinedInfoResult { InfoResultPayload = new GetPlayerCombinedInfoResultPayload { UserVirtualCurrency = request.InfoRequestParameters.GetUserVirtualCurrency ? S.Money(me) : null } };
      }, resultCallback, errorCallback);
    public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => S.Change(me, request.VirtualCurrency, request.Amount, 1), resultCallback, errorCallback);
    public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => S.Change(me, request.VirtualCurrency, request.Amount, -1), resultCallback, errorCallback);
    public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => new GetCatalogItemsResult { Catalog = S.Data.Items.Select(S.ToCatalog).ToList() }, resultCallback, errorCallback);
    public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => {
        var item = S.FindItem(request.ItemId);
        if (item == null || !string.IsNullOrEmpty(request.CatalogVersion) && request.CatalogVersion != S.Data.CatalogVersion) throw S.Fail(PlayFabErrorCode.ItemNotFound, "Item not found");
        uint price;
        if (item.Prices == null || request.VirtualCurrency == null || !item.Prices.TryGetValue(request.VirtualCurrency, out price)) throw S.Fail(PlayFabErrorCode.WrongVirtualCurrency, "The item is not sold for " + request.VirtualCurrency);
        if (request.Price != price) throw S.Fail(PlayFabErrorCode.WrongPrice, "The price does not match the catalog");
        if (S.Bal(me, request.VirtualCurrency) < price) throw S.Fail(PlayFabErrorCode.InsufficientFunds, "Insufficient funds in " + request.VirtualCurrency);
        me.Money[request.VirtualCurrency] = S.Bal(me, request.VirtualCurrency) - (int)price;
        var items = S.Grant(me, item);
        S.Save(); return new PurchaseItemResult { Items = items.Select(S.Copy).ToList() };
      }, resultCallback, errorCallback);
    public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => {
        var it = me.Items.FirstOrDefault(i => i.ItemInstanceId == request.ItemInstanceId);
        if (it == null) throw S.Fail(PlayFabErrorCode.ItemNotFound, "Item instance not found");
        if (request.ConsumeCount < 1 || it.RemainingUses < request.ConsumeCount) throw S.Fail(PlayFabErrorCode.NoRemainingUses, "Not enough uses left");
        if (it.RemainingUses == null) return new ConsumeItemResult();   // a durable item is never used up
        it.RemainingUses -= request.ConsumeCount;
        if (it.RemainingUses == 0) me.Items.Remove(it);
        S.Save(); return new ConsumeItemResult();
      }, resultCallback, errorCallback);
    // A purchase check stays in force: no receipt is ever accepted.
    public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call<ValidateGooglePlayPurchaseResult>(true, me => { throw S.Fail(PlayFabErrorCode.InvalidReceipt, "The receipt could not be validated"); }, resultCallback, errorCallback);

    public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => {
        if (request.Statistics == null || request.Statistics.Count == 0 || request.Statistics.Any(st => string.IsNullOrEmpty(st.StatisticName))) throw S.Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
        // Each sent value simply replaces the stored one; PlayFab combines it with the stored
        // value using the aggregation set for that statistic (last, min, max or sum).
        foreach (var st in request.Statistics) me.Stats[st.StatisticName] = st.Value;
        S.Save(); return new UpdatePlayerStatisticsResult();
      }, resultCallback, errorCallback);
    // The player and the friends that have the statistic, best first; Position counts from 0.
    public static void GetFriendLeaderboard(GetFriendLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => new GetLeaderboardResult { Leaderboard = me.Friends.Concat(new[] { me.Id }).Where(id => S.Accounts.ContainsKey(id)).Select(id => S.Accounts[id])
          .Where(a => a.Stats.ContainsKey(request.StatisticName ?? "")).OrderByDescending(a => a.Stats[request.StatisticName]).Take(request.MaxResultsCount ?? 100)
          .Select((a, i) => new PlayerLeaderboardEntry { PlayFabId = a.Id, StatValue = a.Stats[request.StatisticName], Position = i }).ToList() }, resultCallback, errorCallback);
    public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => new GetFriendsListResult { Friends = me.Friends.Where(id => S.Accounts.ContainsKey(id)).Select(id => new FriendInfo { FriendPlayFabId = id }).ToList() }, resultCallback, errorCallback);
    public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => {
        var f = S.Find(request.FriendPlayFabId);
        if (f == me) throw S.Fail(PlayFabErrorCode.InvalidParams, "A player cannot add themselves");
        if (me.Friends.Contains(f.Id)) throw S.Fail(PlayFabErrorCode.UsersAlreadyFriends, "The users are already friends");
        me.Friends.Add(f.Id); S.Save(); return new AddFriendResult();
      }, resultCallback, errorCallback);
    public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
      S.Call(true, me => {
        if (!me.Friends.Remove(request.FriendPlayFabId ?? "")) throw S.Fail(PlayFabErrorCode.AccountNotFound, "Not on the friend list");
        S.Save(); return new RemoveFriendResult();
      }, resultCallback, errorCallback);
  }
}
namespace PlayFab.Json { public static class PlayFabSimpleJson { public static string SerializeObject(object json) => Newtonsoft.Json.JsonConvert.SerializeObject(json); } }
namespace PlayFab.Internal { public enum PlayFabAPIMethods { Generic, GetAccountInfo, LoginWithDeviceId } }
namespace PlayFab.MultiplayerModels { internal sealed class NamespaceAnchor { } }   // `using PlayFab.MultiplayerModels;` only
namespace PlayFab.ClientModels {
 public class AddFriendRequest { public string FriendPlayFabId; } public class AddFriendResult {}
 public class AddUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }
 public class SubtractUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }
 public class ModifyUserVirtualCurrencyResult { public int BalanceChange; }
 public class ConsumeItemRequest { public int ConsumeCount; public string ItemInstanceId; } public class ConsumeItemResult {}
 public class ExecuteCloudScriptRequest { public string FunctionName; } public class ExecuteCloudScriptResult { public object FunctionResult; }
 public class GetAccountInfoRequest {} public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
 public class UserAccountInfo { public string PlayFabId; public UserTitleInfo TitleInfo; } public class UserTitleInfo { public string DisplayName; }
 public class GetCatalogItemsRequest {} public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
 public class CatalogItem { public string ItemId; public string ItemClass; public string CatalogVersion; public string CustomData; public Dictionary<string, uint> VirtualCurrencyPrices; public CatalogItemBundleInfo Bundle; }
 public class CatalogItemBundleInfo { public Dictionary<string, uint> BundledVirtualCurrencies; public List<string> BundledItems; }
 public class ItemInstance { public string ItemId; public string ItemClass; public string ItemInstanceId; public int? RemainingUses; public DateTime? PurchaseDate; }
 public class GetFriendLeaderboardRequest { public bool? IncludeFacebookFriends; public bool? IncludeSteamFriends; public int? MaxResultsCount; public string StatisticName; }
 public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
 public class PlayerLeaderboardEntry { public string DisplayName; public string PlayFabId; public int Position; public int StatValue; }
 public class GetFriendsListRequest { public bool? IncludeFacebookFriends; } public class GetFriendsListResult { public List<FriendInfo> Friends; }
 public class FriendInfo { public string FriendPlayFabId; public string TitleDisplayName; public string Username; }
 public class GetPlayerCombinedInfoRequest { public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
 public class GetPlayerCombinedInfoRequestParams { public bool GetUserVirtualCurrency; }
 public class GetPlayerCombinedInfoResult { public GetPlayerCombinedInfoResultPayload InfoResultPayload; }
 public class GetPlayerCombinedInfoResultPayload { public Dictionary<string, int> UserVirtualCurrency; }
 public class GetTitleDataRequest { public List<string> Keys; } public class GetTitleDataResult { public Dictionary<string, string> Data; }
 public class GetUserDataRequest { public string PlayFabId; } public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
 public class UserDataRecord { public string Value; }
 public class GetUserInventoryRequest {} public class GetUserInventoryResult { public List<ItemInstance> Inventory; public Dictionary<string, int> VirtualCurrency; }
 public class LinkAndroidDeviceIDRequest { public string AndroidDeviceId; } public class LinkAndroidDeviceIDResult {}
 public class LinkFacebookAccountRequest { public string AccessToken; } public class LinkFacebookAccountResult {}
 public class LinkGoogleAccountRequest { public string ServerAuthCode; } public class LinkGoogleAccountResult {}
 public class LoginWithAndroidDeviceIDRequest { public string AndroidDeviceId; public string TitleId; public bool? CreateAccount; }
 public class LoginWithFacebookRequest { public string AccessToken; public string TitleId; public bool? CreateAccount; }
 public class LoginWithGoogleAccountRequest { public string ServerAuthCode; public string TitleId; public bool? CreateAccount; }
 public class LoginResult { public string PlayFabId; public string SessionTicket; }
 public class RemoveFriendRequest { public string FriendPlayFabId; } public class RemoveFriendResult {}
 public class UnlinkAndroidDeviceIDRequest {} public class UnlinkAndroidDeviceIDResult {} public class UnlinkIOSDeviceIDResult {}
 public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; } public class UpdatePlayerStatisticsResult {}
 public class StatisticUpdate { public string StatisticName; public int Value; }
 public class UpdateUserDataRequest { public Dictionary<string, string> Data; } public class UpdateUserDataResult {}
 public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson; public string Signature; public string CurrencyCode; public uint? PurchasePrice; } public class ValidateGooglePlayPurchaseResult {} public class ValidateIOSReceiptResult {}
 public class PurchaseItemRequest { public string CatalogVersion; public string ItemId; public int Price; public string VirtualCurrency; } public class PurchaseItemResult { public List<ItemInstance> Items; }
}
