/*
 * Drives a cloud save pop-up: the upload and download buttons passed to Init open the window, and,
 * when Facebook is logged in, raise the static upload or download events that DataManager answers
 * with its own success and failure events. When not logged in, the window shows the Facebook login
 * button instead, and isUploading remembers which action was asked for so LoggedInSuccess can
 * resume it once LoginController reports a link. The BuyConfirmation loading overlay is turned on
 * when work starts and turned off by each result handler. Init must run before any button is used,
 * and OnDestroy removes the static subscriptions that Init adds.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MoveMissionMenu shows and hides the window through SetVisible, and the attribute guarantees that
/// GetComponent in Init finds it.
/// </summary>
[RequireComponent(typeof(MoveMissionMenu))]
public class CloudSync : MonoBehaviour
{

    [Header("Login")]
    public Button FacebookLogin;
    public Button GoogleLogin;

    private Button uploadButton, downloadButton;
    private MoveMissionMenu moveMenu;
    private GameObject infoText;
    private Button closeWindowButton, reUploadButton;

    private string pass;
    /// <summary>
    /// Set by the two pop-up openers and read by LoggedInSuccess to choose upload or download after
    /// a login.
    /// </summary>
    private bool isUploading;


    /// <summary>
    /// Static events let other components start a link or a transfer without a reference to this
    /// object; each one is raised only when it has a subscriber.
    /// </summary>
    public delegate void CallFacebookLinkAccount();
    public static event CallFacebookLinkAccount OnFacebookLinkAccountEvent;

    public delegate void CallGoogleLogin();
    public static event CallGoogleLogin OnGoogleLinkAccountEvent;

    public delegate void UploadToCloudEvent();
    public static event UploadToCloudEvent OnUploadToCloudEvent;

    public delegate void DownloadFromCloudEvent();
    public static event DownloadFromCloudEvent OnDownloadFromCloudEvent;

	/// <summary>
	/// The transform.Find calls search direct children by name, so children named InfoText,
	/// CloseMenuButton and ReUploadButton must exist, or Find returns null and the member access
	/// after it throws. Calling Init twice adds every listener and event handler twice, so each
	/// click or result would run its handler twice.
	/// </summary>
	public void Init(Button uploadBtn, Button downloadBtn)
    {
        //Subscribe to all needed events
        LoginController.OnFacebookLinkSuccessEvent += LoggedInSuccess;
        LoginController.OnFacebookLinkFailEvent += LoggedInError;
        LoginController.OnGoogleLinkSuccessEvent += LoggedInSuccess;
        LoginController.OnGoogleLinkFailEvent += LoggedInError;
        DataManager.OnDataUploadSucceded += DataUploadSucceded;
        DataManager.OnDataUploadFailed += DataUploadFailed;
        DataManager.OnDataDownloadSucceded += DataDownloadSucceded;
        DataManager.OnDataDownloadFailed += DataDownloadFailed;

        //Seeking, referencing and listennig to relevant components
        uploadButton = uploadBtn;
        downloadButton = downloadBtn;
        infoText = gameObject.transform.Find("InfoText").gameObject;
        moveMenu = GetComponent<MoveMissionMenu>();
        closeWindowButton = gameObject.transform.Find("CloseMenuButton").GetComponent<Button>();
        reUploadButton = gameObject.transform.Find("ReUploadButton").GetComponent<Button>();
        // Closing only hides the window; a transfer already requested keeps running, and its
        // result handler still updates the hidden window.
        closeWindowButton.onClick.AddListener(() => { moveMenu.SetVisible = false; });
        uploadButton.onClick.AddListener(() => { OpenUploadPopUp(); });
        downloadButton.onClick.AddListener(() => { OpenDownloadPopUp(); });
        // Re-upload skips the login check in OpenUploadPopUp; the button is made visible only on
        // the logged-in path or after a successful upload.
        reUploadButton.onClick.AddListener(() => { UploadContent(); });
        FacebookLogin.onClick.AddListener(() => { OnFacebookLogin(); });
    }

    private void OpenUploadPopUp()
    {
        // Must be set before any login can complete, so that LoggedInSuccess resumes the right
        // action.
        isUploading = true;

        if (Facebook.Unity.FB.IsLoggedIn)
        {
            infoText.SetActive(true);
            FacebookLogin.gameObject.SetActive(false);
            reUploadButton.gameObject.SetActive(true);
			BuyConfirmation.ShowLoading (true);
            // The result arrives later through DataUploadSucceded or DataUploadFailed, and both of
            // them turn off the loading overlay.
            UploadContent();
        }
        else
        {
            infoText.SetActive(true);
            FacebookLogin.gameObject.SetActive(true);
            reUploadButton.gameObject.SetActive(false);
        }

        moveMenu.SetVisible = true;
    }

    private void OpenDownloadPopUp()
    {
        isUploading = false;

        if (Facebook.Unity.FB.IsLoggedIn)
        {
            infoText.SetActive(true);
            FacebookLogin.gameObject.SetActive(false);
            reUploadButton.gameObject.SetActive(false);
			BuyConfirmation.ShowLoading (true);
            // Unlike the upload path, no status text is written before the download starts, so
            // infoText keeps whatever it showed last.
            DownloadContent();
        }
        else
        {
            infoText.SetActive(true);
            FacebookLogin.gameObject.SetActive(true);
            reUploadButton.gameObject.SetActive(false);
        }

        moveMenu.SetVisible = true;
    }

    private void OnFacebookLogin()
    {
		BuyConfirmation.ShowLoading (true);
        // Stays disabled until LoggedInError or a failed transfer makes it interactable again, so
        // repeated taps during a link do nothing.
        FacebookLogin.interactable = false;
        // Skips the gold reward on the next resume; DataManager.OnApplicationPause sets the flag
        // back to true on that resume instead of granting the reward.
        DataManager.shouldShowGoldScreen = false;
        if (OnFacebookLinkAccountEvent != null)
            OnFacebookLinkAccountEvent();
    }

    /// <summary>
    /// Handles success from both the Facebook and the Google link; the overlay stays on for the
    /// transfer that follows, and isUploading picks which one.
    /// </summary>
    private void LoggedInSuccess()
    {
		BuyConfirmation.ShowLoading (true);
        if (isUploading)
        {
            UploadContent();
        }
        else
        {
            DownloadContent();
        }
    }

    private void LoggedInError()
    {
        if (infoText != null)
        {
            infoText.SetActive(true);
            // Text entry 38 of the options table is the same one that the upload and download
            // failure handlers show.
            infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 38);
        }
        FacebookLogin.interactable = true;
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// Mirrors OnFacebookLogin but raises the Google link event; it also disables the Facebook
    /// button, which LoggedInError re-enables on failure.
    /// </summary>
    private void OnGoogleLogin()
    {
        BuyConfirmation.ShowLoading(true);
        FacebookLogin.interactable = false;
        DataManager.shouldShowGoldScreen = false;
        if (OnGoogleLinkAccountEvent != null)
            OnGoogleLinkAccountEvent();
    }

    private void UploadContent()
    {
        if(infoText != null)
        {
            infoText.SetActive(true);
            infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 39);
        }

        // DataManager subscribes UpdateCloudPrefs to this event in StartService; with no
        // subscriber the upload fails at once, so the overlay is turned off.
        if (OnUploadToCloudEvent != null)
            OnUploadToCloudEvent();
        else
            DataUploadFailed();
    }
    private void DataUploadSucceded()
    {
        BuyConfirmation.ShowLoading(false);
        if (infoText != null)
        {
            infoText.SetActive(true);
            infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 40);
        }
        // After a successful upload the login button is hidden and re-upload is offered instead.
        FacebookLogin.gameObject.SetActive(false);
        reUploadButton.gameObject.SetActive(true);
    }

    private void DataUploadFailed()
    {
        BuyConfirmation.ShowLoading(false);
        if (infoText != null)
        {
            infoText.SetActive(true);
            infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 38);
        }
        // A failed upload brings back the login button as the way to try again.
        FacebookLogin.gameObject.SetActive(true);
        reUploadButton.gameObject.SetActive(false);
        FacebookLogin.interactable = true;
    }

    private void DownloadContent()
    {
        FacebookLogin.gameObject.SetActive(false);
        reUploadButton.gameObject.SetActive(false);
        // DataManager answers this event with LoadCloudPrefs; with no subscriber the download
        // fails at once.
        if (OnDownloadFromCloudEvent != null)
            OnDownloadFromCloudEvent();
        else
            DataDownloadFailed();
    }

    private void DataDownloadSucceded()
    {
        BuyConfirmation.ShowLoading(false);
        if (infoText != null)
        {
            infoText.SetActive(true);
            infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 43);
        }
        // The close button is hidden after a successful download, and nothing in this class shows
        // it again.
        closeWindowButton.gameObject.SetActive(false);
    }

    private void DataDownloadFailed()
    {
        BuyConfirmation.ShowLoading(false);
        if (infoText != null)
        {
            infoText.SetActive(true);
            infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 38);
        }
        FacebookLogin.gameObject.SetActive(true);
        reUploadButton.gameObject.SetActive(false);
        FacebookLogin.interactable = true;
    }

    /// <summary>
    /// Removes the static subscriptions made in Init; static events would otherwise keep this
    /// destroyed object reachable and keep calling its handlers.
    /// </summary>
    void OnDestroy()
    {
        LoginController.OnFacebookLinkSuccessEvent -= LoggedInSuccess;
        LoginController.OnFacebookLinkFailEvent -= LoggedInError;
        LoginController.OnGoogleLinkSuccessEvent -= LoggedInSuccess;
        LoginController.OnGoogleLinkFailEvent -= LoggedInError;
        DataManager.OnDataUploadSucceded -= DataUploadSucceded;
        DataManager.OnDataUploadFailed -= DataUploadFailed;
        DataManager.OnDataDownloadSucceded -= DataDownloadSucceded;
        DataManager.OnDataDownloadFailed -= DataDownloadFailed;
    }
}
