/*
 * Runs the options window: language, notification, sound and music toggles, outside links, and
 * sub-panels for credits, statistics and help, with cloud upload and download handled by a
 * separately instantiated window. Each toggle is an int in PlayerPrefs, where 1 means on, 0 means
 * off and a missing key counts as on. Every click handler flips the stored value and then calls a
 * matching Update method, which redraws the button and pushes the state into global audio or
 * notification flags. One shared close button first destroys the window; opening a sub-panel
 * rebinds it so it returns to the info panel instead. The SetVisibility property raises
 * OnVisibilityChanged for listeners registered through GlobalVariables.visibilityItems.
 */
using UnityEngine;
using UnityEngine.UI;
using Global;
using GameAnalyticsSDK;

public class OptionsController : MonoBehaviour, ISetVisibility
{         
    #region PublicVariables
    [Header("Language")]
    public Button LanguageButton;
    public Image PlaceHolderFlag;
    public Sprite SpanishFlag;
    public Sprite EnglishFlag;
    public Sprite GermanFlag;

    [Header("Options")]
    public Button NotificationsButton;
    public Button RateButton;

    [Header("Sounds")]
    public Button SFXButton;
    public Button MusicButton;

    [Header("Social")]
    public Button FacebookButton;
    public Button TwitterButton;
    public Button ContactButton;

    [Header("Misc")]
    public GameObject InfoContainer;
    public GameObject CreditsContainer;
    public GameObject StatisticsContainer;
    public GameObject HelpContainer;
    public GameObject CloudDataWindowPrefab;

    [Header("Misc Buttons")]
    public Button CloseWindowButton;
    public Button CreditsButton;
    public Button HelpButton;
    public Button StatisticsButton;

    [Header("Texts")]
    public Text userID;
    public Text RestartGameLabel;
    #endregion

    #region PrivateVariables
            
    /// <summary>
    /// Created with Instantiate and no parent, so it does not belong to this window. OnDestroy
    /// removes it explicitly.
    /// </summary>
    private GameObject cloudDataWindowGO;

    private Button uploadButton;
    private Button downloadButton;
    #endregion

    #region Delegate
    private bool isVisible;
    /// <summary>
    /// A single args object is reused for every visibility event, and each raise overwrites its
    /// isVisible field.
    /// </summary>
    private VisibilityArgs args = new VisibilityArgs();
    public event System.EventHandler<VisibilityArgs> OnVisibilityChanged;
    #endregion

    #region GeneralMethods
    /// <summary>
    /// The upload and download buttons must be found before Init receives them. The toggle Update
    /// calls read PlayerPrefs, so they show whatever was stored before this window opened.
    /// </summary>
    void Start()
    {
        GlobalVariables.visibilityItems.Add(this);
        // Listeners to the visibility event get this window's Canvas through the shared args.
        args.canvas = gameObject.GetComponent<Canvas>();
        SetOnClicks();
        CheckInitialLanguage();
        UpdateNotificationButton();
        UpdateMusicButton();
        UpdateSFXButton();
        UpdateUserIDText();
        uploadButton = InfoContainer.transform.Find("CloudUploadButton").GetComponent<Button>();
        downloadButton = InfoContainer.transform.Find("CloudDownloadButton").GetComponent<Button>();
        cloudDataWindowGO = Instantiate(CloudDataWindowPrefab);
        cloudDataWindowGO.GetComponent<CloudSync>().Init(uploadButton, downloadButton);
    }

    void SetOnClicks()
    {
        // Default close action destroys the whole window, and OnDestroy then removes the cloud
        // window. The sub-panel handlers below swap this listener out and back.
        CloseWindowButton.onClick.AddListener(() => {
            Destroy(gameObject);
        }
        );

        LanguageButton.onClick.AddListener(ChangeLanguage);
        NotificationsButton.onClick.AddListener(ChangeNotifications);
        RateButton.onClick.AddListener(OpenMarket);

        FacebookButton.onClick.AddListener(OpenFacebook);
        TwitterButton.onClick.AddListener(OpenTwitter);
        ContactButton.onClick.AddListener(OpenEmail);

        SFXButton.onClick.AddListener(OnSFXClick);
        MusicButton.onClick.AddListener(OnMusicClick);
        
        CreditsButton.onClick.AddListener(OnCreditsClicked);
        StatisticsButton.onClick.AddListener(OnStatisticsClicked);
        HelpButton.onClick.AddListener(OnHelpClicked);
    }

