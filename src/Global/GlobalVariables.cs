/*
 * Holds game-wide state in static fields and builds the shared screens (treasure canvas, treasure
 * substitution, tutorial, popup, spinning wheel) on demand. Start copies inspector references into
 * static fields, registers this object with DataManager for save, load and reset, subscribes to
 * login and screen events, and indexes the treasure sprites by name; the static Instantiate
 * methods and lookups depend on that having run. Each Instantiate method creates its prefab only
 * while its static reference is missing, so repeated calls reuse one instance. SaveData writes
 * statistics and menu flags to PlayerPrefs and ObscuredPrefs; LoadData reads them back along with
 * boss and tutorial state and may start the tutorial, and Update turns a double Escape press into
 * saving and quitting.
 */
using UnityEngine;
using Common;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Global {
    /// <summary>
    /// This class should be used for any variables that need to be accessed from 
    /// other classes OR any variables in which the value should not reset back to default
    /// between scenes.
    /// </summary>
    public class GlobalVariables : MonoBehaviour, IData, IReseteable {

        #region Variables
        // ---------------------------------------------------------//
        #region Events or delegates
        public delegate void UpdateVisibilityItems();
        /// <summary>
        /// Raised by UpdateVItems; being static, it keeps its subscribers across scenes until they
        /// unsubscribe.
        /// </summary>
        public static event UpdateVisibilityItems OnUpdateVisibilityItems;
        #endregion
        // ---------------------------------------------------------//
        private const int NUMBER_BOSSES = 3;
        /// <summary>
        /// Holds one status per boss, indexed 0 to NUMBER_BOSSES - 1; LoadData and Reset only touch
        /// indexes below NUMBER_BOSSES.
        /// </summary>
        private static int[] bossesStatus = new int[NUMBER_BOSSES];
        public static int replayCost;

        // ---------------------------------------------------------//

        // TREASURE
        public static int numTreasuresGenerated = 0;
        /// <summary>
        /// SaveData writes both treasure counters to PlayerPrefs; LoadData prefers PlayerPrefs and
        /// falls back to ObscuredPrefs, keeping the current value when neither has the key.
        /// </summary>
        public static int numTreasuresObtained = 0;
        // ---------------------------------------------------------//

        public static int eventsMenuOpened;
        /// <summary>
        /// Saved as ints; LoadData sets each to 0 when its key is missing, and eventsMenuOpened
        /// must be 0 for eventsNewButton to be shown.
        /// </summary>
        public static int tavernOpened;
        
        /// <summary>
        /// Instance reference from the inspector; Awake copies it to eventsNewButtonSTATIC so other
        /// classes can reach it without this instance.
        /// </summary>
        public GameObject eventsNewButton;

        public static GameObject eventsNewButtonSTATIC;
        public static ObscuredFloat bossEventPointsReward;

        // ---------------------------------------------------------//
        #region TREASURES REFERENCES
        // TREASURES VARIABLES
        [Header("TREASURES REFERENCES")]
        public GameObject TreasureCanvasPrefabReference;
        /// <summary>
        /// The private static prefab fields are filled from the inspector in Start, so the static
        /// Instantiate methods work only after some instance has started.
        /// </summary>
        private static GameObject treasureCanvasPrefab;
        /// <summary>
        /// Non-null while a treasure canvas exists; both treasure Instantiate methods check it to
        /// keep a single canvas.
        /// </summary>
        public static GameObject treasureCanvasGO;
        /// <summary>
        /// Found by child name when the canvas is created; Transform.Find returns null for a
        /// missing name, so a renamed child makes the following .gameObject access throw.
        /// </summary>
        public static GameObject treasureCardForTutorial;
        public static GameObject treasureRerollForTutorial;

        // TREASURE SUBSTITUTION VARIABLES
        public GameObject TreasureSubstitutionPrefabReference;
        private static GameObject treasureSubstitutionPrefab;
        public static GameObject treasureSubstitutionGO;
        /// <summary>
        /// If either this or treasureSubstitutionGO is null, InstantiateTreasureSubstitutionScreen
        /// builds a new screen.
        /// </summary>
        public static TreasureSubstitution treasureSubstitutionScript;

        // TREASURE ASSETS
        private static Dictionary<string, Sprite> treasuresDictionary;
        /// <summary>
        /// Filled from Resources/Atlas/Treasures in Start; treasuresDictionary maps each sprite's
        /// name to the sprite for GetImageByString.
        /// </summary>
        private Sprite[] treasureSprites;
        #endregion
        // ---------------------------------------------------------//
        #region TUTORIAL BUTTON REFERENCES
        // BUTTONS REFERENCES
        [Header("TUTORIAL BUTTON REFERENCES")]
        public bool forceNoTutorial;
        /// <summary>
        /// Each reference below is copied into its matching static field in Start; other classes
        /// and LoadData use the static copies.
        /// </summary>
        public GameObject captainMenuButtonReference;
        public GameObject crewMenuButtonReference;
        public GameObject inventoryMenuButtonReference;
        public GameObject shopMenuButtonReference;
        public GameObject artifactsInventoryButtonReference;
        public GameObject artifactsMerchantButtonReference;
        public GameObject captainBuyButtonReference;
        public GameObject crewMemberBuyButtonReference;
        public GameObject missionsButtonReference;
        public GameObject videoButtonReference;
        public ScrollRect captainScrollviewReference;
        public ScrollRect crewScrollviewReference;
        public Menu menuReference;
        /// <summary>
        /// Stored as wheelPrefab; InstantiateSpinningWheel creates wheelGO from it.
        /// </summary>
        public GameObject wheelReference;

        public static GameObject captainMenuButtonGO;
        public static GameObject crewMenuButtonGO;
        public static GameObject inventoryMenuButtonGO;
        public static GameObject shopMenuButtonGO;
        public static GameObject artifactsInventoryButtonGO;
        public static GameObject artifactsMerchantButtonGO;
        public static GameObject captainBuyButtonGO;
        public static GameObject crewMemberBuyButtonGO;
        public static GameObject missionsButtonGO;
        public static GameObject videoButtonGO;
        /// <summary>
        /// These two are not set in Start but found inside the wheel instance when
        /// InstantiateSpinningWheel creates it.
        /// </summary>
        public static GameObject spinningAcceptPrizeButtonGO;
        public static GameObject spinningRerollButtonGO;
        public static ScrollRect captainScrollviewGO;
        public static ScrollRect crewScrollviewGO;
        public static Menu menuGO;
        private static GameObject wheelPrefab;
        public static GameObject wheelGO;
        public static Wheel wheelScript;
        #endregion

        /// <summary>
        /// The getter hands out the same array object, so element writes through it change
        /// bossesStatus; the setter replaces the array, and Reset then needs the new one to have at
        /// least NUMBER_BOSSES entries.
        /// </summary>
        public static int[] BossesStatus {
            get { return bossesStatus; }
            set { bossesStatus = value; }
        }

        /// <summary>
        /// Taken with GetComponent from this same GameObject in Start, so it is null when no
        /// EventsManager sits beside this component.
        /// </summary>
        public static EventsManager eventsManagerGO;

        // TUTORIAL REFERENCES
        public GameObject TutorialPrefabReference;
        /// <summary>
        /// handCursor, tutorialPopup and closeTextButton are set only once the tutorial instance
        /// reports it has finished loading.
        /// </summary>
        public static GameObject tutorialGO;
        private static GameObject tutorialPrefab;
        public static GameObject handCursor;
        public static GameObject tutorialPopup;
        public static GameObject closeTextButton;
        private static bool tutorialEnabled;     // ¿Está activado el tutorial?
        public static bool forceNoTutorialStatic;
        /// <summary>
        /// One completion flag per tutorial step, 20 in all; the accessors index it directly, so an
        /// index outside 0 to 19 throws IndexOutOfRangeException.
        /// </summary>
        private static bool[] tutorialStatus = new bool[20];

        // ---------------------------------------------------------//
        #region POPUP REFERENCES
        [Header("POPUP REFERENCES")]
        // POPUP
        public GameObject popUpPrefabReference;
        private static GameObject popUpPrefab;
        /// <summary>
        /// Single popup instance; InstantiatePopUp reuses it while it exists.
        /// </summary>
        public static GameObject popUpGO;
        #endregion
        // ---------------------------------------------------------//
        #region EXIT GAME
        [Header("EXIT GAME")]
        public GameObject ExitWindowPrefab;
        /// <summary>
        /// Counts Escape presses inside the one-second window opened by the first press;
        /// CancelExitGame puts it back to 0.
        /// </summary>
        private int exitCounter;
        private GameObject exitWindowGO;
        #endregion
        // ---------------------------------------------------------//
        public static string UserID;
        public static string UserName;
        public static bool userCanCheckSocial;

        /// <summary>
        /// Static collections survive scene changes; BuildSkins fills skinsDictionary only while it
        /// is empty.
        /// </summary>
        public static List<ISetVisibility> visibilityItems = new List<ISetVisibility>();
        public static Dictionary<SkinsManager.SKINS_ID, SkinItem> skinsDictionary = new Dictionary<SkinsManager.SKINS_ID, SkinItem>();

        public static AudioManager audioManagerScript;
        /// <summary>
        /// Mirror the saved audio settings; InitAudioSettings sets them only when the matching keys
        /// exist, otherwise they stay false.
        /// </summary>
        public static bool isMusicMuted = false;
        public static bool isFXMuted = false;

        // SAVING STATISTICS
        private const string TOTAL_TAPS = "totalTaps";
        /// <summary>
        /// Keys shared by SaveData and LoadData; renaming one leaves values already saved under the
        /// old key unread.
        /// </summary>
        private const string NUM_ENEMIES_KILLED = "numEnemiesKilled";
        private const string NUM_BOSSES_KILLED = "numBossesKilled";

        private const string NUM_TREASURES_GENERATED = "numTreasuresGenerated";
        private const string NUM_TREASURES_OBTAINED = "numTreasuresObtained";
        private const string NUM_ARTIFACTS_OBTAINED = "numArtifactsObtained";
        private const string NUM_RESETS = "numResets";

        #endregion

        // ---------------------------------------------------------//
        #region Unity methods
        private void Awake () {
            // Awake runs on the scene's objects before any Start, so eventsNewButtonSTATIC and the
            // user defaults are ready when other components start.
            UserName = "-1";
            userCanCheckSocial = false;
            eventsNewButtonSTATIC = eventsNewButton;
        }

        void Start () {
            // Reassigned on every Start, so a new instance in a later scene restores 50 and 100
            // over any change made elsewhere.
            replayCost = 50;
            bossEventPointsReward = 100;


            // DataManager keeps this instance to call SaveData, LoadData and Reset; LoadData
            // relies on shopMenuButtonGO and forceNoTutorialStatic, which are assigned further
            // down in Start.
            DataManager.DataObjects.Add (this);
            DataManager.ReseteableObjects.Add (this);

            tutorialPrefab = TutorialPrefabReference;

            forceNoTutorialStatic = forceNoTutorial;

            captainMenuButtonGO = captainMenuButtonReference;
            crewMenuButtonGO = crewMenuButtonReference;
            inventoryMenuButtonGO = inventoryMenuButtonReference;
            shopMenuButtonGO = shopMenuButtonReference;
            artifactsInventoryButtonGO = artifactsInventoryButtonReference;
            artifactsMerchantButtonGO = artifactsMerchantButtonReference;
            captainBuyButtonGO = captainBuyButtonReference;
            crewMemberBuyButtonGO = crewMemberBuyButtonReference;
            missionsButtonGO = missionsButtonReference;
            videoButtonGO = videoButtonReference;
            captainScrollviewGO = captainScrollviewReference;
            crewScrollviewGO = crewScrollviewReference;
            menuGO = menuReference;
            wheelPrefab = wheelReference;
            eventsManagerGO = GetComponent<EventsManager> ();
            // OnDestroy removes these static-event subscriptions so that a destroyed instance is
            // no longer called.
            LoginController.OnLoginSuccess += UpdateUserIDText;
            TreasureSubstitution.OnDestroyEvent += DestroyTreasureSubstitutionScreen;

            treasureCanvasPrefab = TreasureCanvasPrefabReference;
            treasureSubstitutionPrefab = TreasureSubstitutionPrefabReference;
            // Reloaded on every Start; Dictionary.Add throws ArgumentException if two sprites
            // share a name.
            treasureSprites = Resources.LoadAll<Sprite> ("Atlas/Treasures");
            treasuresDictionary = new Dictionary<string, Sprite> ();
            foreach (Sprite img in treasureSprites) {
                treasuresDictionary.Add (img.name, img);
            }

            popUpPrefab = popUpPrefabReference;

            // AUDIO MANAGER BRIDGE
            audioManagerScript = GameObject.Find ("AudioManager").GetComponent<AudioManager> ();
            // GET AUDIO FROM DEVICES SETTINGS
            InitAudioSettings ();
        }

        // ---------------------------------------------------------//

        void UpdateUserIDText (string sessionTicket) {
            // sessionTicket is not read; the id comes from PlayerPrefs first, then ObscuredPrefs,
            // and UserID keeps its previous value if neither store has the key.
            if (PlayerPrefs.HasKey (GlobalConstants.PLAYFAB_ID)) {
                UserID = PlayerPrefs.GetString (GlobalConstants.PLAYFAB_ID);
            } else if (ObscuredPrefs.HasKey (GlobalConstants.PLAYFAB_ID)) {
                UserID = ObscuredPrefs.GetString (GlobalConstants.PLAYFAB_ID);
            }
        }
        // ---------------------------------------------------------//
        #region Methods
        public static void UpdateVItems () {
            // The null check avoids a NullReferenceException when nothing has subscribed.
            if (OnUpdateVisibilityItems != null) {
                OnUpdateVisibilityItems ();
            }
        }

        public static void BuildSkins () {
            
            // Fills the seven skins once; later calls see a non-empty dictionary and return, so no
            // Add meets a duplicate key.
            if (skinsDictionary.Count <= 0) {
                skinsDictionary.Add (SkinsManager.SKINS_ID.SUNNY_ID, new SkinItem (SkinsManager.SKINS_ID.SUNNY_ID, "skin_sunny_day"));
                skinsDictionary.Add (SkinsManager.SKINS_ID.BLACKOYSTER_ID, new SkinItem (SkinsManager.SKINS_ID.BLACKOYSTER_ID, "skin_black_oyster"));
                skinsDictionary.Add (SkinsManager.SKINS_ID.DRAKKAR_ID, new SkinItem (SkinsManager.SKINS_ID.DRAKKAR_ID, "skin_drakkar"));
                skinsDictionary.Add (SkinsManager.SKINS_ID.DUTCHMAN_ID, new SkinItem (SkinsManager.SKINS_ID.DUTCHMAN_ID, "skin_flying_dutchman"));
                skinsDictionary.Add (SkinsManager.SKINS_ID.RAMEN_ID, new SkinItem (SkinsManager.SKINS_ID.RAMEN_ID, "skin_ramen"));
                skinsDictionary.Add (SkinsManager.SKINS_ID.HALLOWEEN_ID, new SkinItem (SkinsManager.SKINS_ID.HALLOWEEN_ID, "skin_halloween"));
                skinsDictionary.Add (SkinsManager.SKINS_ID.GOBLIN_ID, new SkinItem (SkinsManager.SKINS_ID.GOBLIN_ID, "skin_goblin"));

            }
        }
        // ---------------------------------------------------------//
        private void InitAudioSettings () {
            // A stored 0 means muted and any other value unmuted, e.g. SFX = 1 calls
            // MuteAllSounds(false); a missing key leaves the flag as it was and makes no call to
            // the audio manager.
            if (PlayerPrefs.HasKey (GlobalConstants.SFX)) {
                // IS SFX MUTED
                if (PlayerPrefs.GetInt (GlobalConstants.SFX) == 0) {
                    isFXMuted = true;
                    audioManagerScript.MuteAllSounds (true);
                } else {
                    isFXMuted = false;
                    audioManagerScript.MuteAllSounds (false);
                }

            }

            if (PlayerPrefs.HasKey (GlobalConstants.MUSIC)) {
                if (PlayerPrefs.GetInt (GlobalConstants.MUSIC) == 0) {
                    isMusicMuted = true;
                    audioManagerScript.MuteMusic (true);
                } else {
                    isMusicMuted = false;
                    audioManagerScript.MuteMusic (false);
                }

            }
        }

        // TREASURE CONSTRUCTOR  
        public static void InstantiateTreasureCanvas () {
            // IF NOT EXISTS THE CANVAS AND GO
            if (treasureCanvasGO == null) {
                // INSTANTIATE CANVAS
                treasureCanvasGO = Instantiate (treasureCanvasPrefab);
                treasureCardForTutorial = treasureCanvasGO.transform.Find ("RevealTreasureButton").gameObject;
                treasureRerollForTutorial = treasureCanvasGO.transform.Find ("GenerateNewTreasure").gameObject;
            }
        }

        public static void InstantiateTreasureCanvasVisibleFromStart () {
            // IF NOT EXISTS THE CANVAS AND GO
            if (treasureCanvasGO == null) {
                // Removing before adding keeps at most one subscription of
                // SetTreasureCanvasVisible.
                TreasuresManager.OnFinishLoadingEvent -= SetTreasureCanvasVisible;
                TreasuresManager.OnFinishLoadingEvent += SetTreasureCanvasVisible;
                // INSTANTIATE CANVAS
                treasureCanvasGO = Instantiate (treasureCanvasPrefab);
                treasureCardForTutorial = treasureCanvasGO.transform.Find ("RevealTreasureButton").gameObject;
                treasureRerollForTutorial = treasureCanvasGO.transform.Find ("GenerateNewTreasure").gameObject;
            } else {
                // An existing canvas is made visible at once instead of waiting for the loading
                // event.
                SetTreasureCanvasVisible ();
            }
        }

        /// <summary>
        /// Unsubscribes itself so it runs once per loading event; it reads treasureCanvasGO when it
        /// fires.
        /// </summary>
        private static void SetTreasureCanvasVisible () {
            TreasuresManager.OnFinishLoadingEvent -= SetTreasureCanvasVisible;
            treasureCanvasGO.GetComponent<TreasuresManager> ().SetVisibility = true;
        }


        public static void InstantiateTreasureSubstitutionScreen () {
            // Unity's overloaded == treats a destroyed object as null, so a screen destroyed
            // elsewhere is rebuilt here.
            if (treasureSubstitutionGO == null || treasureSubstitutionScript == null) {
                treasureSubstitutionGO = Instantiate (treasureSubstitutionPrefab);
                treasureSubstitutionScript = treasureSubstitutionGO.GetComponent<TreasureSubstitution> ();
            }
        }

        /// <summary>
        /// Runs through TreasureSubstitution.OnDestroyEvent; clearing both statics lets the next
        /// InstantiateTreasureSubstitutionScreen build a fresh screen, and the treasure queue is
        /// checked only after the screen is gone.
        /// </summary>
        private void DestroyTreasureSubstitutionScreen () {
            Destroy (treasureSubstitutionGO);
            treasureSubstitutionScript = null;
            treasureSubstitutionGO = null;
            TreasuresManager.CheckTreasuresInQueue (false);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name not in Resources/Atlas/Treasures, and
        /// NullReferenceException before Start has built the dictionary.
        /// </summary>
        public static Sprite GetImageByString (string str) {
            return treasuresDictionary [str];
        }
        // ---------------------------------------------------------//  

        public static void InstantiateTutorial () {
            // IF NOT EXISTS THE CANVAS AND GO
            if (tutorialGO == null) {
                // Same remove-then-add pattern as the treasure canvas, so SetTutorialReferences is
                // subscribed at most once.
                TutorialManager.OnFinishedLoading -= SetTutorialReferences;
                TutorialManager.OnFinishedLoading += SetTutorialReferences;
                // INSTANTIATE CANVAS
                tutorialGO = Instantiate (tutorialPrefab, new Vector3 (3000.0f, 0.0f), Quaternion.identity);
            }
        }

        /// <summary>
        /// Runs once after the tutorial signals it has loaded; the children are cached before Init
        /// so these statics are already set when Init runs.
        /// </summary>
        private static void SetTutorialReferences () {
            TutorialManager.OnFinishedLoading -= SetTutorialReferences;
            handCursor = tutorialGO.transform.Find ("ContainerForHandAnimation").gameObject;
            // Takes whichever object is the first child, so reordering the prefab's children
            // changes it.
            tutorialPopup = tutorialGO.transform.GetChild (0).gameObject;
            closeTextButton = tutorialGO.transform.Find ("Tutorial Popup/TutorialCanvas/CloseButton").gameObject;

            // AUTHORIZE TO RUN THE TUTORIAL NOW
            tutorialGO.GetComponent<TutorialManager> ().Init ();
        }


        // TUTORIAL
        // ---------------------------------------------------------//
        public static int GetTutorialStatusLength () {
            // Callers can loop up to this value to stay within the valid indexes.
            return tutorialStatus.Length;
        }
        // ---------------------------------------------------------//
        public static bool TutorialEnabled {
            get {
                return tutorialEnabled;
            }
            set {
                tutorialEnabled = value;
            }
        }
        // ---------------------------------------------------------//
        public static void SetTutorialAsCompleted (int index, bool flag = true) {
            // Changes only the in-memory flag; the next LoadData overwrites it from PlayerPrefs.
            tutorialStatus [index] = flag;
        }
        // ---------------------------------------------------------//
        public static bool GetTutorialCompleted (int index) {
            return tutorialStatus [index];
        }

        // POPUP
        public static void InstantiatePopUp () {
            // A new popup gets button IDs 0, 1 and 2; when one already exists,
            // PopUp.SendFinishedLoadingEvent is raised directly for it.
            if (popUpGO == null) {
                // INSTANTIATE CANVAS
                popUpGO = Instantiate (popUpPrefab);
                popUpGO.GetComponent<PopUp> ().okLeftButtonID = 0;
                popUpGO.GetComponent<PopUp> ().okMiddleButtonID = 1;
                popUpGO.GetComponent<PopUp> ().cancelButtonID = 2;

            } else {
                PopUp.SendFinishedLoadingEvent ();
            }
        }


        public static void InstantiateSpinningWheel () {
            // Creates the wheel once and caches its Wheel script and two buttons by path; a
            // renamed child makes Find return null and the next access throw.
            if (wheelGO == null) {
                wheelGO = Instantiate (wheelPrefab);

                wheelScript = wheelGO.transform.Find ("Canvas/wheel").GetComponent<Wheel> ();
                spinningAcceptPrizeButtonGO = wheelGO.transform.Find ("Canvas/Empty/Canvas/ReplaySet/AcceptPrizeButton").gameObject;
                spinningRerollButtonGO = wheelGO.transform.Find ("Canvas/Empty/Canvas/ReplaySet/ReplayButton").gameObject;

            }
        }

        #endregion
        // ---------------------------------------------------------//

        private void Update () {
            // Example: Escape at 0 s sets the counter to 1, shows the exit window and schedules
            // CancelExitGame for 1 s; a second press at 0.5 s reaches 2, cancels that reset, saves
            // through DataManager.ExitGameManually and quits; a press at 1.2 s finds the counter
            // reset and starts over.
            if (Input.GetKeyDown (KeyCode.Escape)) {
                exitCounter++;
                if (exitCounter == 1) {
                    exitWindowGO = Instantiate (ExitWindowPrefab, new Vector3 (0, 0, 0), Quaternion.identity);
                    // Invoke names the method by string, so renaming CancelExitGame breaks the
                    // reset.
                    Invoke ("CancelExitGame", 1);
                }

                if (exitCounter == 2) {
                    CancelInvoke ("CancelExitGame");
                    DataManager.ExitGameManually ();
                    Application.Quit ();
                }
            }
        }

        void CancelExitGame () {
            exitCounter = 0;
            if (exitWindowGO != null) {
                Destroy (exitWindowGO);
            }

        }
        #endregion
        // ---------------------------------------------------------//
        #region Save and Load
        public void SaveData () {
            // The long counters go to ObscuredPrefs and the int counters to PlayerPrefs; LoadData
            // reads the int ones from PlayerPrefs first.
            PlayerPrefs.SetInt (GlobalConstants.EVENTS_MENU_OPENED, eventsMenuOpened);
            PlayerPrefs.SetInt (GlobalConstants.TAVERN_OPENED, tavernOpened);

            ObscuredPrefs.SetLong (TOTAL_TAPS, DamageSystem.numTaps);

            // STATISTICS
            ObscuredPrefs.SetLong (NUM_ENEMIES_KILLED, LevelController.numEnemiesKilled);
            ObscuredPrefs.SetLong (NUM_BOSSES_KILLED, LevelController.numBossesKilled);

            PlayerPrefs.SetInt (NUM_TREASURES_GENERATED, numTreasuresGenerated);
            PlayerPrefs.SetInt (NUM_TREASURES_OBTAINED, numTreasuresObtained);
            PlayerPrefs.SetInt (NUM_ARTIFACTS_OBTAINED, ArtifactsManager.numArtifactsObtained);
            PlayerPrefs.SetInt (NUM_RESETS, ResetButton.numResets);
        }

        public void LoadData () {
            // Any stored value other than 1 turns notifications off; a missing key leaves
            // BackEndManager.areNotificationsActive unchanged.
            if (PlayerPrefs.HasKey (GlobalConstants.NOTIFICATIONS)) {
                BackEndManager.areNotificationsActive = PlayerPrefs.GetInt (GlobalConstants.NOTIFICATIONS) == 1 ? true : false;
            }

            // Needs shopMenuButtonGO from Start and a Button component on that object.
            shopMenuButtonGO.GetComponent<Button> ().interactable = true;

            EventsManager.Load ();
            // BOSSES

            for (int i = 0; i < NUMBER_BOSSES; i++) {
                // Keys are S_BOSS plus the index, e.g. S_BOSS + "2" for the third boss; a missing
                // key keeps the current value.
                if (PlayerPrefs.HasKey (GlobalConstants.S_BOSS + i.ToString ())) {
                    bossesStatus [i] = PlayerPrefs.GetInt (GlobalConstants.S_BOSS + i.ToString ());
                }
            }




            // Events new label
            if (PlayerPrefs.HasKey (GlobalConstants.EVENTS_MENU_OPENED)) {
                eventsMenuOpened = PlayerPrefs.GetInt (GlobalConstants.EVENTS_MENU_OPENED);
            } else {
                eventsMenuOpened = 0;
            }

            // Tavern shine button
            if (PlayerPrefs.HasKey (GlobalConstants.TAVERN_OPENED)) {
                tavernOpened = PlayerPrefs.GetInt (GlobalConstants.TAVERN_OPENED);
            } else {
                tavernOpened = 0;
            }

            // The label shows only when eventsMenuOpened is 0 and LAST_SAVED_TIME exists in either
            // store; e.g. 0 with a saved time shows it, 1 always hides it.
            if (eventsMenuOpened == 0) {
                if (PlayerPrefs.HasKey (GlobalConstants.LAST_SAVED_TIME) || ObscuredPrefs.HasKey (GlobalConstants.LAST_SAVED_TIME)) {
                    eventsNewButton.SetActive (true);
                } else {
                    eventsNewButton.SetActive (false);
                }
            } else {
                eventsNewButton.SetActive (false);
            }

            // STATISTICS
            if (ObscuredPrefs.HasKey (TOTAL_TAPS)) {
                DamageSystem.numTaps = ObscuredPrefs.GetLong (TOTAL_TAPS);
            }

            if (ObscuredPrefs.HasKey (NUM_ENEMIES_KILLED)) {
                LevelController.numEnemiesKilled = ObscuredPrefs.GetLong (NUM_ENEMIES_KILLED);
            }
            if (ObscuredPrefs.HasKey (NUM_BOSSES_KILLED)) {
                LevelController.numBossesKilled = ObscuredPrefs.GetLong (NUM_BOSSES_KILLED);
            }

            // Each of these counters prefers PlayerPrefs and falls back to ObscuredPrefs; with
            // neither key it keeps its current value.
            if (PlayerPrefs.HasKey (NUM_TREASURES_GENERATED)) {
                numTreasuresGenerated = PlayerPrefs.GetInt (NUM_TREASURES_GENERATED);
            } else if (ObscuredPrefs.HasKey (NUM_TREASURES_GENERATED)) {
                numTreasuresGenerated = ObscuredPrefs.GetInt (NUM_TREASURES_GENERATED);
            }

            if (PlayerPrefs.HasKey (NUM_TREASURES_OBTAINED)) {
                numTreasuresObtained = PlayerPrefs.GetInt (NUM_TREASURES_OBTAINED);
            } else if (ObscuredPrefs.HasKey (NUM_TREASURES_OBTAINED)) {
                numTreasuresObtained = ObscuredPrefs.GetInt (NUM_TREASURES_OBTAINED);
            }

            if (PlayerPrefs.HasKey (NUM_ARTIFACTS_OBTAINED)) {
                ArtifactsManager.numArtifactsObtained = PlayerPrefs.GetInt (NUM_ARTIFACTS_OBTAINED);
            } else if (ObscuredPrefs.HasKey (NUM_ARTIFACTS_OBTAINED)) {
                ArtifactsManager.numArtifactsObtained = ObscuredPrefs.GetInt (NUM_ARTIFACTS_OBTAINED);
            }


            if (PlayerPrefs.HasKey (NUM_RESETS)) {
                ResetButton.numResets = PlayerPrefs.GetInt (NUM_RESETS);
            } else if (ObscuredPrefs.HasKey (NUM_RESETS)) {
                ResetButton.numResets = ObscuredPrefs.GetInt (NUM_RESETS);
            }

            // TUTORIAL: the saved steps, then the tutorial until its last step (the shop) is done.
            for (int i = 0; i < tutorialStatus.Length; i++) {
                // PlayerPrefs.GetInt returns 0 for a missing key, so unsaved steps load as false;
                // only a stored 1 counts as completed.
                tutorialStatus [i] = PlayerPrefs.GetInt (GlobalConstants.TUTORIAL_STATUS_ + i) == 1;
            }
            // InstantiateTutorial does nothing if a tutorial instance already exists.
            if (!forceNoTutorialStatic && !tutorialStatus [18]) {
                InstantiateTutorial ();
            }
        }
        #endregion
        // ---------------------------------------------------------//
        #region IReseteable
        public void Reset () {
            // RESET BOSSES
            for (int boss = 0; boss < NUMBER_BOSSES; boss++) {
                // Zeroes this class's boss array and S_TavernController's, and saves 0 under each
                // boss key so a later LoadData reads the reset values.
                S_TavernController.bossesStatus [boss] = 0;
                BossesStatus [boss] = 0;
                PlayerPrefs.SetInt (GlobalConstants.S_BOSS + boss.ToString (), 0);
            }
        }
        #endregion
        // ---------------------------------------------------------//
        #region MonoBehaviour events
        private void OnDestroy () {
            // The events are static and outlive this instance, so every handler attached here,
            // static or not, is removed.
            TreasureSubstitution.OnDestroyEvent -= DestroyTreasureSubstitutionScreen;
            TutorialManager.OnFinishedLoading -= SetTutorialReferences;
            TreasuresManager.OnFinishLoadingEvent -= SetTreasureCanvasVisible;
            LoginController.OnLoginSuccess -= UpdateUserIDText;
        }
        #endregion
    }
}
