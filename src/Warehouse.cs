/*
 * Keeps count of up to five collected boxes, shown as child objects, and once all five are present
 * lets a button open the spinning wheel. Start zeroes the counters, registers with DataManager,
 * finds and hides the five box children and wires the button. AddBox is static and uses the static
 * boxes array, so it only works after Start has filled that array; LoadData calls AddBox
 * repeatedly to restore the saved count. Opening the wheel either creates it and waits for
 * Wheel.OnFinishedLoading, or sets up an existing wheel at once; setup hides the boxes and sets
 * the count back to zero.
 */
using UnityEngine;
using Global;

using UnityEngine.UI;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class Warehouse : MonoBehaviour, IData, IReseteable
{
    /// <summary>
    /// Within this class, AddBox decrements it and Start, LoadData and Reset set it to zero.
    /// </summary>
    public static int boxesInWater;
    public static int currentBoxes; // 0 to 5

    // ----- references
    private static GameObject[] boxes;
    public static Menu menu;
    public Button activateButton;
    public DamageSystem ds;

    // ----- events
    public delegate void TutorialFifthBoxDrop1(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// Raised by AddBox when the fifth box arrives.
    /// </summary>
    public static event TutorialFifthBoxDrop1 tutorialFifthBoxDrop1;
    public delegate void TutorialFifthBoxDrop2(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// Raised once the wheel's prizes are built and it is shown.
    /// </summary>
    public static event TutorialFifthBoxDrop2 tutorialFifthBoxDrop2;

    //WarehouseReady Event Delegate
    public delegate void WarehouseReadyEvent();
    public static event WarehouseReadyEvent OnWarehouseReadyEvent;

    /// <summary>
    /// Grows every frame in Update, is sent to analytics and zeroed each time the wheel is created,
    /// and is saved and loaded with the box count.
    /// </summary>
    private float secondsSinceLastRoulette;

    void Awake()
    {


    }
    // Use this for initialization
    void Start()
    {

        boxesInWater = 0;
        currentBoxes = 0;
        // -------- Initialise Boxes
        boxes = new GameObject[5];
        DataManager.DataObjects.Add(this);
        DataManager.ReseteableObjects.Add(this);
        menu = GameObject.Find("Menu/UI/Bottom/Menu").GetComponent<Menu>();
        // Removed again in OnDestroy.
        Wheel.OnDestroyEvent += DestroySpinningWheel;

        for (int i = 0; i < 5; i++)
        {
            // Children named box_0 to box_4 must exist, or the .gameObject access throws.
            boxes[i] = transform.Find("box_" + i).gameObject;
            boxes[i].SetActive(false);
            boxes[i].transform.Find("box_halo").gameObject.SetActive(false);
        }
        activateButton.onClick.AddListener(() => { CheckButtonTouch(); });
    }

    private void CheckButtonTouch()
    {
        // Needs all five boxes and a connection; any other touch does nothing.
        if (currentBoxes == 5 && InternetChecker.IsConnected(true))
        {
            SetUpWheelCreation();
        }
    }

    // --------  Spin the Wheel
    public void SetUpWheelCreation()
    {
        Wheel.isPlayingWheel = true;
        ds.StopGame(true);
        AudioManager.instance.MuteSounds(AudioManager.instance.sfxAS, true);
        AudioManager.instance.MuteSounds(AudioManager.instance.wheelAS, false);   //unMute, par a que se oiga
        AudioManager.instance.PlayMusic(AudioManager.MUSIC.Spinning);

        // With no wheel yet, setup waits for its loading event; removing the handler before adding
        // it keeps one subscription even if this runs again before loading ends.
        if (GlobalVariables.wheelGO == null)
        {
            GlobalVariables.InstantiateSpinningWheel();
            Wheel.OnFinishedLoading -= SetUpWheelSettings;
            Wheel.OnFinishedLoading += SetUpWheelSettings;
        }
        else
            SetUpWheelSettings();
    }

    private void SetUpWheelSettings()
    {
        // Unsubscribes so each load triggers setup only once.
        Wheel.OnFinishedLoading -= SetUpWheelSettings;

        GlobalVariables.wheelScript.ResetRotation();
        GlobalVariables.wheelScript.CreatePrizes();
        CreateSpinningWheel();

        if (tutorialFifthBoxDrop2 != null)
        {
            tutorialFifthBoxDrop2(TutorialManager.TUTORIAL_TYPES.TUT_WAREHOUSE5BOX2);
        }
    }

    public static void AddBox()
    {
        if (currentBoxes < 5)
        {
            currentBoxes += 1;
            boxesInWater -= 1;
            // Shows every box up to the new count, e.g. going from 2 to 3 activates indices 0, 1
            // and 2.
            for (int i = 0; i < currentBoxes; i++)
            {

                boxes[i].SetActive(true);
                boxes[i].GetComponent<Animation>().playAutomatically = false;
            }
            // On the fifth box the menu closes and all five boxes animate with their halos lit.
            if (currentBoxes == 5)
            {
                if (tutorialFifthBoxDrop1 != null)
                {
                    tutorialFifthBoxDrop1(TutorialManager.TUTORIAL_TYPES.TUT_WAREHOUSE5BOX1);
                }
                menu.CloseMenu();
                for (int i = 0; i < currentBoxes; i++)
                {
                    boxes[i].GetComponent<Animation>().Play();
                    boxes[i].transform.Find("box_halo").gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Unlike Reset, this also stops box animations and halos, but it leaves boxesInWater
    /// unchanged.
    /// </summary>
    private void ResetPositions()
    {

        for (int i = 0; i < 5; i++)
        {
            boxes[i].transform.Find("box_halo").gameObject.SetActive(false);
            boxes[i].GetComponent<Animation>().playAutomatically = false;
            boxes[i].GetComponent<Animation>().Stop();
        }

        for (int i = 0; i < 5; i++)
        {
            boxes[i].SetActive(false);
        }
        currentBoxes = 0;
    }


    // ---- Wheel Actions

    private void CreateSpinningWheel()
    {
        // Reports the time before it is zeroed.
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Statistics:Roulette:SecondsRoulette", secondsSinceLastRoulette);
        secondsSinceLastRoulette = 0;
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Roulette:Rerolls:TotalRoulettes");

        GlobalVariables.wheelScript.ResetRerollCost();

        // Hides the boxes and zeroes currentBoxes, so five boxes must be collected again before
        // the next wheel.
        ResetPositions();
        GlobalVariables.wheelScript.ShowSpinningWheel(true);
        GlobalVariables.wheelScript.AnimateCurtains();
    }

    private void DestroySpinningWheel()
    {
        if (GlobalVariables.wheelGO != null)
        {
            GlobalVariables.wheelScript = null;
            // After Destroy, Unity's == makes wheelGO compare equal to null, so the next
            // SetUpWheelCreation creates a new wheel.
            Destroy(GlobalVariables.wheelGO);
        }
    }
    // ----- IDATA IMPLEMENTATION -----------------//
    // Warehouse.boxes
    public void LoadData()
    {
        if (PlayerPrefs.HasKey(GlobalConstants.NUM_BOXES) || ObscuredPrefs.HasKey(GlobalConstants.NUM_BOXES))
        {
            // PlayerPrefs wins when both stores hold the key; SaveData writes only to PlayerPrefs.
            int numBoxes = PlayerPrefs.HasKey(GlobalConstants.NUM_BOXES)? PlayerPrefs.GetInt(GlobalConstants.NUM_BOXES) : ObscuredPrefs.GetInt(GlobalConstants.NUM_BOXES);
            // A saved count above 5 adds no more boxes, because AddBox stops at 5.
            for (int i = 0; i < numBoxes; i++)
            {
                AddBox();
            }
        }
        else
        {
            // Without a saved count the player starts with four boxes, one short of the wheel.
            for (int i = 0; i < 4; i++)
            {
                AddBox();
            }
        }
        // Clears the decrements from the replayed AddBox calls, e.g. loading 3 boxes would
        // otherwise leave -3.
        boxesInWater = 0;

        //secondsSinceLastRoulette
        if (PlayerPrefs.HasKey(GlobalConstants.SECONDS_SINCE_ROULETTE)||ObscuredPrefs.HasKey(GlobalConstants.SECONDS_SINCE_ROULETTE))
        {
            secondsSinceLastRoulette = PlayerPrefs.HasKey(GlobalConstants.SECONDS_SINCE_ROULETTE)? PlayerPrefs.GetFloat(GlobalConstants.SECONDS_SINCE_ROULETTE) : ObscuredPrefs.GetFloat(GlobalConstants.SECONDS_SINCE_ROULETTE); 
        }
        else
        {
            secondsSinceLastRoulette = 0;
        }

        if (OnWarehouseReadyEvent != null)
            OnWarehouseReadyEvent();
        //set Warehouse ready event 
    }

    public void SaveData()
    {
        PlayerPrefs.SetInt(GlobalConstants.NUM_BOXES,currentBoxes);
        PlayerPrefs.SetFloat(GlobalConstants.SECONDS_SINCE_ROULETTE, secondsSinceLastRoulette);
    }

    void Update()
    {
        // At 60 fps this adds about 0.0167 seconds per frame.
        secondsSinceLastRoulette += Time.deltaTime;
    }

    public void Reset()
    {
        Warehouse.currentBoxes = 0;
        boxesInWater = 0;

        for (int i = 0; i < 5; i++)
        {
            boxes[i].SetActive(false);
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < boxes.Length; i++)
        {
            Destroy(boxes[i]);
        }

        Wheel.OnFinishedLoading -= SetUpWheelSettings;
        Wheel.OnDestroyEvent -= DestroySpinningWheel;
    }
}