    void UpdateUserIDText()
    {
        userID.text = GlobalVariables.UserID;
    }

    /// <summary>
    /// Stored 1 becomes 0 and any other stored value becomes 1. A missing key counts as on, so the
    /// first click writes 0 (muted).
    /// </summary>
    void OnSFXClick()
    {
        if (PlayerPrefs.HasKey(GlobalConstants.SFX))
        {
            if (PlayerPrefs.GetInt(GlobalConstants.SFX) == 1)
            {
                PlayerPrefs.SetInt(GlobalConstants.SFX, 0);
            }
            else
            {
                PlayerPrefs.SetInt(GlobalConstants.SFX, 1);
            }
        }
        else
        {
            PlayerPrefs.SetInt(GlobalConstants.SFX, 0);
        }

        UpdateSFXButton();
    }

    /// <summary>
    /// Does nothing when the key is missing, so the button keeps its default sprite and the audio
    /// manager is not told anything.
    /// </summary>
    void UpdateSFXButton()
    {
        if (PlayerPrefs.HasKey(GlobalConstants.SFX))
        {
            if (PlayerPrefs.GetInt(GlobalConstants.SFX) == 0)
            {
                // The pressed sprite marks the muted state and the disabled sprite marks the
                // audible state.
                SFXButton.GetComponent<Image>().sprite = SFXButton.spriteState.pressedSprite;
                GlobalVariables.isFXMuted = true;
                GlobalVariables.audioManagerScript.MuteAllSounds(true);
            }
            else
            {
                SFXButton.GetComponent<Image>().sprite = SFXButton.spriteState.disabledSprite;
                GlobalVariables.isFXMuted = false;
                GlobalVariables.audioManagerScript.MuteAllSounds(false);
            }
        }
    }

    /// <summary>
    /// Follows the same toggle rules as OnSFXClick, using the music key.
    /// </summary>
    void OnMusicClick()
    {
        if (PlayerPrefs.HasKey(GlobalConstants.MUSIC))
        {
            if (PlayerPrefs.GetInt(GlobalConstants.MUSIC) == 1)
            {
                PlayerPrefs.SetInt(GlobalConstants.MUSIC, 0);
            }
            else
            {
                PlayerPrefs.SetInt(GlobalConstants.MUSIC, 1);
            }
        }
        else
        {
            PlayerPrefs.SetInt(GlobalConstants.MUSIC, 0);
        }

        UpdateMusicButton();
    }

    /// <summary>
    /// Like UpdateSFXButton, it leaves the button and the music state alone when the key has never
    /// been written.
    /// </summary>
    void UpdateMusicButton()
    {
        if (PlayerPrefs.HasKey(GlobalConstants.MUSIC))
        {
            if (PlayerPrefs.GetInt(GlobalConstants.MUSIC) == 0)
            {
                MusicButton.GetComponent<Image>().sprite   = MusicButton.spriteState.pressedSprite;
                GlobalVariables.isMusicMuted = true;
                GlobalVariables.audioManagerScript.MuteMusic(true);
            }
            else
            {
                MusicButton.GetComponent<Image>().sprite = MusicButton.spriteState.disabledSprite;
                GlobalVariables.isMusicMuted = false;
                GlobalVariables.audioManagerScript.MuteMusic(false);
            }
        }
    }

