/*
 * Signs the player in to PlayFab with the Android device id, links Facebook or Google accounts to
 * that PlayFab account, and reports every outcome through static events. Init turns on account
 * creation and starts the device-id login. A successful login stores the PlayFab id and raises
 * OnLoginSuccess. This class's own handler then fetches account info, and that callback raises
 * OnPlayfabCallbackSuccess, which saves the account info and login pathway to PlayerPrefs. Link
 * requests arrive through CloudSync events. Each link handler unsubscribes on entry and
 * resubscribes when its attempt ends, so repeat requests are ignored meanwhile. An already-claimed
 * social account triggers a chain: unlink the device id, sign in with the social account, relink
 * the device id.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using PlayFab;
using PlayFab.Internal;
using PlayFab.ClientModels;
using Facebook.Unity;
using Global;
using System.Collections.Generic;

[RequireComponent(typeof(BackEnd.GooglePlusWrapper))]
[RequireComponent(typeof(BackEndManager))]
public class LoginController : MonoBehaviour
{
	/// <summary>
	/// Signatures for the static events declared below; listeners subscribe to those events rather
	/// than to an instance, so one handler hears results raised by any LoginController.
	/// </summary>
	public delegate void FacebookLinkFailEvent();
	public delegate void FacebookLinkSuccessEvent();
	public delegate void FailedLoginHandler(string message);
	public delegate void GoogleLinkFailEvent();
	public delegate void GoogleLinkSuccessEvent();
	public delegate void OnPlayfabLogin();
	public delegate void PlayFabErrorHandler(string message, PlayFabAPIMethods method);
	public delegate void StartSpinner();
	public delegate void SuccessfulLoginHandler(string path);
	public delegate void CallbackSuccess(string message, PlayFabAPIMethods method);

	/// <summary>
	/// Set in Start together with CBOnTokenRecieved and passed to the Google wrapper in
	/// LinkGoogleAccount, so that method must not run before Start.
	/// </summary>
	private string GOName;
	private string CBOnTokenRecieved;
	private const string APPKEY = "YOUR_APP_KEY";
	/// <summary>
	/// Sent as ServerAuthCode both when linking in SignOnWithGoogle and when signing in during the
	/// Google recovery chain, so it must be filled before either runs.
	/// </summary>
	private string googleToken = string.Empty;
	public static event SuccessfulLoginHandler OnLoginSuccess;
	public static event FailedLoginHandler OnLoginFail;
	public static event PlayFabErrorHandler OnPlayFabError;
	public static event CallbackSuccess OnPlayfabCallbackSuccess;
	public static event FacebookLinkSuccessEvent OnFacebookLinkSuccessEvent;
	public static event FacebookLinkFailEvent OnFacebookLinkFailEvent;
	public static event GoogleLinkSuccessEvent OnGoogleLinkSuccessEvent;
	public static event GoogleLinkFailEvent OnGoogleLinkFailEvent;
	public static event StartSpinner StartSpinnerRequest;
	public static event OnPlayfabLogin onPlayfabLogin;
	private BackEnd.GooglePlusWrapper gWrapper;
	/// <summary>
	/// Shared by all instances; GetDeviceId fills it and the device-id relink steps read it back.
	/// Awake, OnDeviceIDHasAccountError, OnLoginError and Logout reset it to empty.
	/// </summary>
	public static string androidID = string.Empty;
	public static string iosID = string.Empty;
	[System.NonSerialized]
	public LoginPathways LoginMethodUsed;
	[System.NonSerialized]
	public PlayFab.ClientModels.UserAccountInfo LoggedInUserInfo;
	/// <summary>
	/// False unless Init runs, so a direct StartDeviceIDLogin call sends CreateAccount = false and
	/// an unknown device gets AccountNotFound instead of a new account.
	/// </summary>
	private bool createNewAccount;

	public string GoogleToken
	{
		get { return this.googleToken; }
		set
		{
			// The null check lets the setter store a null without calling Equals on null; an equal
			// value returns early and leaves the field unchanged.
			if (this.googleToken != null && this.googleToken.Equals(value))
				return;

			this.googleToken = value;
		}
	}
	
	/// <summary>
	/// Numbering starts at 1, so googlePlus is 6; SaveLoginPathway stores the name ("googlePlus"),
	/// not the number.
	/// </summary>
	public enum LoginPathways { deviceId = 1, pf_username, facebook, gameCenter, pf_email, googlePlus }

	public bool testDailyNoTutorial;
	/// <summary>
	/// When true, a successful login also loads cloud script and raises onPlayfabLogin.
	/// </summary>
	public bool activateDaily;

	private void Awake()
	{
		LoginController.androidID = string.Empty;
		LoginController.iosID = string.Empty;

		// FB.Init completes asynchronously, so ActivateApp is deferred to its callback when the
		// SDK is not ready yet.
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
			FB.Init(delegate
			{
				FB.ActivateApp();
			}, null, null);
		}
	}

	private void Start()
	{			
		this.gWrapper = base.GetComponent<BackEnd.GooglePlusWrapper>();
		
		this.GOName = base.gameObject.name;
		this.CBOnTokenRecieved = "OnGoogleTokenReceived";
		
		// This instance listens to its own static events, so login success and failure raised from
		// anywhere feed the account-info save chain; OnDestroy removes these handlers.
		LoginController.OnLoginFail += this.HandleOnLoginFail;
		LoginController.OnLoginSuccess += this.HandleOnLoginSuccess;
		LoginController.OnPlayfabCallbackSuccess += this.HandleCallbackSuccess;
		// These subscriptions are what the link methods remove on entry and re-add when an attempt
		// finishes.
		CloudSync.OnFacebookLinkAccountEvent += new CloudSync.CallFacebookLinkAccount(LinkFacebookAccount);
		CloudSync.OnGoogleLinkAccountEvent += new CloudSync.CallGoogleLogin(LinkGoogleAccount);
	}
		
	public void Init()
	{
		this.createNewAccount = true;
		this.LoginMethodUsed = LoginPathways.deviceId;
		this.StartDeviceIDLogin();
	}	

	public void StartDeviceIDLogin()
	{
		// Offline, no PlayFab call is made and only OnLoginFail is raised with a message.
		if (InternetChecker.IsConnected(false))
		{
			if (this.GetDeviceId())
			{
				this.LoginMethodUsed = LoginPathways.deviceId;
				
				// If the id read back is null or empty, no request is sent and no event is raised.
				if (string.IsNullOrEmpty(LoginController.androidID) == false)
				{
					// Success continues in OnLoginResult and failure in OnDeviceIDHasAccountError;
					// whether a new account may be created comes from createNewAccount.
					PlayFabClientAPI.LoginWithAndroidDeviceID(new LoginWithAndroidDeviceIDRequest()
					{
						AndroidDeviceId = LoginController.androidID,
						TitleId = PlayFabSettings.TitleId,
						CreateAccount = this.createNewAccount,
					}, this.OnLoginResult, this.OnDeviceIDHasAccountError);
				}
			}
		}
		else
		{
			if ( OnLoginFail != null )
				OnLoginFail("An internet connection is required to login");
		}
	}
	
	/// <summary>
	/// Clears the cached ids so the next attempt reads them again. Only AccountNotFound is reported
	/// to listeners.
	/// </summary>
	public void OnDeviceIDHasAccountError(PlayFabError error)
	{
		LoginController.androidID = string.Empty;	
		LoginController.iosID = string.Empty;
		
		if(OnPlayFabError != null && error.Error == PlayFabErrorCode.AccountNotFound)
		{
			OnPlayFabError("No account matches this device id.", PlayFabAPIMethods.LoginWithDeviceId);
		}	
	}

	/// <summary>
	/// Returns true only for Android and iPhone player builds; the editor and desktop players get
	/// false.
	/// </summary>
	public bool CheckForSupportedMobilePlatform()
	{
		if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
		{
			return false;
		}

		return true;
	}

	private bool GetDeviceId()
	{
		if (this.CheckForSupportedMobilePlatform())
		{
			// Reads Settings.Secure "android_id" through JNI: the current activity gives the
			// content resolver, which is passed to Settings$Secure.getString. The method returns
			// true whatever string comes back, and the caller checks for empty.
			AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject objActivity = jclass.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject objResolver = objActivity.Call<AndroidJavaObject>("getContentResolver");

			AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
			LoginController.androidID = secure.CallStatic<string>("getString", objResolver, "android_id");
			
			return true;
		}
		else
		{
			// Unsupported platforms report through OnPlayFabError with the Generic method tag and
			// return false, so no login request follows.
			if (LoginController.OnPlayFabError != null)
			{
				LoginController.OnPlayFabError("Must be using android or ios platforms to use device id.", PlayFabAPIMethods.Generic);
			}

			return false;
		}
	}

	/// <summary>
	/// Same JNI chain as GetDeviceId, but static, with no platform check, and the id is returned
	/// instead of stored in androidID.
	/// </summary>
	public static string GetAndroidDeviceID()
	{
		AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject objActivity = jclass.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject objResolver = objActivity.Call<AndroidJavaObject>("getContentResolver");

		AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
		return secure.CallStatic<string>("getString", objResolver, "android_id");
	}
	
	/// <summary>
	/// Unsubscribing first drops further CloudSync Google requests until OnGoogleLinkSuccess or
	/// OnGoogleLinkError re-adds the handler. The object and callback names are set before GetToken
	/// so the token reply knows where to go.
	/// </summary>
	public void LinkGoogleAccount()
	{
		CloudSync.OnGoogleLinkAccountEvent -= new CloudSync.CallGoogleLogin(LinkGoogleAccount);
		this.gWrapper.Init();

		this.gWrapper.SetUnityObjectName(this.GOName);
		this.gWrapper.SetTokenRecievedCallback(this.CBOnTokenRecieved);
		this.gWrapper.GetToken();
	}
	
	public void SignOnWithGoogle()
	{
		this.LoginMethodUsed = LoginPathways.googlePlus;
		// Links the Google auth code to the PlayFab account currently signed in; GoogleToken must
		// already hold the code.
		PlayFabClientAPI.LinkGoogleAccount(new LinkGoogleAccountRequest { ServerAuthCode = this.GoogleToken }, OnGoogleLinkSuccess, OnGoogleLinkError);
	}
	
	private void OnGoogleLinkSuccess(LinkGoogleAccountResult result)
	{
		// Re-enables CloudSync Google link requests now that this attempt is done.
		CloudSync.OnGoogleLinkAccountEvent += new CloudSync.CallGoogleLogin(LinkGoogleAccount);
		if (OnGoogleLinkSuccessEvent != null)
		{
			OnGoogleLinkSuccessEvent();
		}
	}
	
	private void OnGoogleLinkError(PlayFabError error)
	{
		CloudSync.OnGoogleLinkAccountEvent += new CloudSync.CallGoogleLogin(LinkGoogleAccount);
		// These two codes start the recovery chain: unlink the device id, sign in with Google,
		// then relink the device id. Any other error raises the fail event straight away.
		if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed || error.Error == PlayFabErrorCode.AccountAlreadyLinked)
		{
			//unlink old device id account
			UnlinkAndroidDeviceIDRequest unlinkRequest = new UnlinkAndroidDeviceIDRequest();
			
			// The unlink request carries no id. Its success moves on to OnGoogleDeviceIDUnlinked;
			// its failure ends the chain with the Google fail event.
			PlayFabClientAPI.UnlinkAndroidDeviceID(
				unlinkRequest,
				OnGoogleDeviceIDUnlinked,
				(PlayFabError unlinkError) =>
				{ 
				   if (OnGoogleLinkFailEvent != null)
				   {
				   		OnGoogleLinkFailEvent();
				   }
				}
			);
		}
		else
		{
			if (OnGoogleLinkFailEvent != null)
			{
				OnGoogleLinkFailEvent();
			}
		}
	}
	
	private void OnGoogleDeviceIDUnlinked(UnlinkAndroidDeviceIDResult result)
	{
		//sign in with google account
		var reqGoogleLogin = new LoginWithGoogleAccountRequest
		{
			TitleId = PlayFabSettings.TitleId,
			CreateAccount = false,
			ServerAuthCode = this.GoogleToken
		};
		
		// CreateAccount is false, so this only switches the session to the PlayFab account that
		// already owns the Google login; any error raises the Google fail event.
		PlayFabClientAPI.LoginWithGoogleAccount(reqGoogleLogin, OnGoogleSignInResult,
		(PlayFabError error) =>
		{ 
			if (OnGoogleLinkFailEvent != null)
			{
				OnGoogleLinkFailEvent();
			}
		}
		);
	}
	
	private void OnGoogleSignInResult(LoginResult result)
	{
		//link device id account to this playfab account once its logged in
		LinkAndroidDeviceIDRequest reqLinkAndroidDeviceID = new LinkAndroidDeviceIDRequest();
		// Depends on androidID still holding the id read at device-id login; any of the resets
		// listed on the field empties it first.
		reqLinkAndroidDeviceID.AndroidDeviceId = LoginController.androidID;
			
		PlayFabClientAPI.LinkAndroidDeviceID(
        	reqLinkAndroidDeviceID,
        	(LinkAndroidDeviceIDResult androidResult) => 
			{
	            if (OnGoogleLinkSuccessEvent != null) 
				{
	                OnGoogleLinkSuccessEvent();
	            }
	        },
	        (PlayFabError error) => 
			{
	            if (OnGoogleLinkFailEvent != null) 
				{
	                OnGoogleLinkFailEvent();
	            }
	        }
		);	
	}
	
	
	
	
	public void StartGameCenterLogin()
	{		
		// A failed Game Center authentication raises no event.
		Social.localUser.Authenticate((bool success) =>
    	{
			if(success)
			{
				LoginWithGamecenter(Social.localUser.id);
			}
		});
	}

	private void LoginWithGamecenter(string token)
	{
		LoginMethodUsed = LoginPathways.gameCenter;
	}


	public void LinkFacebookAccount()
	{
		// Same unsubscribe-on-entry rule as LinkGoogleAccount; the handler comes back in
		// OnFacebookLoginCallback on error or cancel, or in LinkFacebook's callbacks.
		CloudSync.OnFacebookLinkAccountEvent -= new CloudSync.CallFacebookLinkAccount(LinkFacebookAccount);
		if (FB.IsInitialized)
		{
			OnFacebookInitComplete();
		}
		else
		{
			FB.Init(OnFacebookInitComplete, OnHideUnity);
		}
	}
	public void OnFacebookInitComplete()
	{
		// A player not yet logged in is asked for three read permissions and continues in
		// OnFacebookLoginCallback; an existing session links its current token straight away.
		if (!FB.IsLoggedIn)
		{
			FB.LogInWithReadPermissions(new List<string>() {"public_profile", "email", "user_friends" }, OnFacebookLoginCallback );
		}
		else
		{
			LinkFacebook(AccessToken.CurrentAccessToken.TokenString);		
		}
	}
	
	public void OnFacebookLoginCallback(ILoginResult result)
	{
		//Actions to perform if player logs in using Facebook
		if (result.Error != null || !FB.IsLoggedIn) CloudSync.OnFacebookLinkAccountEvent += new CloudSync.CallFacebookLinkAccount(LinkFacebookAccount);
		// An error and a cancel (no error but still not logged in) both raise OnPlayFabError first
		// and then OnFacebookLinkFailEvent; only the message differs.
		if (result.Error != null)
		{
			if (OnPlayFabError != null)
			{
				OnPlayFabError("Facebook Error: " + result.Error, PlayFabAPIMethods.Generic);
			}

			if (OnFacebookLinkFailEvent != null)
			{
				OnFacebookLinkFailEvent();
			}
		}
		else if (!FB.IsLoggedIn)
		{
			if (OnPlayFabError != null)
			{
				OnPlayFabError("Facebook Error: Login cancelled by Player", PlayFabAPIMethods.Generic);
			}

			if (OnFacebookLinkFailEvent != null)
			{
				OnFacebookLinkFailEvent();
			}
		}
		else
		{
			//LOGGED IN, SO NOW LINK TO THE PLAYFAB ACCOUNT
			this.LinkFacebook(AccessToken.CurrentAccessToken.TokenString);
		}
	}
	
	private void LinkFacebook(string token)
	{
		this.LoginMethodUsed = LoginPathways.facebook;
		// Links the Facebook token to the PlayFab account currently signed in; failure goes to
		// OnFacebookLinkError.
		PlayFabClientAPI.LinkFacebookAccount(new LinkFacebookAccountRequest { AccessToken = token }, 
			(LinkFacebookAccountResult result) => 
			{
				CloudSync.OnFacebookLinkAccountEvent += new CloudSync.CallFacebookLinkAccount(LinkFacebookAccount);
				if (OnFacebookLinkSuccessEvent != null)
				{
					OnFacebookLinkSuccessEvent();
				}
			},
			new System.Action<PlayFabError>(OnFacebookLinkError));
	}
	
	private void OnFacebookLinkError(PlayFabError error)
	{
		CloudSync.OnFacebookLinkAccountEvent += new CloudSync.CallFacebookLinkAccount(LinkFacebookAccount);
		// Same recovery chain as the Google path, but it ends with a Facebook sign-in; any other
		// error raises the Facebook fail event.
		if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed || error.Error == PlayFabErrorCode.AccountAlreadyLinked)
		{
			//unlink old device id account
			UnlinkAndroidDeviceIDRequest unlinkRequest = new UnlinkAndroidDeviceIDRequest();
			
			PlayFabClientAPI.UnlinkAndroidDeviceID(
				unlinkRequest,
				OnFacebookAndroidDeviceIDUnlinked,
				(PlayFabError unlinkError) =>
				{ 
				   if (OnFacebookLinkFailEvent != null)
				   {
				   		OnFacebookLinkFailEvent();
				   }
				}
			);
		}
		else
		{
			if (OnFacebookLinkFailEvent != null)
			{
				OnFacebookLinkFailEvent();
			}
		}
	}
	
	/// <summary>
	/// Signs in with the SDK's current access token, so the Facebook session from the link attempt
	/// must still be active.
	/// </summary>
	private void OnFacebookAndroidDeviceIDUnlinked(UnlinkAndroidDeviceIDResult result)
	{
		//sign in with facebook account
		var reqFacebookLogin = new LoginWithFacebookRequest
		{
			TitleId = PlayFabSettings.TitleId,
			CreateAccount = false,
			AccessToken = AccessToken.CurrentAccessToken.TokenString
		};
		
		PlayFabClientAPI.LoginWithFacebook(reqFacebookLogin, OnFacebookSignInResult,
		(PlayFabError error) =>
		{ 
			if (OnFacebookLinkFailEvent != null)
			{
				OnFacebookLinkFailEvent();
			}
		}
		);
	}
	
	private void OnFacebookIOSDeviceIDUnlinked(UnlinkIOSDeviceIDResult result)
	{
		//sign in with facebook account
		var reqFacebookLogin = new LoginWithFacebookRequest
		{
			TitleId = PlayFabSettings.TitleId,
			CreateAccount = false,
			AccessToken = AccessToken.CurrentAccessToken.TokenString
		};
		
		PlayFabClientAPI.LoginWithFacebook(reqFacebookLogin, OnFacebookSignInResult,
		(PlayFabError error) =>
		{ 
			if (OnFacebookLinkFailEvent != null)
			{
				OnFacebookLinkFailEvent();
			}
		}
		);
	}
	
	private void OnFacebookSignInResult(LoginResult result)
	{
		// The assignment inside the call sets GlobalVariables.UserID and stores that same id in
		// PlayerPrefs before the device id is relinked.
		PlayerPrefs.SetString(GlobalConstants.PLAYFAB_ID, GlobalVariables.UserID = result.PlayFabId);
		//link device id account to this playfab account once its logged in
		LinkAndroidDeviceIDRequest reqLinkAndroidDeviceID = new LinkAndroidDeviceIDRequest();
		reqLinkAndroidDeviceID.AndroidDeviceId = LoginController.androidID;
			
		PlayFabClientAPI.LinkAndroidDeviceID(
        	reqLinkAndroidDeviceID,
        	(LinkAndroidDeviceIDResult androidResult) => 
			{
	            if (OnFacebookLinkSuccessEvent != null) 
				{
	                OnFacebookLinkSuccessEvent();
	            }
	        },
	        (PlayFabError error) => 
			{
	            if (OnFacebookLinkFailEvent != null) 
				{
	                OnFacebookLinkFailEvent();
	            }
	        }
		);	
	}
	
	/// <summary>
	/// Passed to FB.Init as its hide-Unity callback and does nothing.
	/// </summary>
	public void OnHideUnity(bool isGameShown)
	{
	}
	
	/// <summary>
	/// The PlayFab id is saved before OnLoginSuccess fires, so listeners can read it. The session
	/// ticket is passed as the event's string; string.Format turns a null ticket into "".
	/// </summary>
	private void OnLoginResult(LoginResult result)
	{
		PlayerPrefs.SetString(GlobalConstants.PLAYFAB_ID, result.PlayFabId);
		
		if (OnLoginSuccess != null)
		{
			OnLoginSuccess(string.Format("{0}", result.SessionTicket));
		}	

		// With activateDaily false, login ends after OnLoginSuccess and onPlayfabLogin is not
		// raised.
		if(activateDaily)
		{
			UseCloudScript.LoadCloudscript();
			
			if(onPlayfabLogin != null)
			{
				onPlayfabLogin();
			}
		}
	}
	
	/// <summary>
	/// Maps the error to a user message, clears cached ids, logs out of Facebook and raises
	/// OnLoginFail. Each remove-then-add pair leaves exactly one CloudSync subscription whether or
	/// not the handler was attached, because removing an absent delegate is a no-op.
	/// </summary>
	private void OnLoginError(PlayFabError error)
    {
        string message = string.Empty;
        
		// Checks run in order, so an InvalidParams error listing both Password and Username
		// reports "Invalid Password".
		if (error.Error == PlayFabErrorCode.InvalidParams && error.ErrorDetails.ContainsKey("Password"))
        {
			message = "Invalid Password";
        }
        else if ((error.Error == PlayFabErrorCode.InvalidParams && error.ErrorDetails.ContainsKey("Username")) || error.Error == PlayFabErrorCode.InvalidUsername)
        {
            message = "Invalid Username";
        }
        else if (error.Error == PlayFabErrorCode.AccountNotFound)
        {
            message = "Account Not Found, you must have a linked PlayFab account. Start by registering a new account or using your device id";
        }
        else if (error.Error == PlayFabErrorCode.AccountBanned)
        {
            message = "Account Banned";
        }
        else if (error.Error == PlayFabErrorCode.InvalidUsernameOrPassword)
        {
            message = "Invalid Username or Password";
        }
        else 
		{
			// Fallback text, e.g. HttpCode 400 gives "Error 400: " followed by PlayFab's own
			// message.
			message = string.Format("Error {0}: {1}", error.HttpCode, error.ErrorMessage);
		}
		
		LoginController.androidID = string.Empty;
		LoginController.iosID = string.Empty;
			
		if(FB.IsLoggedIn)
		{
			FB.LogOut();	
		}

        if (OnLoginFail != null)
        {
            OnLoginFail(message);
        }
		
		CloudSync.OnGoogleLinkAccountEvent -= new CloudSync.CallGoogleLogin(LinkGoogleAccount);
		CloudSync.OnGoogleLinkAccountEvent += new CloudSync.CallGoogleLogin(LinkGoogleAccount);
		
		CloudSync.OnFacebookLinkAccountEvent -= new CloudSync.CallFacebookLinkAccount(LinkFacebookAccount);
		CloudSync.OnFacebookLinkAccountEvent += new CloudSync.CallFacebookLinkAccount(LinkFacebookAccount);
    }

	private void HandleCallbackSuccess(string message, PlayFabAPIMethods method)
	{
		// Only the GetAccountInfo success persists state; other methods reported through this
		// event are ignored here.
		if (method == PlayFabAPIMethods.GetAccountInfo)
		{
			this.SaveUserAccountInfo();
			this.SaveLoginPathway();
		}
	}

	private void HandleOnLoginSuccess(string message)
	{
		// Fetching account info after login leads to OnGetAccountInfoSuccess, which raises the
		// event that saves info and pathway.
		this.GetAccountInfo();
	}
    
    private void HandleOnLoginFail(string message)
    {
		// "Logout" is the exact string Logout raises; ordinary failure messages save nothing.
		if (message == "Logout")
		{
			this.SaveUserAccountInfo();	
			this.SaveLoginPathway();
		}
    }

	private void OnGetAccountInfoSuccess(GetAccountInfoResult result)
	{		
		// LoggedInUserInfo must be set before the event below, because its handler serializes this
		// field into PlayerPrefs.
		this.LoggedInUserInfo = result.AccountInfo;
		GlobalVariables.UserName = LoggedInUserInfo.TitleInfo.DisplayName;
		
		GlobalVariables.userCanCheckSocial = true;
		
		if (OnPlayfabCallbackSuccess != null)
		{
			OnPlayfabCallbackSuccess(string.Empty, PlayFabAPIMethods.GetAccountInfo);
		}
	}	

	private void OnPlayFabCallbackError(PlayFabError error)
	{		
		// Only the error message is forwarded, tagged Generic, so listeners cannot tell which call
		// failed.
		string message = error.ErrorMessage;

        if (OnPlayFabError != null)
        {
            OnPlayFabError(message, PlayFabAPIMethods.Generic);
        }
	}

	private void GetAccountInfo()
	{
		GetAccountInfoRequest req = new GetAccountInfoRequest();
		PlayFabClientAPI.GetAccountInfo(req, this.OnGetAccountInfoSuccess, this.OnPlayFabCallbackError); 
	}

	private void SaveUserAccountInfo()
	{
		// Stored as PlayFab JSON under "accountInfo"; whatever LoggedInUserInfo holds at the time
		// is written.
		var serializedObj = PlayFab.Json.PlayFabSimpleJson.SerializeObject(this.LoggedInUserInfo);
		PlayerPrefs.SetString(@"accountInfo", serializedObj);	
	}

	public void SaveLoginPathway()
	{
		PlayerPrefs.SetString(@"loginMethodUsed", this.LoginMethodUsed.ToString());
	}

	public void Logout()
	{
		// Raised first so HandleOnLoginFail saves account info and pathway before the ids are
		// cleared.
		OnLoginFail("Logout");
		
		LoginController.androidID = string.Empty;
		LoginController.iosID = string.Empty;
		
		// Logs out of Facebook only when the SDK is initialized and a session exists.
		if(FB.IsInitialized && FB.IsLoggedIn)
		{
			FB.LogOut();
		}
	}
	
	void OnApplicationPause(bool pauseStatus)
    {
        // Check the pauseStatus to see if we are in the foreground
        // or background
        if (!pauseStatus) 
		{
            //app resume
            if (FB.IsInitialized) 
			{
                // isInitCalled stops a second FB.Init while an earlier one is still pending;
                // ActivateApp then runs as the init callback.
                FB.ActivateApp();
            } 
			else if(!FB.isInitCalled)
			{
                //Handle FB.Init
                FB.Init( FB.ActivateApp, null, null);
            }
        }
    }

	void OnDestroy()
	{
		// The events are static, so without these removals they would keep calling into a
		// destroyed object.
		LoginController.OnLoginFail -= this.HandleOnLoginFail;
		LoginController.OnLoginSuccess -= this.HandleOnLoginSuccess;
		LoginController.OnPlayfabCallbackSuccess -= this.HandleCallbackSuccess;
		CloudSync.OnFacebookLinkAccountEvent -= new CloudSync.CallFacebookLinkAccount(LinkFacebookAccount);
		CloudSync.OnGoogleLinkAccountEvent -= new CloudSync.CallGoogleLogin(LinkGoogleAccount);
	}
}
