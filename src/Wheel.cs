/*
 * Runs one prize-wheel round. The player flicks the wheel, and LateUpdate turns it by a swipe
 * speed that decays each frame. Once the wheel has turned at least one full lap after release and
 * nearly stopped, the prize at selectedPrize is shown; otherwise the wheel resets for another try.
 * CreatePrizes fills the five prize amounts, and SetSelectedPrize must pick an index from 0 to 4
 * before a spin ends, because ShowPrize and RetrievePrize index arrays with it. RetrievePrize pays
 * coins through the CoinManager, pays gems through PlayFab or opens the treasure canvas, and paid
 * rerolls and rewarded videos reset the wheel for another spin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;
using Spine;
using DG.Tweening;
using UnityEngine.Events;
using System;
using UnityEngine.Advertisements;
using Global;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.SceneManagement;

/// <summary>
/// Only secondsSinceLastTreasure is persisted through LoadData and SaveData, and LoadData also runs
/// once from Start.
/// </summary>
public class Wheel : MonoBehaviour, IData
{
    public delegate void FinishedLoading();
    /// <summary>
    /// The events are static, so subscribers hear from whichever Wheel instance raises them. Every
    /// raise in this class is null-checked first. This one is raised at the end of Start, after
    /// saved data is loaded.
    /// </summary>
    public static event FinishedLoading OnFinishedLoading;

    public delegate void DestroyEvent();
    /// <summary>
    /// Raised only when ShowSpinningWheel(false) hides the wheel.
    /// </summary>
    public static event DestroyEvent OnDestroyEvent;

    public delegate void OnWheelSpinnedEvent();
    /// <summary>
    /// Raised when a round ends: from RetrievePrize, and again from whichever gem-grant callback
    /// answers.
    /// </summary>
    public static event OnWheelSpinnedEvent OnWheelSpinned;

    public delegate void WheelInvisibleEvent();
    public static event WheelInvisibleEvent OnWheelInvisibleEvent;

    public delegate void TutorialSpinning1(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// Raised from ShowPrize with TUT_SPINNING1 each time a prize is displayed.
    /// </summary>
    public static event TutorialSpinning1 tutorialSpinning1;

    public delegate void TutorialSpinning3(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// While this event has any subscriber, the reroll button runs the free tutorial reroll instead
    /// of the paid one.
    /// </summary>
    public static event TutorialSpinning3 tutorialSpinning3;

    public delegate void TutorialSpinning4(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// Raised from ShowPrize with TUT_SPINNING4, right after tutorialSpinning1.
    /// </summary>
    public static event TutorialSpinning4 tutorialSpinning4;

    /// <summary>
    /// Lets AnimateCurtains play its entrance only once per round. It is cleared when a round
    /// closes, in RetrievePrize or in a gem-grant callback.
    /// </summary>
    private bool initialAnimationFinished;
    /// <summary>
    /// Set in OnMouseUp. Only after that is rotation added to rotated and the end-of-spin check
    /// made.
    /// </summary>
    private bool alreadySpinned;

    private bool isWheelVisible;
    private bool isFinalPrizeVisible;

    public GameObject spinningWheelObject;
    public GameObject mist;
    public GameObject replaySet;
    /// <summary>
    /// Index of the prize to award, with the layout given in CreatePrizes: 0 treasure, 1 bag, 2
    /// chest, 3 gems, 4 coins. It stays -1 until SetSelectedPrize or FakeWheelPrize sets it.
    /// </summary>
    private int selectedPrize = -1;
    public GameObject rotatingWheel;
    public GameObject finalPrizeGo;
    public GameObject clacker;
    /// <summary>
    /// Filled in Start from the children Prizes/prize_0 to Prizes/prize_4.
    /// </summary>
    private GameObject[] prizeGO = new GameObject[5];

    private CoinManager cm;

    private bool canDrag;
    private Vector3 touchPos;
    /// <summary>
    /// Swipe velocity in screen pixels per frame. While dragging it is the raw touch delta with x
    /// negated; after release it decays toward zero and drives the rotation.
    /// </summary>
    private Vector3 theSpeed;
    /// <summary>
    /// Smoothed drag velocity. It becomes theSpeed at release, so a flick is judged by its recent
    /// average rather than by its last frame alone.
    /// </summary>
    private Vector3 avgSpeed;
    private bool isDragging;
    private Vector3 targetSpeedX;
    /// <summary>
    /// Total rotation applied since release. Its z value, compared with laps * 360, decides between
    /// showing a prize and a retry.
    /// </summary>
    private Vector3 rotated;
    /// <summary>
    /// Rotation applied in the latest frame after release. A z value under 0.05 degrees counts as
    /// the wheel having stopped.
    /// </summary>
    private Vector3 rotatedDelta;

    private bool showingPrize;

    private Text[] prizeTexts = new Text[5];

    /// <summary>
    /// Amount for each prize, using the same indexes as prizeTexts, filled by CreatePrizes.
    /// </summary>
    private double[] prizeMoney = new double[5];

    /// <summary>
    /// Degrees turned per frame for each unit of theSpeed: a speed of 3 turns the wheel 30 degrees
    /// in that frame.
    /// </summary>
    private float rotationSpeed = 10f;
    /// <summary>
    /// How fast theSpeed decays after release, scaled by Time.deltaTime.
    /// </summary>
    private float lerpSpeed = 1f;

    /// <summary>
    /// Treated as a percentage in CreatePrizes: a value of 20 turns a base of 100 into 120.
    /// </summary>
    private static float goldQuantityArtifactEffect; // Multiplea el valor de lo que da el wheel si el jugador tiene el artifact

    /// <summary>
    /// Full turns required after release to earn a prize. With 1, the absolute value of rotated.z
    /// must reach 360.
    /// </summary>
    private int laps = 1;

    public Vector3 targetAngle = new Vector3(0, 0, 345);

    public GameObject backgroundLayer;
    public GameObject foregroundLayer;
    private SkeletonAnimation backgroundSA;
    private SkeletonAnimation foregroundSA;
    private bool needToResetAnimation;

    [Header("Buttons")]

    public Button acceptButton;
    public Button rerollButton;
    public Button videoButton;

    [Header("Prize Sprites")]
    public Sprite artifactImage;
    public Sprite gemImage;
    public Sprite coinsImage;
    public Sprite bagImage;
    public Sprite chestImage;
    public GameObject[] selectedPrizesGO;

    /// <summary>
    /// Gem price of one paid reroll. It rises by 25 after each reroll until it passes 350, and
    /// ResetRerollCost brings it back to 25.
    /// </summary>
    private ObscuredInt rerollCost = 35;

    /// <summary>
    /// Static flag, cleared in Start and whenever a prize is retrieved.
    /// </summary>
    public static bool isPlayingWheel;

    private bool blockControls;

    private Vector3 currentAngle;
    private DamageSystem ds;

    /// <summary>
    /// Counted up every frame in Update, stored by SaveData, and reset to zero when a treasure is
    /// retrieved.
    /// </summary>
    private float secondsSinceLastTreasure;

    /// <summary>
    /// Cached so every FakeWheelPrize reuses one wait. The 4-second wait outlasts the 3-second fake
    /// rotation tween, so the prize appears after the wheel settles.
    /// </summary>
    private WaitForSeconds fakeWheelWaitSeconds = new WaitForSeconds(4f);

    void Start()
    {
        isPlayingWheel = false;

        initialAnimationFinished = false;

        showingPrize = false;

        canDrag = true;

        alreadySpinned = false;

        // The CoinManager later receives the coin payouts in RetrievePrize.
        cm = GlobalReferences.gameController.GetComponent<CoinManager>();

        backgroundSA = backgroundLayer.GetComponent<SkeletonAnimation>();
        foregroundSA = foregroundLayer.GetComponent<SkeletonAnimation>();

        ds = GameObject.Find("Controllers/GameController").GetComponent<DamageSystem>();

        /// Recoge las referencias de los texts de cada premio y los almacena en prizeTexts ///
        for (int i = 0; i < 5; i++)
        {
            Transform textGo = transform.Find("Prizes/prize_" + i + "/prize_text");
            prizeTexts[i] = textGo.GetComponent<Text>();

            prizeGO[i] = transform.Find("Prizes/prize_" + i).gameObject;
        }

        replaySet.transform.parent.GetComponent<Canvas>().transform.localPosition = new Vector3(0, -455f, 0);

        replaySet.transform.Find("ReplayText").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_SPINNINGWHEEL, 0);
        // Shows the starting reroll cost; it is updated only after a paid reroll or in
        // ResetRerollCost.
        rerollButton.transform.Find("GemText").GetComponent<Text>().text = rerollCost.ToString();

        rerollButton.transform.Find("Text").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_SPINNINGWHEEL, 1);

        rerollButton.onClick.AddListener(OnRerollBtnClicked);

        // The guard makes repeated taps harmless: RetrievePrize clears isFinalPrizeVisible, so
        // only the first tap after a prize is shown acts.
        replaySet.transform.Find("AcceptPrizeButton").GetComponent<Button>().onClick.AddListener(delegate ()
        {
            if (isFinalPrizeVisible)
            {
                RetrievePrize();
            }
        });
        replaySet.SetActive(false);
        // Whenever a background animation finishes, the track is cleared and a new one is chained.
        // Premio repeats while the treasure (index 0) is shown; otherwise one of Idle_1 to Idle_4
        // is chosen, since Random.Range with ints excludes 5. The attachment is reapplied because
        // SetToSetupPose resets slot attachments.
        backgroundSA.state.Complete += delegate
        {
            backgroundSA.state.ClearTracks();
            backgroundSA.skeleton.SetToSetupPose();

            if (showingPrize && selectedPrize == 0)
            {
                backgroundSA.state.SetAnimation(0, "Premio", false);
            }
            else
            {
                int idleAnimation = UnityEngine.Random.Range(1, 5);
                backgroundSA.state.SetAnimation(0, "Idle_" + idleAnimation, false);
            }

            SetAttachments();
        };
        // Same chaining for the foreground skeleton, which needs no attachment reapplied.
        foregroundSA.state.Complete += delegate
        {
            foregroundSA.state.ClearTracks();
            foregroundSA.skeleton.SetToSetupPose();

            if (showingPrize && selectedPrize == 0)
            {
                foregroundSA.state.SetAnimation(0, "Premio", false);
            }
            else
            {
                int idleAnimation = UnityEngine.Random.Range(1, 5);
                foregroundSA.state.SetAnimation(0, "Idle_" + idleAnimation, false);
            }
        };
        // Hides the overlay at once; it only becomes visible in a brief flash when a strong flick
        // is released.
        rotatingWheel.GetComponent<Image>().CrossFadeAlpha(0f, 0f, true);
        currentAngle = transform.eulerAngles;
        // When the rewarded video completes, OnWheelVideoCompleted grants a free respin. The
        // subscription is removed in OnDestroy.
        videoButton.onClick.AddListener(VideoAdsManager.WheelVideoButtonClicked);
        VideoAdsManager.onWheelVideoCompleted += OnWheelVideoCompleted;

        // Saved seconds are loaded before OnFinishedLoading lets other components use the wheel.
        LoadData();

        if (OnFinishedLoading != null)
        {
            OnFinishedLoading(); // Anuncia que ya ha terminado de cargar el wheel
        }
    }

    /// <summary>
    /// Empties the language slot and then sets it to the attachment whose name LM.GetText returns.
    /// It is called after every setup-pose reset so the attachment survives animation changes.
    /// </summary>
    private void SetAttachments()
    {
        backgroundSA.skeleton.SetAttachment("language", null);
        backgroundSA.skeleton.SetAttachment("language", LM.GetText(GlobalConstants.T_SPINNINGWHEEL, 3));
    }

    /// <summary>
    /// Returns both skeletons to Idle_1; the Complete handlers then keep chaining random idle
    /// animations.
    /// </summary>
    private void ResetPrizeAnimations()
    {
        backgroundSA.state.ClearTracks();
        backgroundSA.skeleton.SetToSetupPose();
        backgroundSA.state.SetAnimation(0, "Idle_1", false);

        foregroundSA.state.ClearTracks();
        foregroundSA.skeleton.SetToSetupPose();
        foregroundSA.state.SetAnimation(0, "Idle_1", false);
    }

    /// <summary>
    /// Slides the wheel and the clacker in from x = -1300 to 0 over one second with an overshoot.
    /// It spins the clacker to -1080 degrees (three turns) over three seconds and starts both
    /// Montaje animations. Extra calls in the same round do nothing.
    /// </summary>
    public void AnimateCurtains()
    {
        if (!initialAnimationFinished)
        {
            backgroundSA.state.ClearTracks();
            backgroundSA.skeleton.SetToSetupPose();

            foregroundSA.state.ClearTracks();
            foregroundSA.skeleton.SetToSetupPose();

            backgroundSA.state.TimeScale = 0.5f;
            foregroundSA.state.TimeScale = 0.5f;
            SetAttachments();
            clacker.transform.localPosition = new Vector3(-1300f, clacker.transform.localPosition.y, clacker.transform.localPosition.z);
            this.gameObject.transform.localPosition = new Vector3(-1300f, 0, this.gameObject.transform.localPosition.z);

            this.transform.DOLocalMoveX(0, 1f).SetEase(Ease.OutBack);
            clacker.transform.DOLocalMoveX(0, 1f).SetEase(Ease.OutBack);
            clacker.transform.DORotate(new Vector3(clacker.transform.rotation.x, clacker.transform.rotation.y, -1080), 3, RotateMode.Fast).SetEase(Ease.OutQuart);

            backgroundSA.state.SetAnimation(0, "Montaje", false);
            foregroundSA.state.SetAnimation(0, "Montaje", false);

            initialAnimationFinished = true;

            SetAttachments();
            backgroundSA.state.TimeScale = 1f;
            foregroundSA.state.TimeScale = 1f;

        }
    }

    /// <summary>
    /// With true, prepares a fresh spin: it restarts the overlay loop, clears rotated,
    /// rotatedDelta, alreadySpinned and showingPrize, hides the prize UI and switches audio to the
    /// wheel. The first show, every reroll, every retry and every video respin use it. With false,
    /// it stops the overlay, moves the wheel off-screen, disables dragging, restores the main music
    /// and raises OnDestroyEvent.
    /// </summary>
    public void ShowSpinningWheel(bool show)
    {
        if (show)
        {
            // Killing old tweens before adding the endless loop (-160 degrees every 0.1 seconds,
            // added incrementally) stops repeated calls from stacking rotations.
            rotatingWheel.transform.DOKill();
            rotatingWheel.transform.DORotate(new Vector3(rotatingWheel.transform.rotation.x, rotatingWheel.transform.rotation.y, -160), 0.1f, RotateMode.Fast)
                .SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
            videoButton.gameObject.SetActive(false);
            needToResetAnimation = false;
            replaySet.transform.parent.GetComponent<Canvas>().transform.localPosition = new Vector3(0, -455f, 0);
            SetAttachments();
            rotatingWheel.GetComponent<Image>().CrossFadeAlpha(0f, 0f, true);
            showingPrize = false;
            rotated = Vector3.zero;
            rotatedDelta = Vector3.zero;
            canDrag = true;
            replaySet.SetActive(false);
            mist.SetActive(false);
            mist.GetComponent<Image>().CrossFadeAlpha(0f, 0f, true);
            spinningWheelObject.SetActive(true);
            finalPrizeGo.SetActive(false);
            isWheelVisible = true;
            alreadySpinned = false;
            spinningWheelObject.transform.localPosition = new Vector3(0, 0, 0f);
            SetAttachments();
            /// Some audio stuff ///
            AudioManager.instance.MuteSounds(AudioManager.instance.sfxAS, true);
            AudioManager.instance.MuteSounds(AudioManager.instance.wheelAS, false);
            // The spinning music starts only when musicAS reports nothing playing, so a respin
            // does not restart the track.
            if (!AudioManager.instance.IsMusicPlaying(AudioManager.instance.musicAS))
            {
                AudioManager.instance.PlayMusic(AudioManager.MUSIC.Spinning);
            }
            /// Some audio stuff ///
        }
        else
        {

            rotatingWheel.transform.DOKill();
            spinningWheelObject.transform.position = new Vector3(-1300f, 0, -50f);
            canDrag = false;
            SetAttachments();
            isWheelVisible = false;
            /// Some audio stuff ///
            AudioManager.instance.MuteSounds(AudioManager.instance.sfxAS, false);
            AudioManager.instance.MuteSounds(AudioManager.instance.wheelAS, true);
            AudioManager.instance.PlayMusic(AudioManager.MUSIC.Main);
            /// Some audio stuff ///

            if (OnDestroyEvent != null)
            {
                OnDestroyEvent(); // Manda un mensaje para que todo lo que dependa del wheel se destruya
            }
        }
    }

    public void ResetRotation()
    {
        transform.eulerAngles = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Input handling and wheel rotation run once per frame here.
    /// </summary>
    void LateUpdate()
    {
        RotateWheelControls();
    }

    /// <summary>
    /// Starts a drag only when controls are not blocked and dragging is allowed, and hides the
    /// replay panel left from the previous try.
    /// </summary>
    void OnMouseDown()
    {
        if (!GetBlockControls() && canDrag)
        {
            replaySet.gameObject.SetActive(false);
            replaySet.transform.Find("ReplayText").gameObject.SetActive(false);
            isDragging = true;
        }
    }

    /// <summary>
    /// Release marks the wheel as spun and disables dragging, so each round allows one flick until
    /// ShowSpinningWheel(true) re-enables it.
    /// </summary>
    void OnMouseUp()
    {
        if (!GetBlockControls() && canDrag)
        {
            AudioManager.instance.PlaySFXWheel(AudioManager.SFXWheel.Laugh);
            SetWheelAsSpinned(true);
            canDrag = false;
        }
    }

    /// <summary>
    /// Tutorial spin: turns the whole wheel, not the overlay, to a fixed angle in three seconds and
    /// schedules a fixed prize. Index 0 ends on prize 4 (coins) and index 1 on prize 0 (treasure);
    /// any other index does nothing.
    /// </summary>
    public void FakeWheelRotation(int index)
    {
        
        if (index == 0)
        {
            this.transform.DORotate(new Vector3(rotatingWheel.transform.rotation.x, rotatingWheel.transform.rotation.y, -1140), 3, RotateMode.Fast).SetEase(Ease.OutQuart);
            StartCoroutine(FakeWheelPrize(0));
        }
        else if (index == 1)
        {
            this.transform.DORotate(new Vector3(rotatingWheel.transform.rotation.x, rotatingWheel.transform.rotation.y, -1053), 3, RotateMode.Fast).SetEase(Ease.OutQuart);
            StartCoroutine(FakeWheelPrize(1));
        }
    }

    /// <summary>
    /// After the 4-second wait it sets the prize and shows it, unless a prize is already displayed.
    /// Index 0 also relabels the replay button and sets its cost text to "0".
    /// </summary>
    public IEnumerator FakeWheelPrize(int index)
    {
        yield return fakeWheelWaitSeconds;
        if (index == 0)
        {
            if (!showingPrize)
            {
                selectedPrize = 4;
                replaySet.transform.Find("ReplayText").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_SPINNINGWHEEL, index);
                replaySet.transform.Find("ReplayButton/Text").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_SPINNINGWHEEL, 4);
                replaySet.transform.Find("ReplayButton/GemText").GetComponent<Text>().text = "0";
                showingPrize = true;
                theSpeed = Vector3.zero;
                ShowPrize();
            }
        }
        else if (index == 1)
        {
            if (!showingPrize)
            {
                selectedPrize = 0;
                replaySet.transform.Find("ReplayText").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_SPINNINGWHEEL, 0);
                showingPrize = true;
                theSpeed = Vector3.zero;
                ShowPrize();
            }
        }
    }

    /// <summary>
    /// Does nothing while controls are blocked or the wheel is hidden, which also freezes a wheel
    /// that is still spinning. A tutorial block only stops new drag input; the spin keeps decaying.
    /// </summary>
    private void RotateWheelControls()
    {
        if (!GetBlockControls())
        {
            if (isWheelVisible)
            {
                bool blockWheel = false;
                if (GlobalVariables.tutorialGO != null)
                {
                    blockWheel = GlobalVariables.tutorialGO.GetComponent<TutorialManager>().GetBlockWheel();
                }

                // While the wheel is held, touchPos is the touch point in world space, theSpeed is
                // the raw touch delta, and avgSpeed eases toward it at 5 × deltaTime per frame.
                if (!blockWheel && Input.GetMouseButton(0) && isDragging && canDrag)
                {
                    touchPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                    theSpeed = new Vector3(-Input.GetTouch(0).deltaPosition.x, Input.GetTouch(0).deltaPosition.y, 0);
                    avgSpeed = Vector3.Lerp(avgSpeed, theSpeed, Time.deltaTime * 5);
                }
                else
                {
                    // On the first frame after release, the flick velocity is taken from avgSpeed.
                    // If either axis exceeds 1, the overlay flashes fully visible and fades out
                    // over one second.
                    if (isDragging)
                    {
                        theSpeed = avgSpeed;
                        isDragging = false;
                        if (Mathf.Abs(theSpeed.x) > 1f || Mathf.Abs(theSpeed.y) > 1f)
                        {
                            rotatingWheel.GetComponent<Image>().CrossFadeAlpha(1f, 0f, true);
                            rotatingWheel.GetComponent<Image>().CrossFadeAlpha(0f, 1f, true);
                        }
                    }
                    // Each frame, theSpeed moves deltaTime × lerpSpeed of the way to zero; at 60
                    // fps that is about 1.7 % per frame.
                    float deltaTime = Time.deltaTime * lerpSpeed;
                    theSpeed = Vector3.Lerp(theSpeed, Vector3.zero, deltaTime);
                }

                // The larger swipe axis decides the turn. A horizontal swipe turns the wheel one
                // way above its center and the other way below it, and a vertical swipe likewise
                // depends on left or right of center, so the wheel follows the finger around its
                // rim. A touch exactly level with the center does not turn it.
                if (Mathf.Abs(theSpeed.x) > Mathf.Abs(theSpeed.y))
                {
                    if (touchPos.y > gameObject.transform.position.y)
                    {
                        transform.Rotate(Camera.main.transform.forward * theSpeed.x * rotationSpeed);

                        if (alreadySpinned)
                        {
                            rotatedDelta = Camera.main.transform.forward * theSpeed.x * rotationSpeed;
                            rotated += Camera.main.transform.forward * theSpeed.x * rotationSpeed;
                        }
                    }
                    else if (touchPos.y < gameObject.transform.position.y)
                    {
                        transform.Rotate(Camera.main.transform.forward * -theSpeed.x * rotationSpeed);

                        if (alreadySpinned)
                        {
                            rotatedDelta = Camera.main.transform.forward * -theSpeed.x * rotationSpeed;
                            rotated += Camera.main.transform.forward * -theSpeed.x * rotationSpeed;
                        }
                    }
                }
                else
                {
                    if (touchPos.x > gameObject.transform.position.x)
                    {
                        transform.Rotate(Camera.main.transform.forward * theSpeed.y * rotationSpeed);

                        if (alreadySpinned)
                        {
                            rotatedDelta = Camera.main.transform.forward * theSpeed.y * rotationSpeed;
                            rotated += Camera.main.transform.forward * theSpeed.y * rotationSpeed;
                        }
                    }
                    else if (touchPos.x < gameObject.transform.position.x)
                    {
                        transform.Rotate(Camera.main.transform.forward * -theSpeed.y * rotationSpeed);

                        if (alreadySpinned)
                        {
                            rotated += Camera.main.transform.forward * -theSpeed.y * rotationSpeed;
                            rotatedDelta = Camera.main.transform.forward * -theSpeed.y * rotationSpeed;
                        }
                    }
                }
                // After release, the spin ends once a frame turns less than 0.05 degrees in z,
                // which at rotationSpeed 10 means a speed under 0.005. A flick already that weak
                // on its first frame ends at once with too little rotation and leads to a retry.
                if (alreadySpinned && Mathf.Abs(rotatedDelta.z) < 0.05f)
                {
                    theSpeed = Vector3.zero;
                    if (Mathf.Abs(rotated.z) >= laps * 360)
                    {
                        if (!showingPrize)
                        {
                            replaySet.transform.Find("ReplayText").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_SPINNINGWHEEL, 0);
                            showingPrize = true;
                            theSpeed = Vector3.zero;
                            ShowPrize();
                            // Random.Range(1, 101) with ints gives 1 to 100. So the video button
                            // appears 10 %, 8 %, 5 % or 3 % of the time when BoxDropChance is
                            // below 9, below 15, below 20, or 20 and above, and only when an ad is
                            // ready.
                            float randomValue = UnityEngine.Random.Range(1, 101);
                            if (Advertisement.IsReady() && GameController.BoxDropChance < 9f)
                            {
                                if (randomValue > 90)
                                {
                                    videoButton.gameObject.SetActive(true);
                                }
                            }
                            else if (Advertisement.IsReady() && GameController.BoxDropChance < 15f)
                            {
                                if (randomValue > 92)
                                {
                                    videoButton.gameObject.SetActive(true);
                                }
                            }
                            else if (Advertisement.IsReady() && GameController.BoxDropChance < 20f)
                            {
                                if (randomValue > 95)
                                {
                                    videoButton.gameObject.SetActive(true);
                                }
                            }
                            else if (Advertisement.IsReady() && GameController.BoxDropChance >= 20f)
                            {
                                {
                                    if (randomValue > 97)
                                    {
                                        videoButton.gameObject.SetActive(true);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Too little rotation: the retry text is shown, the prize buttons are
                        // hidden and the wheel is reset. ShowSpinningWheel clears alreadySpinned,
                        // so this branch does not run again on the next frame.
                        replaySet.transform.Find("ReplayText").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_SPINNINGWHEEL, 2);
                        replaySet.SetActive(true);
                        acceptButton.gameObject.SetActive(false);
                        rerollButton.gameObject.SetActive(false);
                        videoButton.gameObject.SetActive(false);
                        isFinalPrizeVisible = false;
                        ShowSpinningWheel(true);
                        ResetPrizeAnimations();
                        replaySet.gameObject.SetActive(true);
                        replaySet.transform.Find("ReplayText").gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The base is the highest enemy coin value plus the artifact percentage. Int Random.Range
    /// excludes its upper bound, so with a base of 120 the bag is 1800–2880, the chest 3000–4680
    /// and the coins 1200–1680. Gems are a float from 20 to 30 whatever the base, and the treasure
    /// has no amount and an empty label.
    /// </summary>
    public void CreatePrizes()
    {
        double prize = Global.GlobalMethods.GetHighestEnemyCoinValue();
        prize += (prize * goldQuantityArtifactEffect / 100d);

        prizeMoney[0] = 0; //TREASURE 
        prizeMoney[1] = prize * (UnityEngine.Random.Range(15, 25)); //BAG
        prizeMoney[2] = prize * (UnityEngine.Random.Range(25, 40)); //CHEST
        prizeMoney[3] = UnityEngine.Random.Range(20f, 30f); //GEMS 
        prizeMoney[4] = prize * (UnityEngine.Random.Range(10, 15)); //COINS

        prizeTexts[0].text = string.Empty;
        prizeTexts[1].text = Utils.ParseNumber(prizeMoney[1]);
        prizeTexts[2].text = Utils.ParseNumber(prizeMoney[2]);
        prizeTexts[3].text = Utils.ParseNumber(prizeMoney[3]);
        prizeTexts[4].text = Utils.ParseNumber(prizeMoney[4]);

    }

    public void SetSelectedPrize(int index)
    {
        selectedPrize = index;
    }

    public void SetNeedResetAnimation(bool flag)
    {
        needToResetAnimation = flag;
    }

    /// <summary>
    /// Needs selectedPrize between 0 and 4 and within selectedPrizesGO, because it indexes
    /// prizeTexts and selectedPrizesGO with it. It fades in the mist over 0.5 seconds and scales
    /// the final prize from 1 to 2 over one second. It copies the label, shows only the selected
    /// prize object, and for the treasure switches both skeletons to Premio, which the Complete
    /// handlers keep repeating.
    /// </summary>
    private void ShowPrize()
    {
        /// Audio Stuff ///
        AudioManager.instance.PlaySFXWheel(AudioManager.SFXWheel.PrizeMelody);

        mist.SetActive(true);
        mist.GetComponent<Image>().CrossFadeAlpha(1.0f, 0.5f, true);
        isFinalPrizeVisible = true;

        finalPrizeGo.SetActive(true);
        finalPrizeGo.transform.localScale = new Vector3(1, 1, 1f);
        finalPrizeGo.transform.DOScale(2f, 1f);
        finalPrizeGo.transform.Find("prize_text").GetComponent<Text>().text = prizeTexts[selectedPrize].text;
        // Every prize object is hidden first, so exactly one stays active after the next line.
        for (int i = 0; i < selectedPrizesGO.Length; i++)
        {
            selectedPrizesGO[i].SetActive(false);
        }
        selectedPrizesGO[selectedPrize].SetActive(true);
        if (selectedPrize == 0)
        {
            finalPrizeGo.transform.Find("prize_image_0").GetComponent<Image>().sprite = artifactImage;
        }
        else if (selectedPrize == 1)
        {
            finalPrizeGo.transform.Find("prize_image_1").GetComponent<Image>().sprite = bagImage;
        }
        else if (selectedPrize == 2)
        {
            finalPrizeGo.transform.Find("prize_image_2").GetComponent<Image>().sprite = chestImage;
        }
        else if (selectedPrize == 3)
        {
            finalPrizeGo.transform.Find("prize_image_3").GetComponent<Image>().sprite = gemImage;
        }
        else if (selectedPrize == 4)
        {
            finalPrizeGo.transform.Find("prize_image_4").GetComponent<Image>().sprite = coinsImage;
        }
        /// Audio Stuff ///
        if (selectedPrize == 0)
        {
            AudioManager.instance.PlaySFXWheel(AudioManager.SFXWheel.Treasure);
        }
        else if (selectedPrize == 1)
        {
            // The bag reuses the coins sound.
            AudioManager.instance.PlaySFXWheel(AudioManager.SFXWheel.Coins);
        }
        else if (selectedPrize == 2)
        {
            AudioManager.instance.PlaySFXWheel(AudioManager.SFXWheel.Chest);
        }
        else if (selectedPrize == 3)
        {
            AudioManager.instance.PlaySFXWheel(AudioManager.SFXWheel.Gem);
        }
        else if (selectedPrize == 4)
        {
            AudioManager.instance.PlaySFXWheel(AudioManager.SFXWheel.Coins);
        }
        if (selectedPrize == 0)
        {
            backgroundSA.state.ClearTracks();
            backgroundSA.skeleton.SetToSetupPose();
            backgroundSA.state.SetAnimation(0, "Premio", false);

            foregroundSA.state.ClearTracks();
            foregroundSA.skeleton.SetToSetupPose();
            foregroundSA.state.SetAnimation(0, "Premio", false);
        }
        replaySet.transform.parent.GetComponent<Canvas>().transform.localPosition = new Vector3(0, -455f, 0);
        replaySet.SetActive(true);
        // The buttons are shown here; rerolls and video respins restore them with
        // ShowSpinningWheel, which does not hide them itself.
        rerollButton.gameObject.SetActive(true);
        acceptButton.gameObject.SetActive(true);

        if (tutorialSpinning1 != null)
        {
            tutorialSpinning1(TutorialManager.TUTORIAL_TYPES.TUT_SPINNING1);
        }

        if (tutorialSpinning4 != null)
        {
            tutorialSpinning4(TutorialManager.TUTORIAL_TYPES.TUT_SPINNING4);
        }
    }

    /// <summary>
    /// Only the accept button calls this, and only while isFinalPrizeVisible is set. The treasure
    /// logs the seconds since the last treasure, but only when the inventory already holds
    /// treasures, then opens the treasure canvas. Gems go through TryRetrieveGems; offline it
    /// clears isFinalPrizeVisible, so this method returns early and the wheel stays open. Any other
    /// prize is paid as coins.
    /// </summary>
    public void RetrievePrize()
    {
        if (selectedPrize == 0)
        {
            if (InventoryManager.allTreasures.Count != 0)
            {
                GameAnalytics.NewDesignEvent("Statistics:Roulette:SecondsTreasure", secondsSinceLastTreasure);
            }
            // Removing the handler before adding it keeps exactly one subscription, even if this
            // runs twice before the canvas finishes loading.
            TreasuresManager.OnFinishLoadingEvent -= MakeTreasuresVisible;
            TreasuresManager.OnFinishLoadingEvent += MakeTreasuresVisible;
            GlobalVariables.InstantiateTreasureCanvas();
            secondsSinceLastTreasure = 0;
        }
        else if (selectedPrize == 3)
        {
            TryRetrieveGems();
            if (!isFinalPrizeVisible)
            {
                return; // Offline the wheel was set for another spin, so it stays open
            }
        }
        else
        {
            // A prize of 2000 becomes five coins of 400. Each coin lands -20 to 19 units from the
            // final prize, since int Random.Range excludes 20.
            double dividedTotalCoins = prizeMoney[selectedPrize] / 5d;
            for (int i = 0; i < 5; i++)
            {
                int offsetX = UnityEngine.Random.Range(-20, 20);
                int offsetY = UnityEngine.Random.Range(-20, 20);
                Vector3 newPos = new Vector3(finalPrizeGo.transform.position.x + offsetX, finalPrizeGo.transform.position.y + offsetY, -10.0f);

                cm.CreateCoin(dividedTotalCoins, newPos, "wheel");
            }
            RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.COINS, 20);
        }
        // For the treasure, only the prize visuals are hidden and the wheel stays in place. Every
        // other prize hides the wheel, which raises OnDestroyEvent.
        if (selectedPrize == 0)
        {
            SetObjectsForTreasure(false);
        }
        else
        {
            ds.StopGame(false); // Le da al jugador la posibilidad de volver a jugar
            ShowSpinningWheel(false);
        }

        ///GA LOG PRIZES
        if (selectedPrize == 0)
        {
            GameAnalytics.NewDesignEvent("Roulette:Treasures:TotalTreasures");
            GameAnalytics.NewDesignEvent("Roulette:Prizes:P_Treasure");
        }
        else if (selectedPrize == 1)
        {
            GameAnalytics.NewDesignEvent("Roulette:Prizes:P_Bag");
        }
        else if (selectedPrize == 2)
        {
            GameAnalytics.NewDesignEvent("Roulette:Prizes:P_Chest");
        }
        else if (selectedPrize == 3)
        {
            GameAnalytics.NewDesignEvent("Roulette:Prizes:P_Gem");
        }
        else if (selectedPrize == 4)
        {
            GameAnalytics.NewDesignEvent("Roulette:Prizes:P_Coins");
        }

        // Closes the round: later accept taps are ignored, and the entrance animation may play
        // again in the next round.
        isFinalPrizeVisible = false;

        if (OnWheelSpinned != null)
        {
            OnWheelSpinned(); // Manda que la wheel se ha jugado una vez
        }
        initialAnimationFinished = false;

        isPlayingWheel = false;
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself before making the treasure canvas visible.
    /// </summary>
    private void MakeTreasuresVisible()
    {
        TreasuresManager.OnFinishLoadingEvent -= MakeTreasuresVisible;
        GlobalVariables.treasureCanvasGO.GetComponent<TreasuresManager>().SetVisibility = true;
    }

    /// <summary>
    /// When online and logged in, it shows loading and rounds the gem amount with Convert.ToInt32,
    /// to nearest with halves to even, so 24.5 gives 24. It then asks PlayFab to add the gems and
    /// returns; OnVirtualCurrencySuccesful or OnVirtualCurrencyFailed finishes the job. Otherwise
    /// no gems are granted, and the prize is cleared and the wheel reset for another spin.
    /// </summary>
    public void TryRetrieveGems()
    {
        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);
            int amountToReceive = Convert.ToInt32(prizeMoney[3]);
            if (amountToReceive > 60)
            {
                GameAnalytics.NewErrorEvent(GAErrorSeverity.Info, "[GEMAS][Wheel] Se entregan " + amountToReceive);
            }
            PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest
            {
                VirtualCurrency = StoreController.VC,
                Amount = amountToReceive
            }, OnVirtualCurrencySuccesful, OnVirtualCurrencyFailed);
            return;
        }
        isFinalPrizeVisible = false;
        ShowSpinningWheel(true);
        ResetPrizeAnimations();
    }

    void OnRerollBtnClicked()
    {
        // The tutorial's reroll is free and lands on the treasure.
        if (tutorialSpinning3 != null)
        {
            tutorialSpinning3(TutorialManager.TUTORIAL_TYPES.TUT_SPINNING3);
            ResetShot();
            FakeWheelRotation(1);
            return;
        }
        // Both buttons stay disabled until the server answers, so no second reroll or accept can
        // start meanwhile. The balance is read fresh from PlayFab and checked in SubtractVC.
        rerollButton.interactable = false;
        acceptButton.interactable = false;
        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);
            var request = new GetPlayerCombinedInfoRequest();
            request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams();
            request.InfoRequestParameters.GetUserVirtualCurrency = true;
            PlayFabClientAPI.GetPlayerCombinedInfo(request, SubtractVC, GetInfoFailed);
            return;
        }
        rerollButton.interactable = true;
        acceptButton.interactable = true;
        rerollButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90, true);
    }

    /// <summary>
    /// The balance could not be read: the buttons are restored, loading is hidden, and the shake
    /// signals that the reroll did not happen.
    /// </summary>
    void GetInfoFailed(PlayFabError error)
    {
        rerollButton.interactable = true;
        acceptButton.interactable = true;
        BuyConfirmation.ShowLoading(false);
        rerollButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90, true);
    }

    /// <summary>
    /// Compares the PlayFab balance of StoreController.VC with rerollCost. If it is enough, the
    /// subtraction is requested and the buttons stay disabled until its callback; if not, the
    /// buttons are restored and the shake signals the missing gems.
    /// </summary>
    void SubtractVC(GetPlayerCombinedInfoResult result)
    {
        if (result.InfoResultPayload.UserVirtualCurrency[StoreController.VC] >= rerollCost)
        {
            BuyConfirmation.ShowLoading(false);
            PlayFabClientAPI.SubtractUserVirtualCurrency(
                new SubtractUserVirtualCurrencyRequest
                {
                    Amount = rerollCost,
                    VirtualCurrency = StoreController.VC
                },
                OnSubstractedVirtualCurrency,
                OnSubstractionFailed
                );
            return;
        }

        BuyConfirmation.ShowLoading(false);
        rerollButton.interactable = true;
        acceptButton.interactable = true;
        rerollButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90, true);
    }

    /// <summary>
    /// The buttons come back without a shake, and the displayed prize stays as it was.
    /// </summary>
    void OnSubstractionFailed(PlayFabError error)
    {
        rerollButton.interactable = true;
        acceptButton.interactable = true;
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// Payment succeeded, so the wheel resets for a new spin. The cost grows by 25 while it is
    /// below 350: starting from 35 it goes 60, 85, … 335, then 360, and stays there.
    /// </summary>
    void OnSubstractedVirtualCurrency(ModifyUserVirtualCurrencyResult result)
    {
        GameAnalytics.NewDesignEvent("Roulette:Rerolls:Reroll");
        isFinalPrizeVisible = false;
        ShowSpinningWheel(true);
        ResetPrizeAnimations();
        BackEndManager.SendEventVirtualCurrencyModified();
        if (rerollCost < 350)
        {
            rerollCost += 25;
        }
        rerollButton.interactable = true;
        acceptButton.interactable = true;
        rerollButton.transform.Find("GemText").GetComponent<Text>().text = rerollCost.ToString();
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// The same reset a paid reroll performs, without payment; the tutorial reroll uses it.
    /// </summary>
    public void ResetShot()
    {
        isFinalPrizeVisible = false;
        ShowSpinningWheel(true);
        ResetPrizeAnimations();
    }

    /// <summary>
    /// Starting from 25, later rerolls climb to at most 350.
    /// </summary>
    public void ResetRerollCost()
    {
        rerollCost = 25;
        rerollButton.transform.Find("GemText").GetComponent<Text>().text = rerollCost.ToString();
    }

    /// <summary>
    /// The gems were not granted, yet the round closes as if played: OnWheelSpinned fires and the
    /// entrance animation is allowed again.
    /// </summary>
    void OnVirtualCurrencyFailed(PlayFabError error)
    {
        isFinalPrizeVisible = false;
        // Da la posibilidad de volver a jugar la wheel
        if (OnWheelSpinned != null)
        {
            OnWheelSpinned(); // Manda que la wheel se ha jugado una vez
        }

        initialAnimationFinished = false;
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// Uses the BalanceChange reported by the server, not the local prize amount, for both the
    /// visual effect and the analytics resource event.
    /// </summary>
    void OnVirtualCurrencySuccesful(ModifyUserVirtualCurrencyResult result)
    {
        BuyConfirmation.ShowLoading(false);
        isFinalPrizeVisible = false;
        BackEndManager.SendEventVirtualCurrencyModified();
        RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, result.BalanceChange);
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, StoreController.VC, result.BalanceChange, "wheel", "wheelprize");
        // Da la posibilidad de volver a jugar la wheel
        if (OnWheelSpinned != null)
        {
            OnWheelSpinned(); // Manda que la wheel se ha jugado una vez
        }

        initialAnimationFinished = false;
    }

    /// <summary>
    /// Write-only and static. The value is applied as a percentage in CreatePrizes, so it affects
    /// only prizes created after it is set.
    /// </summary>
    public static float GoldQuantityArtifactEffect
    {
        set
        {
            goldQuantityArtifactEffect = value;
        }
    }

    public void SetCanDrag(bool flag)
    {
        canDrag = flag;
    }

    /// <summary>
    /// false hides the replay panel, the final prize and the mist, as after a treasure is
    /// retrieved; true reactivates this object together with those three.
    /// </summary>
    public void SetObjectsForTreasure(bool flag)
    {
        if (!flag)
        {
            replaySet.SetActive(false);
            finalPrizeGo.SetActive(false);
            mist.SetActive(false);
        }
        else
        {
            this.gameObject.SetActive(true);
            replaySet.SetActive(true);
            finalPrizeGo.SetActive(true);
            mist.SetActive(true);
        }
    }

    /// <summary>
    /// The rewarded video gives a free respin. It re-enables buttons a reroll may have left
    /// disabled and hides the video button.
    /// </summary>
    void OnWheelVideoCompleted()
    {
        isFinalPrizeVisible = false;
        ShowSpinningWheel(true);
        ResetPrizeAnimations();
        rerollButton.interactable = true;
        acceptButton.interactable = true;
        videoButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// With false, RotateWheelControls stops turning the wheel and reading input.
    /// </summary>
    public void SetWheelVisible(bool flag)
    {
        isWheelVisible = flag;
    }

    /// <summary>
    /// While set, drags, releases and all rotation are ignored.
    /// </summary>
    public void BlockControls(bool flag)
    {
        blockControls = flag;
    }

    public void SetWheelAsSpinned(bool flag)
    {
        alreadySpinned = flag;
    }

    public bool GetWheelVisible()
    {
        return isWheelVisible;
    }

    public bool GetBlockControls()
    {
        return blockControls;
    }

    /// <summary>
    /// The plain PlayerPrefs value wins, and ObscuredPrefs is read only when the plain key is
    /// absent. Because SaveData writes only PlayerPrefs, the plain key wins after the first save.
    /// With neither key, the count starts at zero.
    /// </summary>
    public void LoadData()
    {
        bool secondsExist = PlayerPrefs.HasKey(GlobalConstants.SECONDS_SINCE_TREASURE) || ObscuredPrefs.HasKey(GlobalConstants.SECONDS_SINCE_TREASURE);
        if (secondsExist)
        {
            secondsSinceLastTreasure = PlayerPrefs.HasKey(GlobalConstants.SECONDS_SINCE_TREASURE) ? PlayerPrefs.GetFloat(GlobalConstants.SECONDS_SINCE_TREASURE) : ObscuredPrefs.GetFloat(GlobalConstants.SECONDS_SINCE_TREASURE);
        }
        else
        {
            secondsSinceLastTreasure = 0f;
        }
    }

    public void SaveData()
    {
        PlayerPrefs.SetFloat(GlobalConstants.SECONDS_SINCE_TREASURE, secondsSinceLastTreasure);
    }

    /// <summary>
    /// Counts whenever this component is enabled, whether or not the wheel is shown.
    /// </summary>
    private void Update()
    {
        secondsSinceLastTreasure += Time.deltaTime;
    }

    /// <summary>
    /// Both events are static, so without these removals they would keep calling this destroyed
    /// instance.
    /// </summary>
    private void OnDestroy()
    {
        TreasuresManager.OnFinishLoadingEvent -= MakeTreasuresVisible;
        VideoAdsManager.onWheelVideoCompleted -= OnWheelVideoCompleted;
    }
}