    /// <summary>
    /// Only shows the current language's flag and restart label. A language other than these three
    /// changes nothing.
    /// </summary>
    void CheckInitialLanguage()
    {
        switch (LM.selectedLanguage)
        {
            case LM.LANGUAGES.SPANISH:
                PlaceHolderFlag.sprite = SpanishFlag;
                RestartGameLabel.text = LM.GetText(GlobalConstants.T_OPTIONS, 30);
                break;

            case LM.LANGUAGES.ENGLISH:
                PlaceHolderFlag.sprite = EnglishFlag;
                RestartGameLabel.text = LM.GetText(GlobalConstants.T_OPTIONS, 50);
                break;

            case LM.LANGUAGES.GERMAN:
                PlaceHolderFlag.sprite = GermanFlag;
                RestartGameLabel.text = LM.GetText(GlobalConstants.T_OPTIONS, 49);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Cycles Spanish to English to German and back to Spanish, showing the next flag and label and
    /// storing 1, 2 or 0. The restart label suggests the rest of the interface keeps the old
    /// language until the game restarts.
    /// </summary>
    void ChangeLanguage()
    {
        switch (LM.selectedLanguage)
        {
            case LM.LANGUAGES.SPANISH:
                PlaceHolderFlag.sprite = EnglishFlag;
                RestartGameLabel.text = LM.GetText(GlobalConstants.T_OPTIONS, 50);
                PlayerPrefs.SetInt(GlobalConstants.LANGUAGE_SELECTED, 1);
                break;

            case LM.LANGUAGES.ENGLISH:
                PlaceHolderFlag.sprite = GermanFlag;
                RestartGameLabel.text = LM.GetText(GlobalConstants.T_OPTIONS, 49);
                PlayerPrefs.SetInt(GlobalConstants.LANGUAGE_SELECTED, 2);
                break;

            case LM.LANGUAGES.GERMAN:
                PlaceHolderFlag.sprite = SpanishFlag;
                RestartGameLabel.text = LM.GetText(GlobalConstants.T_OPTIONS, 30);
                PlayerPrefs.SetInt(GlobalConstants.LANGUAGE_SELECTED, 0);
                break;

            default:
                break;
        }
        // The stored int is cast straight to the enum, so 0, 1 and 2 must be the values of
        // SPANISH, ENGLISH and GERMAN. In the default case nothing is written, and
        // PlayerPrefs.GetInt returns 0 for a missing key.
        LM.selectedLanguage = (LM.LANGUAGES)PlayerPrefs.GetInt(GlobalConstants.LANGUAGE_SELECTED);
    }

    /// <summary>
    /// Toggles with the same rules as sound, and also sets the global notification flag. Turning
    /// notifications off cancels every scheduled local notification, while turning them on
    /// schedules none here.
    /// </summary>
    void ChangeNotifications()
    {
        if (PlayerPrefs.HasKey(GlobalConstants.NOTIFICATIONS))
        {
            if (PlayerPrefs.GetInt(GlobalConstants.NOTIFICATIONS) == 1)
            {
                PlayerPrefs.SetInt(GlobalConstants.NOTIFICATIONS, 0);
                BackEndManager.areNotificationsActive = false;
                NPBinding.NotificationService.CancelAllLocalNotification();
            }

            else
            {
                PlayerPrefs.SetInt(GlobalConstants.NOTIFICATIONS, 1);
                BackEndManager.areNotificationsActive = true;
            }
        }

        else
        {
            PlayerPrefs.SetInt(GlobalConstants.NOTIFICATIONS, 0);
            BackEndManager.areNotificationsActive = false;
            NPBinding.NotificationService.CancelAllLocalNotification();

        }
        UpdateNotificationButton();
    }

    /// <summary>
    /// Sets both the sprite and the button's "Text" child label from the options text table. A
    /// missing key leaves both unchanged.
    /// </summary>
    void UpdateNotificationButton()
    {
        if (PlayerPrefs.HasKey(GlobalConstants.NOTIFICATIONS))
        {
            if (PlayerPrefs.GetInt(GlobalConstants.NOTIFICATIONS) == 0)
            {
                NotificationsButton.GetComponent<Image>().sprite = NotificationsButton.spriteState.pressedSprite;
                NotificationsButton.transform.Find("Text").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_OPTIONS, 9);
            }
            else
            {
                NotificationsButton.GetComponent<Image>().sprite = NotificationsButton.spriteState.disabledSprite;
                NotificationsButton.transform.Find("Text").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_OPTIONS, 8);
            }
        }
    }

    /// <summary>
    /// Opens a store page through a URI scheme, so the result depends on an app on the device
    /// handling it.
    /// </summary>
    void OpenMarket()
    {     
        Application.OpenURL("market://details?id=com.example.pirates");
    }

    void OpenFacebook()
    {
        Application.OpenURL("fb://profile/100000000000000");
    }

    void OpenTwitter()
    {
        Application.OpenURL("twitter://user?screen_name=ExampleStudio");
    }

    void OpenEmail()
    {
        Application.OpenURL("mailto:team@studio.example");
    }

    /// <summary>
    /// Shows credits in place of the info panel and rebinds the close button so it returns to info
    /// instead of destroying the window. RemoveAllListeners clears only listeners added in code, so
    /// listeners assigned in the inspector would still fire.
    /// </summary>
    void OnCreditsClicked()
    {
        InfoContainer.SetActive(false);
        CreditsContainer.SetActive(true);

        CloseWindowButton.onClick.RemoveAllListeners();
        CloseWindowButton.onClick.AddListener(() => {
            HideCredits();
        }
        );
    }
    /// <summary>
    /// Undoes OnCreditsClicked and restores the default close action that destroys the window.
    /// </summary>
    void HideCredits()
    {
        CreditsContainer.SetActive(false);
        InfoContainer.SetActive(true);

        CloseWindowButton.onClick.RemoveAllListeners();
        CloseWindowButton.onClick.AddListener(() => {
            Destroy(gameObject);
        }
        );
    }
    void OnStatisticsClicked()
    {
        // Refreshes the statistics before their panel is shown.
        StatisticsManager.UpdateData();

        InfoContainer.SetActive(false);
        StatisticsContainer.SetActive(true);

        CloseWindowButton.onClick.RemoveAllListeners();
        CloseWindowButton.onClick.AddListener(() => {
            HideStatistics();
        }
        );
    }

    void HideStatistics()
    {
        StatisticsContainer.SetActive(false);
        InfoContainer.SetActive(true);

        CloseWindowButton.onClick.RemoveAllListeners();
        CloseWindowButton.onClick.AddListener(() => {
            Destroy(gameObject);
        }
        );
    }

    void OnHelpClicked()
    {
        // Sends an analytics design event each time the help panel is opened.
        GameAnalytics.NewDesignEvent("Options:HelpMenu");
        InfoContainer.SetActive(false);
        HelpContainer.SetActive(true);

        CloseWindowButton.onClick.RemoveAllListeners();
        CloseWindowButton.onClick.AddListener(() => {
            HideHelp();
        }
        );
    }

    void HideHelp()
    {
        InfoContainer.SetActive(true);
        HelpContainer.SetActive(false);

        CloseWindowButton.onClick.RemoveAllListeners();
        CloseWindowButton.onClick.AddListener(() => {
            Destroy(gameObject);
        }
        );
    }

    /// <summary>
    /// The cloud window is a separate root object, so it would outlive this window without this
    /// step.
    /// </summary>
    void OnDestroy()
    {
        if(cloudDataWindowGO != null)
        {
            Destroy(cloudDataWindowGO);
        }
    }
    #endregion

    #region Delegate Methods

    /// <summary>
    /// The setter stores the flag, copies it into the shared args and raises the event. The getter
    /// only returns the stored flag.
    /// </summary>
    public bool SetVisibility
    {
        get
        {
            return this.isVisible;
        }
        set
        {
            this.isVisible = value;
            this.args.isVisible = value;

            if (OnVisibilityChanged != null)
                OnVisibilityChanged(this, args);
        }
    }

    /// <summary>
    /// GetInvocationList returns an array copy, so removing each handler while looping over it is
    /// allowed and leaves the event empty.
    /// </summary>
    public void UnsuscribeFromAllDelegates()
    {
        if (OnVisibilityChanged != null)
            foreach (System.Delegate d in OnVisibilityChanged.GetInvocationList())
                OnVisibilityChanged -= d as System.EventHandler<VisibilityArgs>;
    }
    #endregion
}
