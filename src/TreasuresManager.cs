/*
 * Runs the treasure-reveal screen: it rolls a random treasure's rarity, name and effects from an
 * XML table and localized texts, shows the treasure behind an animated mystery box, and lets the
 * player keep it, discard it or pay to reroll it. Bought treasures wait in a static queue of
 * rarity types. CheckTreasuresInQueue raises OnProcessBuyQueue for the head of the queue,
 * ProcessTreasureInQueue forces that rarity and sets SetVisibility, and MakeVisible generates the
 * card and shows it. Keeping or discarding removes the head, and Exit(true) hides the screen and
 * checks the queue again, which either shows the next entry or raises OnDestroyEvent when the
 * queue is empty. Rerolls go through PlayFab: the balance is read, the cost is subtracted, and a
 * new card with better odds is generated only when the subtraction succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using DG.Tweening.Core;
using Spine.Unity;
using PlayFab;
using PlayFab.ClientModels;
using GameAnalyticsSDK;

/// <summary>
/// Implements IData through SaveData and LoadData, which persist the static treasure queue between
/// sessions.
/// </summary>
public class TreasuresManager : MonoBehaviour, IData, ISetVisibility
{
    public delegate void DestroyEvent();
    public event EventHandler<VisibilityArgs> OnVisibilityChanged;
    /// <summary>
    /// Raised by CheckTreasuresInQueue with the rarity at the head of the queue. Each instance that
    /// has run Start handles it in ProcessTreasureInQueue.
    /// </summary>
    public static event OnProcessBuyQueueEvent OnProcessBuyQueue;
    /// <summary>
    /// Raised by CheckTreasuresInQueue when the queue is empty. DestroyInstance then tears down the
    /// global treasure canvas objects.
    /// </summary>
    public static event DestroyEvent OnDestroyEvent;
    public delegate void OnProcessBuyQueueEvent(Global.GlobalMethods.TREASURE_TYPE type);
    public static event FinishLoadingEvent OnFinishLoadingEvent;
    public delegate void FinishLoadingEvent();
    public static event TutorialSpinning5 tutorialSpinning5;
    public delegate void TutorialSpinning5(TutorialManager.TUTORIAL_TYPES index);
    public static event TutorialShop1 tutorialShop1;
    public delegate void TutorialShop1(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// Receives the finished card's sprites and its colour-tagged texts after every generation,
    /// including rerolls.
    /// </summary>
    public static event GeneratedTreasure OnGeneratedTreasure;
    public delegate void GeneratedTreasure(Sprite frameImage, Sprite treasureImage, string treasureName, string treasureType, string treasureEffects, bool hasFX, string treasureFXAnimationName, Global.GlobalMethods.TREASURE_TYPE type);
    [Header("XML")]
    public TextAsset xmlTreasures;
    [Header("Treasure Sprite")]
    public Image treasureFrame;
    public Image treasureImg;
    public SkeletonAnimation treasureFX;
    public SkeletonAnimation misteryBoxAnimation;
    public GameObject infoContainer;
    public Image backgroundImage;

    [Header("Texts")]
    public Text treasureNameText;
    public Text treasureTypeText;
    public Text treasureEffectsText;
    public Text orText;
    public Text costText;
    public Text commonPercentageText;
    public Text magicalPercentageText;
    public Text rarePercentageText;

    [Header("Buttons")]
    public GameObject getTreasureButton;
    public GameObject generateTreasureButton;
    public Button showTreasureButton;
    public Button discardTreasureButton;

    /// <summary>
    /// Member order matters. GenerateRandomEffects casts the qualifier index and random integers
    /// straight to this enum, so index n selects the nth member, and the six members cap how many
    /// distinct effects one treasure can hold.
    /// </summary>
    public enum EFFECTS
    {
        BOSS_LIFE,
        CRITIC_PROBABILITY,
        GOLD_QUANTITY,
        TAP_DAMAGE,
        DPS,
        CARGO_BOX_PROBABILITY
    }

    XmlDocument xmlDoc;

    /// <summary>
    /// Rebuilt by every SerializeToXML call and passed to InventoryManager, so it only ever holds
    /// the most recent card.
    /// </summary>
    static XmlDocument xmlSerialized;
    static string xmlText;

    /// <summary>
    /// Static so the static SerializeToXML can read them. GenerateRandomInfo writes both of them on
    /// every roll.
    /// </summary>
    static string frameImageName;
    static string treasureImageName;

    GameObject newButton;

    DamageSystem ds;

    public Global.GlobalMethods.TREASURE_TYPE treasureType;

    int totalNumTreasureClasses = 0;
    int totalNumTreasures = 0;
    int numRerolls = 0;
    bool hasFX;
    /// <summary>
    /// Applies to one generation only. GenerateRandomInfo clears it after reading it, so a reroll
    /// of a bought treasure goes back to the rolled odds.
    /// </summary>
    public ObscuredBool forceTreasureType = false;
    /// <summary>
    /// Doubles after each paid reroll, 45, 90, 180, 360, 720, and then stays at 720. MakeVisible
    /// resets it to 45 for every new card.
    /// </summary>
    ObscuredInt regenerateTreasureCost = 45;

    /// <summary>
    /// Holds the name without colour tags, which is what goes into the slot XML. treasureTypeName
    /// likewise holds the bare localized class name.
    /// </summary>
    static string treasureUniqueName;
    static string treasureTypeName;
    public static Button getTreasureGO;
    public static Button generateTreasureGO;

    /// <summary>
    /// Hex colours used as rich-text color values on the card texts. The one chosen for a card is
    /// also stored in its slot XML.
    /// </summary>
    public const string cCommon = "#FFFFFF";
    public const string cMagical = "#5B5BF0";
    public const string cRare = "#FFF008";
    public const string cEpic = "#7C00FF";
    public const string cLegendary = "#DB7200";
    public const string cSet = "#01FF00";

    static string currentColor;

    /// <summary>
    /// These three lists run in parallel: index i in each of them describes the same effect, and
    /// SerializeToXML zips them together by index.
    /// </summary>
    static List<string> effectText = new List<string>();
    static List<string> effectDescriptionText = new List<string>();
    static List<string> effectTypeText = new List<string>();
    /// <summary>
    /// Works first in, first out. Index 0 is the treasure currently on screen. Because the list is
    /// static, it outlives any instance of the screen.
    /// </summary>
    static List<Global.GlobalMethods.TREASURE_TYPE> treasuresQueue = new List<Global.GlobalMethods.TREASURE_TYPE>();

    static float bossLifeEffect;
    static float criticProbabilityEffect;
    static float goldQuantityEffect;
    static float tapDamageEffect;
    static float dpsEffect;
    static float boxProbabilityEffect;

    /// <summary>
    /// Keyed by effect, so each effect appears at most once on a card.
    /// </summary>
    Dictionary<EFFECTS, float> treasureEffects = new Dictionary<EFFECTS, float>();

    /// <summary>
    /// Cached so each run of ShowTreasure and SetTreasureOnSubstitutePosition reuses them instead
    /// of allocating a new wait.
    /// </summary>
    WaitForSeconds showTrsWait = new WaitForSeconds(.52f);
    WaitForSeconds setTrsWait_1 = new WaitForSeconds(.6f);
    WaitForSeconds setTrsWait_2 = new WaitForSeconds(1.2f);

    // Use this for initialization
    void Start()
    {
        DataManager.DataObjects.Add(this);

        // Removing before adding leaves at most one DestroyInstance delegate from this instance on
        // the static event.
        OnDestroyEvent -= DestroyInstance;
        OnDestroyEvent += DestroyInstance;

        inside = new Vector3(-2.55f, 94f, -2.55f);
        // Puts x one and a half panel widths past the right edge of the screen. MakeInvisible
        // parks the panel there rather than deactivating it.
        outside = new Vector3(Screen.width + (GetComponent<RectTransform>().rect.width * 1.5f), 94f, 0);

        newButton = GameObject.Find("Menu/UI/Bottom/Menu/ButtonCanvas/New Treasure Button");

        ds = GameObject.Find("Controllers/GameController").GetComponent<DamageSystem>();

        treasureFrame.gameObject.SetActive(false);
        showTreasureButton.interactable = false;

        showTreasureButton.onClick.AddListener(() =>
        {
            MoveMisteryBox();
        });

        // Makes this instance reachable from the static CheckTreasuresInQueue. DestroyInstance and
        // OnDestroy remove the handler again.
        OnProcessBuyQueue += ProcessTreasureInQueue;

        // Recorded once at start so FadeOut and ResetComposition can put the show button and the
        // frame back after they have been animated away.
        showTreasureOriginalPos = showTreasureButton.transform.localPosition;
        treasureFrameOriginalPos = treasureFrame.gameObject.transform.localPosition;

        // Static handles to the keep and reroll buttons. Each Start overwrites them with the
        // current instance's buttons.
        getTreasureGO = getTreasureButton.GetComponent<Button>();
        generateTreasureGO = generateTreasureButton.GetComponent<Button>();

        discardTreasureButton.interactable = false;

        discardTreasureButton.onClick.AddListener(DiscardTreasure);

        xmlDoc = new XmlDocument();
        // With no resolver, no external entities or DTDs are fetched while the treasure table is
        // parsed.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(xmlTreasures.text);

        // Each treasures element is one category, matched by its id attribute against the category
        // index that GenerateRandomInfo rolls. Its child nodes are the treasure images for that
        // category.
        XmlNodeList nodes = xmlDoc.GetElementsByTagName("treasures");
        int nodesCount = nodes.Count;

        for (int i = 0; i < nodesCount; i++)
        {
            totalNumTreasures += nodes[i].ChildNodes.Count;
        }

        treasureEffectsText.text = string.Empty;

        treasureNameText.text = string.Empty;
        treasureTypeText.text = string.Empty;

        totalNumTreasureClasses = Global.GlobalMethods.TotalChildrenNodes(Global.GlobalConstants.T_OBJECTCLASSES);

        // Fires only after the XML is parsed and the buttons are wired, so listeners can use the
        // screen right away.
        if (OnFinishLoadingEvent != null)
        {
            OnFinishLoadingEvent();
        }
    }

    void DestroyInstance()
    {
        // Runs only through OnDestroyEvent, that is, once the queue has emptied. It also drops the
        // queue handler so this instance stops reacting.
        OnProcessBuyQueue -= ProcessTreasureInQueue;

        Destroy(Global.GlobalVariables.treasureCanvasGO);
        Destroy(Global.GlobalVariables.treasureCardForTutorial);
        Destroy(Global.GlobalVariables.treasureRerollForTutorial);

        Global.GlobalVariables.treasureCanvasGO = null;
        Global.GlobalVariables.treasureCardForTutorial = null;
        Global.GlobalVariables.treasureRerollForTutorial = null;
    }

    /// <summary>
    /// The order of the calls matters. GenerateRandomInfo sets the rarity, currentColor, the frame
    /// and the type text, then GenerateRandomName uses currentColor, and GenerateRandomEffects
    /// fills the effects text last, so the event sends a complete card.
    /// </summary>
    public void GenerateRandomTreasure()
    {
        treasureEffects.Clear();
        treasureEffectsText.text = string.Empty;
        int randCategory;
        Global.GlobalMethods.TREASURE_TYPE type;
        int randObject;
        int randQualifier;
        string typeName;
        string gender;
        // The static treasureImageName is filled directly as the image out parameter, which makes
        // it available to SerializeToXML later.
        GenerateRandomInfo(out type, out randCategory, out randObject, out randQualifier, out typeName, out treasureImageName, out gender);

        GenerateRandomName(randCategory, typeName, randObject, randQualifier, gender);

        GenerateRandomEffects(randQualifier, type);

        // For a common card the FX object is turned off, but AnimationName can still hold the
        // previous rarity's animation. hasFX tells listeners whether to use it.
        string treasureFXAnimationName = string.IsNullOrEmpty(treasureFX.AnimationName) ? string.Empty : treasureFX.AnimationName;

        if (OnGeneratedTreasure != null)
        {
            OnGeneratedTreasure(treasureFrame.sprite, treasureImg.sprite, treasureNameText.text, treasureTypeText.text, treasureEffectsText.text, hasFX, treasureFXAnimationName, type);
        }
    }

    /// <summary>
    /// Picks the rarity, category, qualifier and object indices and the image name. It also updates
    /// the frame, type text, FX and odds labels for the chosen rarity.
    /// </summary>
    void GenerateRandomInfo(out Global.GlobalMethods.TREASURE_TYPE type, out int randCategory, out int randObject, out int randQualifier, out string typeName, out string imgName, out string gender)
    {
        type = Global.GlobalMethods.TREASURE_TYPE.COMMON;
        randCategory = 0;
        randObject = 0;
        randQualifier = 0;
        typeName = string.Empty;
        imgName = string.Empty;
        gender = string.Empty;

        int chance1 = 0;
        int chance2 = 0;
        int chance3 = 0;

        // The integer overload excludes its upper bound, so the roll runs from 0 to 100 inclusive.
        int chanceGenerateType = UnityEngine.Random.Range(0, 101);

        // The odds tier depends on rerolls already paid for this card: none gives 80/15/5, one
        // gives 72/21/7, and two or more give 60/30/10 for common/magical/rare.
        if (numRerolls == 0)
        {
            chance1 = 80;
            chance2 = 15;
            chance3 = 5;
        }
        else if (numRerolls == 1)
        {
            chance1 = 72;
            chance2 = 21;
            chance3 = 7;
        }
        else if (numRerolls >= 2)
        {
            chance1 = 60;
            chance2 = 30;
            chance3 = 10;
        }

        // Trace with one reroll and a roll of 95: 95 is not below 72, and 100 - 7 = 93, so 95 ≥ 93
        // picks RARE. A roll of 80 lands in 72..92 and picks MAGICAL. A forced type, such as EPIC
        // from the queue, bypasses the roll entirely.
        if (!forceTreasureType)
        {
            if (chanceGenerateType < chance1)
            {
                type = Global.GlobalMethods.TREASURE_TYPE.COMMON;
            }
            else if (chanceGenerateType >= chance1 && chanceGenerateType < 100 - chance3)
            {
                type = Global.GlobalMethods.TREASURE_TYPE.MAGICAL;
            }
            else if (chanceGenerateType >= 100 - chance3)
            {
                type = Global.GlobalMethods.TREASURE_TYPE.RARE;
            }
        }
        else
        {
            type = treasureType;
        }

        forceTreasureType = false;

        // Category and qualifier are rolled independently of rarity. The object index is rolled
        // within the chosen rarity's list in the switch below.
        randCategory = UnityEngine.Random.Range(0, Global.GlobalMethods.TotalChildrenNodes(Global.GlobalConstants.T_TREASURE_CATEGORY));
        randQualifier = UnityEngine.Random.Range(0, Global.GlobalMethods.TotalChildrenNodes(Global.GlobalConstants.T_TREASURE_QUALIFIER));

        switch (type)
        {
            case Global.GlobalMethods.TREASURE_TYPE.COMMON:
                randObject = UnityEngine.Random.Range(0, Global.GlobalMethods.TotalChildrenNodes(Global.GlobalConstants.T_TREASURE_COMMON));
                typeName = Global.GlobalConstants.T_TREASURE_COMMON;
                frameImageName = "t_comun";
                currentColor = cCommon;
                treasureFX.gameObject.SetActive(false);
                hasFX = false;
                break;
            case Global.GlobalMethods.TREASURE_TYPE.MAGICAL:
                randObject = UnityEngine.Random.Range(0, Global.GlobalMethods.TotalChildrenNodes(Global.GlobalConstants.T_TREASURE_MAGICAL));
                typeName = Global.GlobalConstants.T_TREASURE_MAGICAL;
                frameImageName = "t_magico";
                currentColor = cMagical;
                treasureFX.gameObject.SetActive(true);
                treasureFX.AnimationName = "fx_t_magic";
                hasFX = true;
                break;
            case Global.GlobalMethods.TREASURE_TYPE.RARE:
                randObject = UnityEngine.Random.Range(0, Global.GlobalMethods.TotalChildrenNodes(Global.GlobalConstants.T_TREASURE_RARE));
                typeName = Global.GlobalConstants.T_TREASURE_RARE;
                frameImageName = "t_raro";
                currentColor = cRare;
                treasureFX.gameObject.SetActive(true);
                treasureFX.AnimationName = "fx_t_rare";
                hasFX = true;
                break;
            case Global.GlobalMethods.TREASURE_TYPE.EPIC:
                randObject = UnityEngine.Random.Range(0, Global.GlobalMethods.TotalChildrenNodes(Global.GlobalConstants.T_TREASURE_EPIC));
                typeName = Global.GlobalConstants.T_TREASURE_EPIC;
                frameImageName = "t_epico";
                currentColor = cEpic;
                treasureFX.gameObject.SetActive(true);
                treasureFX.AnimationName = "fx_t_epic";
                hasFX = true;
                break;
            case Global.GlobalMethods.TREASURE_TYPE.LEGENDARY:
                break;
            case Global.GlobalMethods.TREASURE_TYPE.SET:
                break;
            default:
                break;
        }

        treasureFrame.sprite = Global.GlobalVariables.GetImageByString(frameImageName);
        // The displayed type is wrapped in colour tags. treasureTypeName keeps the bare text for
        // the slot XML.
        treasureTypeText.text = "<color=" + currentColor + ">" + LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES, (int)type) + "</color>";
        treasureTypeName = LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES, (int)type);
        XmlNodeList nodes = xmlDoc.GetElementsByTagName("treasures");
        int nodesCount = nodes.Count;

        for (int i = 0; i < nodesCount; i++)
        {
            // The category's gender attribute is what the Spanish naming uses. If no id matches,
            // gender and imgName stay empty.
            if (nodes[i].Attributes["id"].Value == randCategory.ToString())
            {
                gender = nodes[i].Attributes["gender"].Value;
                XmlNodeList list = nodes[i].ChildNodes;
                // j counts in step with k, so the loop picks list[nodeIndex]. For an empty list,
                // Range(0, 0) returns 0, the loop never runs, and imgName stays empty.
                int nodeIndex = UnityEngine.Random.Range(0, list.Count);
                int j = 0;
                int childCount = list.Count;
                for (int k = 0; k < childCount; k++)
                {
                    if (j == nodeIndex)
                    {
                        imgName = list[k].Attributes["img"].Value;
                        break;
                    }
                    j++;
                }
                break;
            }
        }

        treasureImg.sprite = Global.GlobalVariables.GetImageByString(imgName);

        // The odds only change on the first and second rerolls, because every count of two or more
        // uses the same tier, so only those rolls animate. Each label scrambles to its new number
        // while scaling to 2 and back, in the order rare, magical, common: six 0.3 s steps, 1.8 s
        // in total.
        if (numRerolls > 0 && numRerolls < 3)
        {
            float duration = .3f;

            Sequence seqChangePercentages = DOTween.Sequence();
            seqChangePercentages
                .Append(rarePercentageText.DOText(chance3 + "%", duration, true, ScrambleMode.Numerals))
                .Join(rarePercentageText.gameObject.transform.DOScale(2f, duration))
                .Append(rarePercentageText.gameObject.transform.DOScale(1f, duration))
                .Append(magicalPercentageText.DOText(chance2 + "%", duration, true, ScrambleMode.Numerals))
                .Join(magicalPercentageText.gameObject.transform.DOScale(2f, duration))
                .Append(magicalPercentageText.gameObject.transform.DOScale(1f, duration))
                .Append(commonPercentageText.DOText(chance1 + "%", duration, true, ScrambleMode.Numerals))
                .Join(commonPercentageText.gameObject.transform.DOScale(2f, duration))
                .Append(commonPercentageText.gameObject.transform.DOScale(1f, duration));
        }
        else
        {
            rarePercentageText.text = chance3 + "%";
            magicalPercentageText.text = chance2 + "%";
            commonPercentageText.text = chance1 + "%";
        }
    }

    /// <summary>
    /// Builds the display name from the language stored in PlayerPrefs. English and any other
    /// language use the order object, qualifier, category. Spanish uses category, object,
    /// qualifier, with gendered endings.
    /// </summary>
    void GenerateRandomName(int category, string typeName, int randObject, int qualifier, string gender)
    {
        string name = string.Empty;
        treasureUniqueName = string.Empty;
        name += "<color=" + currentColor + ">";
        switch ((LM.LANGUAGES)PlayerPrefs.GetInt(Global.GlobalConstants.LANGUAGE_SELECTED))
        {
            case LM.LANGUAGES.ENGLISH:
                treasureUniqueName += LM.GetText(typeName, randObject) + " ";
                treasureUniqueName += LM.GetText(Global.GlobalConstants.T_TREASURE_QUALIFIER, qualifier) + " ";
                treasureUniqueName += LM.GetText(Global.GlobalConstants.T_TREASURE_CATEGORY, category);
                break;
            case LM.LANGUAGES.SPANISH:
                treasureUniqueName += LM.GetText(Global.GlobalConstants.T_TREASURE_CATEGORY, category) + " ";
                treasureUniqueName += LM.GetText(typeName, randObject);
                // A trailing '*' on a localized word marks it as gendered. Every '*' in the name
                // so far is stripped and the ending for the category's gender is appended, with
                // "f" picking female and anything else male. Example: category "A", object "B*",
                // gender "f" gives "A B" followed by the female ending, then " " and the
                // qualifier.
                if (LM.GetText(typeName, randObject).EndsWith("*"))
                {
                    treasureUniqueName = treasureUniqueName.Replace("*", string.Empty);
                    if (gender == "f")
                    {
                        treasureUniqueName += LM.GetText(Global.GlobalConstants.T_WORD_GENDERS, (int)Global.GlobalMethods.WORD_GENDERS.FEMALE);
                    }
                    else
                    {
                        treasureUniqueName += LM.GetText(Global.GlobalConstants.T_WORD_GENDERS, (int)Global.GlobalMethods.WORD_GENDERS.MALE);
                    }
                }
                treasureUniqueName += " " + LM.GetText(Global.GlobalConstants.T_TREASURE_QUALIFIER, qualifier);
                if (LM.GetText(Global.GlobalConstants.T_TREASURE_QUALIFIER, qualifier).EndsWith("*"))
                {
                    treasureUniqueName = treasureUniqueName.Replace("*", string.Empty);
                    if (gender == "f")
                    {
                        treasureUniqueName += LM.GetText(Global.GlobalConstants.T_WORD_GENDERS, (int)Global.GlobalMethods.WORD_GENDERS.FEMALE);
                    }
                    else
                    {
                        treasureUniqueName += LM.GetText(Global.GlobalConstants.T_WORD_GENDERS, (int)Global.GlobalMethods.WORD_GENDERS.MALE);
                    }
                }
                break;
            default:
                treasureUniqueName += LM.GetText(typeName, randObject) + " ";
                treasureUniqueName += LM.GetText(Global.GlobalConstants.T_TREASURE_QUALIFIER, qualifier) + " ";
                treasureUniqueName += LM.GetText(Global.GlobalConstants.T_TREASURE_CATEGORY, category);
                break;
        }
        // Only the displayed text gets colour tags. treasureUniqueName stays bare for
        // serialization.
        name += treasureUniqueName;
        name += "</color>";
        treasureNameText.text = name;
    }

    void GenerateRandomEffects(int qualifierID, Global.GlobalMethods.TREASURE_TYPE type)
    {
        int numOfEffects = 0;
        int min = 0;
        int max = 0;

        effectTypeText.Clear();
        effectText.Clear();
        effectDescriptionText.Clear();

        string signChar = "+";

        // Rarity sets the effect count and the value range. For example, RARE gives three effects,
        // each an integer from 6 to 10, because the integer Random.Range excludes max + 1.
        switch (type)
        {
            case Global.GlobalMethods.TREASURE_TYPE.COMMON:
                numOfEffects = 1;
                min = 1;
                max = 2;
                break;
            case Global.GlobalMethods.TREASURE_TYPE.MAGICAL:
                numOfEffects = 2;
                min = 3;
                max = 5;
                break;
            case Global.GlobalMethods.TREASURE_TYPE.RARE:
                numOfEffects = 3;
                min = 6;
                max = 10;
                break;
            case Global.GlobalMethods.TREASURE_TYPE.EPIC:
                numOfEffects = 4;
                min = 12;
                max = 18;
                break;
            case Global.GlobalMethods.TREASURE_TYPE.LEGENDARY:
                numOfEffects = 5;
                min = 20;
                max = 30;
                break;
            case Global.GlobalMethods.TREASURE_TYPE.SET:
                break;
        }

        // The first effect is always the one whose index equals the qualifier index, for example
        // qualifier 2 gives GOLD_QUANTITY. This ties the qualifier word to a guaranteed effect.
        treasureEffects.Add((EFFECTS)qualifierID, UnityEngine.Random.Range(min, max + 1));

        // The remaining effects must be distinct: a duplicate roll undoes the increment with i--
        // and rolls again. This only ends because no rarity asks for more than the six EFFECTS
        // members; a count above six would loop forever.
        for (int i = 0; i < numOfEffects - 1; i++)
        {
            int length = Enum.GetNames(typeof(EFFECTS)).Length;
            EFFECTS rndEffect = (EFFECTS)UnityEngine.Random.Range(0, length);
            if (!treasureEffects.ContainsKey(rndEffect))
            {
                treasureEffects.Add(rndEffect, UnityEngine.Random.Range(min, max + 1));
            }
            else
            {
                i--;
                continue;
            }
        }

        foreach (KeyValuePair<EFFECTS, float> kvp in treasureEffects)
        {
            string types = string.Empty;
            // The sign is reset for every effect, so only BOSS_LIFE, a reduction, shows "-".
            signChar = "+";

            switch (kvp.Key)
            {
                case EFFECTS.BOSS_LIFE:
                    types = LM.GetText(Global.GlobalConstants.T_ARTIFACT_DESCRIPTION, 15);
                    signChar = "-";
                    break;
                case EFFECTS.CRITIC_PROBABILITY:
                    types = LM.GetText(Global.GlobalConstants.T_ARTIFACT_DESCRIPTION, 23);
                    break;
                case EFFECTS.GOLD_QUANTITY:
                    types = LM.GetText(Global.GlobalConstants.T_ARTIFACT_DESCRIPTION, 20);
                    break;
                case EFFECTS.TAP_DAMAGE:
                    types = LM.GetText(Global.GlobalConstants.T_ARTIFACT_DESCRIPTION, 11);
                    break;
                case EFFECTS.DPS:
                    types = LM.GetText(Global.GlobalConstants.T_ARTIFACT_DESCRIPTION, 26);
                    break;
                case EFFECTS.CARGO_BOX_PROBABILITY:
                    types = LM.GetText(Global.GlobalConstants.T_ARTIFACT_DESCRIPTION, 24);
                    break;
                default:
                    break;
            }
            // Example line: a GOLD_QUANTITY value of 8 becomes "+8% " followed by its localized
            // description and a newline.
            treasureEffectsText.text += signChar + kvp.Value + "% " + types + "\n";

            // The stored quantity keeps the sign, for example "-4" for boss life, while the
            // percent sign is recorded once in the expression element.
            effectTypeText.Add(Enum.GetName(typeof(EFFECTS), kvp.Key));
            effectText.Add(signChar + kvp.Value.ToString());
            effectDescriptionText.Add(types);
        }
    }

    /// <summary>
    /// Reads only static fields left by the last generation, so it must run after
    /// GenerateRandomTreasure and before the next one overwrites them. Effects are emitted in list
    /// order, one effect element per index.
    /// </summary>
    static void SerializeToXML()
    {
        xmlSerialized = new XmlDocument();
        xmlText = "<slot>";
        xmlText += string.Format("<name>{0}</name>", treasureUniqueName);
        xmlText += string.Format("<type>{0}</type>", treasureTypeName);
        xmlText += string.Format("<color>{0}</color>", currentColor);
        xmlText += string.Format("<frameimage>{0}</frameimage>", frameImageName);
        xmlText += string.Format("<treasureimage>{0}</treasureimage>", treasureImageName);
        xmlText += "<effects>";
        for (int i = 0; i < effectText.Count; i++)
        {
            xmlText += string.Format("<effect quantity=\"{0}\" description=\"{1}\" type=\"{2}\" />", effectText[i], effectDescriptionText[i], effectTypeText[i]);
        }
        xmlText += "</effects>";
        xmlText += string.Format("<expression>{0}</expression>", "%");
        xmlText += "</slot>";

        xmlSerialized.LoadXml(xmlText);
    }

    /// <summary>
    /// The button is disabled first so a second click cannot start another move and reveal while
    /// this one runs. The move lands on the frame's height and then hands over to the spin.
    /// </summary>
    void MoveMisteryBox()
    {
        showTreasureButton.interactable = false;

        showTreasureButton.transform.DOMoveY(treasureFrame.transform.position.y, .5f).SetEase(Ease.OutQuint)
            .OnComplete(RotateMisteryBoxAnimation);

        if (tutorialSpinning5 != null)
        {
            tutorialSpinning5(TutorialManager.TUTORIAL_TYPES.TUT_SPINNING5);
        }
    }

    /// <summary>
    /// Spins the box on its own track and starts the timed reveal alongside the spin.
    /// </summary>
    void RotateMisteryBoxAnimation()
    {
        AudioManager.instance.PlaySFXWheel(AudioManager.SFXWheel.RotateTreasureCard);
        misteryBoxAnimation.state.AddAnimation(3, "girar", false, .5f);
        StartCoroutine(ShowTreasure());
    }

    IEnumerator ShowTreasure()
    {

        yield return showTrsWait;
        // Alpha is zeroed instantly, a zero duration that ignores time scale, before the objects
        // are enabled. This stops the texts from flashing at full alpha for a frame. The frame and
        // image, which FadeOut left at alpha 0, come back at full alpha.
        treasureFrame.CrossFadeAlpha(1, 0, true);
        treasureImg.CrossFadeAlpha(1, 0, true);
        treasureNameText.CrossFadeAlpha(0, 0, true);
        treasureTypeText.CrossFadeAlpha(0, 0, true);
        treasureEffectsText.CrossFadeAlpha(0, 0, true);
        orText.CrossFadeAlpha(0, 0, true);
        treasureFrame.gameObject.SetActive(true);
        infoContainer.gameObject.SetActive(true);
        orText.gameObject.SetActive(true);
        // The buttons grow back from the zero scale that FadeOut or the substitution screen left
        // them at.
        getTreasureButton.transform.DOScale(1, .5f).SetEase(Ease.InBack);
        generateTreasureButton.transform.DOScale(1, .5f).SetEase(Ease.InBack);
        discardTreasureButton.transform.DOScale(1, .5f).SetEase(Ease.InBack);
        backgroundImage.transform.DOLocalMoveY(-358, .1f);
        treasureNameText.CrossFadeAlpha(1, .5f, false);
        treasureTypeText.CrossFadeAlpha(1, .5f, false);
        treasureEffectsText.CrossFadeAlpha(1, .5f, false);
        orText.CrossFadeAlpha(1, .5f, false);
        treasureImg.enabled = true;
        getTreasureGO.interactable = true;
        generateTreasureGO.interactable = true;
        discardTreasureButton.interactable = true;

        // Counts every reveal, including the ones that follow a reroll.
        Global.GlobalVariables.numTreasuresGenerated++;

    }

    public void ObtainTreasure()
    {
        // With a free slot the card goes straight into the inventory. Otherwise the substitution
        // flow takes over and the queue entry is kept.
        if (!InventoryManager.AreTreasureSlotsFull())
        {
            // The head is removed first. FadeOut(true) ends in Exit(true), which then checks the
            // now shorter queue.
            RemoveTreasureFromQueue();
            SerializeToXML();
            InventoryManager.AddTreasureToInventory(xmlSerialized);
            FadeOut(true);
            if (tutorialShop1 != null)
            {
                // The new-treasure button is shown only when the shop tutorial event has a
                // listener.
                newButton.gameObject.SetActive(true);
                tutorialShop1(TutorialManager.TUTORIAL_TYPES.TUT_SHOP1);
            }
            // The rating-prompt bookkeeping runs only when no other bought treasure is left
            // waiting.
            if (treasuresQueue.Count <= 0)
            {
                int timesTreasureObtained = 0;
                if (ObscuredPrefs.HasKey(Global.GlobalConstants.TIMES_GOT_TREASURE))
                {
                    timesTreasureObtained = ObscuredPrefs.GetInt(Global.GlobalConstants.TIMES_GOT_TREASURE);
                }

                if (ObscuredPrefs.HasKey(Global.GlobalConstants.RATING_STATE))
                {
                    int rateUsState = ObscuredPrefs.GetInt(Global.GlobalConstants.RATING_STATE);

                    // The count is checked before it is incremented. With 3 earlier counted
                    // obtains and a rating state of 0, the prompt appears and the count becomes 4.
                    // With 4, no prompt appears.
                    if (rateUsState == 0 && timesTreasureObtained > 0 && timesTreasureObtained % 3 == 0)
                    {
                        GameObject go = Resources.Load("Prefabs/UI/Rating Screen") as GameObject;
                        Instantiate(go);
                    }
                }
                timesTreasureObtained++;
                ObscuredPrefs.SetInt(Global.GlobalConstants.TIMES_GOT_TREASURE, timesTreasureObtained);
            }

        }
        else
        {
            // Leaves the queue untouched: the head still describes the card being placed.
            ShowTreasureSubstitutionScreen();
        }
    }

    public void RerollTreasure()
    {
        // Logged on every button press, before any connection or balance check.
        GameAnalytics.NewDesignEvent("Roulette:Treasures:NumReroll");
        // All three buttons stay locked while the PlayFab calls are in flight. Every failure path
        // below unlocks them again and shakes the reroll button.
        generateTreasureGO.interactable = false;
        getTreasureGO.interactable = false;
        discardTreasureButton.interactable = false;

        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);
            GetPlayerCombinedInfoRequest request = new GetPlayerCombinedInfoRequest();
            request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams();
            request.InfoRequestParameters.GetUserVirtualCurrency = true;

            // The success path continues in SubtractVC, then in OnSubstractedVirtualCurrency or
            // OnSubstractionFailed.
            PlayFabClientAPI.GetPlayerCombinedInfo(request,
            SubtractVC,
            (PlayFabError error) =>
            {
                BuyConfirmation.ShowLoading(false);
                generateTreasureGO.interactable = true;
                getTreasureGO.interactable = true;
                discardTreasureButton.interactable = true;
                generateTreasureButton.transform.DOShakeScale(.6f, .5f, 10, 90, true);
            });
        }
        else
        {
            generateTreasureGO.interactable = true;
            getTreasureGO.interactable = true;
            discardTreasureButton.interactable = true;
            generateTreasureButton.transform.DOShakeScale(.6f, .5f, 10, 90, true);
        }
    }

    void SubtractVC(GetPlayerCombinedInfoResult result)
    {
        // The balance is compared with the current cost before subtracting. With too little
        // currency the card stays and the buttons come back.
        if (result.InfoResultPayload.UserVirtualCurrency[StoreController.VC] >= regenerateTreasureCost)
        {
            PlayFabClientAPI.SubtractUserVirtualCurrency(new SubtractUserVirtualCurrencyRequest()
            {
                Amount = regenerateTreasureCost,
                VirtualCurrency = StoreController.VC
            }, OnSubstractedVirtualCurrency, OnSubstractionFailed);
        }
        else
        {
            BuyConfirmation.ShowLoading(false);
            generateTreasureGO.interactable = true;
            getTreasureGO.interactable = true;
            discardTreasureButton.interactable = true;
            generateTreasureButton.transform.DOShakeScale(.6f, .5f, 10, 90, true);
        }
    }

    void OnSubstractionFailed(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
        generateTreasureGO.interactable = true;
        getTreasureGO.interactable = true;
        discardTreasureButton.interactable = true;
        generateTreasureButton.transform.DOShakeScale(.6f, .5f, 10, 90, true);
    }

    /// <summary>
    /// Only a successful subtraction raises the cost and the reroll count. The new count picks the
    /// odds tier for the next roll.
    /// </summary>
    void OnSubstractedVirtualCurrency(ModifyUserVirtualCurrencyResult result)
    {
        BuyConfirmation.ShowLoading(false);

        // The guard stops the doubling once the cost reaches 720: 360 doubles to 720, and 720 is
        // not below 720.
        if (regenerateTreasureCost < 720)
        {
            regenerateTreasureCost *= 2;
        }

        numRerolls++;

        // Design events bucket the reroll count, with everything from the fifth reroll on counted
        // as 5+.
        if (numRerolls == 1)
        {
            GameAnalytics.NewDesignEvent("Roulette:Treasures:Reroll_1");
        }
        else if (numRerolls == 2)
        {
            GameAnalytics.NewDesignEvent("Roulette:Treasures:Reroll_2");
        }
        else if (numRerolls == 3)
        {
            GameAnalytics.NewDesignEvent("Roulette:Treasures:Reroll_3");
        }
        else if (numRerolls == 4)
        {
            GameAnalytics.NewDesignEvent("Roulette:Treasures:Reroll_4");
        }
        else if (numRerolls > 4)
        {
            GameAnalytics.NewDesignEvent("Roulette:Treasures:Reroll_5+");
        }


        // FadeOut without exit keeps the screen open. SetupInitialComposition waits out the 0.5 s
        // fade and then rolls a new card.
        FadeOut();
        BackEndManager.SendEventVirtualCurrencyModified();
        UpdateRerollCostText();
        StartCoroutine(SetupInitialComposition());
        // These stay off through the wait, so the fading card can be neither kept, discarded nor
        // paid for again, and until the next reveal.
        generateTreasureGO.interactable = false;
        getTreasureGO.interactable = false;
        discardTreasureButton.interactable = false;
    }

    void UpdateRerollCostText()
    {
        costText.text = regenerateTreasureCost.ToString();
    }

    /// <summary>
    /// The head is removed without saving the card. FadeOut(true) then closes the screen and moves
    /// the queue along.
    /// </summary>
    void DiscardTreasure()
    {
        getTreasureGO.interactable = false;
        generateTreasureGO.interactable = false;
        discardTreasureButton.interactable = false;

        RemoveTreasureFromQueue();

        FadeOut(true);
    }

    /// <summary>
    /// Clears the card's texts and buttons. The coroutine starts only after the reroll button's
    /// shrink finishes, so the substitution screen appears once the card area is empty.
    /// </summary>
    void ShowTreasureSubstitutionScreen()
    {
        treasureNameText.CrossFadeAlpha(0, .2f, false);
        treasureTypeText.CrossFadeAlpha(0, .2f, false);
        treasureEffectsText.CrossFadeAlpha(0, .2f, false);
        orText.CrossFadeAlpha(0, .2f, false);
        getTreasureGO.interactable = false;
        generateTreasureGO.interactable = false;
        discardTreasureButton.interactable = false;
        getTreasureButton.transform.DOScale(0, .5f).SetEase(Ease.InBack);
        discardTreasureButton.transform.DOScale(0, .5f).SetEase(Ease.InBack);
        generateTreasureButton.transform.DOScale(0, .5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            StartCoroutine(SetTreasureOnSubstitutePosition());
        });

        backgroundImage.transform.DOLocalMoveY(-1100, 1f);
    }

    /// <summary>
    /// Moves the current card into the substitution screen's new-treasure slot and then hides this
    /// screen.
    /// </summary>
    IEnumerator SetTreasureOnSubstitutePosition()
    {
        Global.GlobalVariables.InstantiateTreasureSubstitutionScreen();
        // Removing before adding keeps a single SetUpTreasureSubstitutionInstance subscription on
        // the new screen.
        Global.GlobalVariables.treasureSubstitutionScript.OnFinishLoadingEvent -= SetUpTreasureSubstitutionInstance;
        Global.GlobalVariables.treasureSubstitutionScript.OnFinishLoadingEvent += SetUpTreasureSubstitutionInstance;
        yield return setTrsWait_1;
        transform.Find("BlockingBackground").GetComponent<Image>().CrossFadeAlpha(0, .2f, false);
        Sequence sq = DOTween.Sequence();
        // The frame shrinks to 0.555 and, together with the image, slides to two units right of
        // the new-treasure slot over one second.
        sq.Append(treasureFrame.transform.DOScale(.555f, .5f))
            .Join(treasureFrame.transform.DOMoveX(TreasureSubstitution.newTreasureGO.transform.position.x + 2, 1))
            .Join(treasureFrame.transform.DOLocalMoveY(170, 1))
            .Join(treasureImg.transform.DOMoveX(TreasureSubstitution.newTreasureGO.transform.position.x + 2, 1))
            .Join(treasureImg.transform.DOLocalMoveY(0, 1));
        // The 1.2 s wait outlasts the one-second slide, so the card has arrived before the new
        // treasure is made visible there.
        yield return setTrsWait_2;
        Global.GlobalVariables.treasureSubstitutionScript.MakeNewTreasureVisible();
        yield return new WaitForEndOfFrame();
        // Hides without checking the queue: the head entry stays until
        // SubstituteTreasureInInventory or AddTreasureToInventory removes it.
        Exit();
    }

    void SetUpTreasureSubstitutionInstance()
    {
        // Unsubscribing itself first makes this handler run once per substitution screen.
        Global.GlobalVariables.treasureSubstitutionScript.OnFinishLoadingEvent -= SetUpTreasureSubstitutionInstance;
        // Passes the card exactly as displayed, colour-tagged texts included, to the substitution
        // screen.
        Global.GlobalVariables.treasureSubstitutionScript.SetupNewTreasure(treasureFrame.sprite, treasureImg.sprite, treasureNameText.text, treasureTypeText.text, treasureEffectsText.text, hasFX, treasureFX.AnimationName);
        Global.GlobalVariables.treasureSubstitutionScript.SetVisibility = true;
    }

    public static void AddBuyTreasureToQueue(Global.GlobalMethods.TREASURE_TYPE type)
    {
        // Only appends. The treasure is shown when CheckTreasuresInQueue next runs.
        treasuresQueue.Add(type);
    }

    public static void RemoveTreasureFromQueue()
    {
        // Calling this on an empty queue does nothing, so an extra call cannot throw.
        if (treasuresQueue.Count > 0)
        {
            treasuresQueue.RemoveAt(0);
        }
    }

    public static void CheckTreasuresInQueue(bool shouldDestroy = false)
    {
        // Shows the head of the queue if there is one; otherwise it signals that the treasure
        // screen can be torn down.
        if (treasuresQueue.Count > 0)
        {
            if (OnProcessBuyQueue != null)
            {
                OnProcessBuyQueue(treasuresQueue[0]);
            }
        }
        else
        {
            if (OnDestroyEvent != null)
            {
                OnDestroyEvent();
            }
        }
    }

    void ProcessTreasureInQueue(Global.GlobalMethods.TREASURE_TYPE trsType)
    {
        // Must be set before SetVisibility, because MakeVisible generates the card immediately and
        // reads the forced type.
        forceTreasureType = true;
        treasureType = trsType;
        SetVisibility = true;
    }

    public static int GetTreasuresInQueue()
    {
        return treasuresQueue.Count;
    }

    /// <summary>
    /// Replaces inventory slot id with the current card and then drops the queue head that card
    /// came from.
    /// </summary>
    public void SubstituteTreasureInInventory(int id)
    {
        SerializeToXML();
        InventoryManager.SubstituteTreasure(id, xmlSerialized);
        RemoveTreasureFromQueue();
    }

    public void AddTreasureToInventory()
    {
        SerializeToXML();
        InventoryManager.AddTreasureToInventory(xmlSerialized);
        RemoveTreasureFromQueue();
    }

    IEnumerator SetupInitialComposition()
    {
        // The 0.6 s wait outlasts FadeOut's 0.5 s fades, so the old card is gone before it is
        // hidden and replaced.
        yield return new WaitForSeconds(.6f);
        treasureFrame.gameObject.SetActive(false);
        infoContainer.gameObject.SetActive(false);
        orText.gameObject.SetActive(false);

        GenerateRandomTreasure();

        // The box returns to its setup pose and idles, ready for the next click on the show
        // button.
        misteryBoxAnimation.state.ClearTracks();
        misteryBoxAnimation.skeleton.SetToSetupPose();
        misteryBoxAnimation.state.AddAnimation(0, "idle", true, .5f);

        showTreasureButton.interactable = true;
        generateTreasureGO.interactable = false;
        getTreasureGO.interactable = false;
        discardTreasureButton.interactable = false;
        yield return null;
    }

    /// <summary>
    /// Fades the card and shrinks the buttons. With exit true it also lowers the background and
    /// closes the screen once the shrink completes.
    /// </summary>
    void FadeOut(bool exit = false)
    {
        treasureNameText.CrossFadeAlpha(0, .5f, false);
        treasureTypeText.CrossFadeAlpha(0, .5f, false);
        treasureEffectsText.CrossFadeAlpha(0, .5f, false);
        orText.CrossFadeAlpha(0, .5f, false);
        treasureFrame.CrossFadeAlpha(0, .5f, false);
        treasureImg.CrossFadeAlpha(0, .5f, false);
        // The frame and image fade to alpha 0 and are never faded back in here. The next reveal
        // (ShowTreasure) restores their alpha.
        showTreasureButton.transform.localPosition = showTreasureOriginalPos;
        getTreasureGO.interactable = false;
        generateTreasureGO.interactable = false;
        discardTreasureButton.interactable = false;
        getTreasureButton.transform.DOScale(0, .5f).SetEase(Ease.InBack);
        discardTreasureButton.transform.DOScale(0, .5f).SetEase(Ease.InBack);
        if (!exit)
        {
            generateTreasureButton.transform.DOScale(0, .5f).SetEase(Ease.InBack);
        }
        else
        {
            backgroundImage.transform.DOLocalMoveY(-1100, .5f);
            generateTreasureButton.transform.DOScale(0, .5f).SetEase(Ease.InBack).OnComplete(() =>
            {
                // Passing true makes closing the screen move the queue along, for example to the
                // next bought treasure.
                Exit(true);
            });
        }
    }

    /// <summary>
    /// Undoes what the substitution flow moved: the blocking background returns to full alpha at
    /// once, and the frame returns to its start position and scale.
    /// </summary>
    void ResetComposition()
    {
        showTreasureButton.transform.localPosition = showTreasureOriginalPos;
        transform.Find("BlockingBackground").GetComponent<Image>().CrossFadeAlpha(1, 0, true);
        treasureFrame.gameObject.SetActive(false);
        infoContainer.gameObject.SetActive(false);
        orText.gameObject.SetActive(false);
        treasureFrame.gameObject.transform.localPosition = treasureFrameOriginalPos;
        treasureFrame.transform.DOScale(1, 0);
    }

    /// <summary>
    /// The checkQueue argument decides whether hiding also moves the queue along. Only pass true
    /// once the current treasure's queue entry has been handled.
    /// </summary>
    public void Exit(bool checkQueue = false)
    {
        SetVisibility = false;
        if (checkQueue)
        {
            CheckTreasuresInQueue();
        }
    }

    /// <summary>
    /// The card is generated before the box appears, so its content is ready by the time the player
    /// clicks to reveal it.
    /// </summary>
    void MakeVisible()
    {
        GenerateRandomTreasure();

        transform.position = inside;

        misteryBoxAnimation.timeScale = 1;

        misteryBoxAnimation.state.ClearTracks();
        misteryBoxAnimation.skeleton.SetToSetupPose();

        // Plays the appearance once on track 1 and queues the looping idle on track 2.
        misteryBoxAnimation.state.SetAnimation(1, "aparicion", false);
        misteryBoxAnimation.state.AddAnimation(2, "idle", true, 0f);

        showTreasureButton.interactable = true;

        backgroundImage.transform.DOLocalMoveY(-358, .1f);

        getTreasureGO.interactable = false;
        generateTreasureGO.interactable = false;
        discardTreasureButton.interactable = false;

        // Restores the button scales that FadeOut set to 0, ready for the next reveal to animate
        // them.
        getTreasureButton.transform.localScale = new Vector3(1, 1, 1);
        generateTreasureButton.transform.localScale = new Vector3(1, 1, 1);
        discardTreasureButton.transform.localScale = new Vector3(1, 1, 1);

        // Every new card starts again at the base reroll cost.
        regenerateTreasureCost = 45;
        UpdateRerollCostText();
    }

    void MakeInvisible()
    {

        // Moves the panel off screen and resets the reroll count, so the next card uses the base
        // odds.
        transform.position = outside;

        numRerolls = 0;
        showTreasureButton.interactable = false;
        misteryBoxAnimation.state.ClearTracks();
        misteryBoxAnimation.skeleton.SetToSetupPose();
        // Freezes the box at the start of its appearance animation until MakeVisible sets the time
        // scale back to 1.
        misteryBoxAnimation.timeScale = 0f;
        misteryBoxAnimation.state.SetAnimation(0, "aparicion", false);
        ResetComposition();

        ds.StopGame(false);

        // The wheel is reset only when its global object exists.
        if (Global.GlobalVariables.wheelGO != null)
        {
            Global.GlobalVariables.wheelScript.SetSelectedPrize(-1);
            Global.GlobalVariables.wheelScript.SetObjectsForTreasure(true);
            Global.GlobalVariables.wheelScript.ShowSpinningWheel(false);
        }
    }

    bool isVisible;

    Vector3 inside;
    Vector3 outside;

    Vector2 getTreasureBtnOriginalPos;
    Vector2 generateTreasureBtnOriginalPos;

    Vector2 showTreasureOriginalPos;
    Vector2 treasureFrameOriginalPos;

    /// <summary>
    /// The setter runs MakeVisible or MakeInvisible on every assignment, even when the value does
    /// not change, so setting true twice generates two cards.
    /// </summary>
    public bool SetVisibility
    {
        get
        {
            return isVisible;
        }

        set
        {
            isVisible = value;

            if (isVisible)
            {
                MakeVisible();
            }
            else
            {
                MakeInvisible();
            }
        }
    }

    public void UnsuscribeFromAllDelegates()
    {
        if (OnVisibilityChanged != null)
        {
            // Removes each subscriber of this instance's OnVisibilityChanged one by one.
            foreach (EventHandler<VisibilityArgs> subscriber in OnVisibilityChanged.GetInvocationList())
            {
                OnVisibilityChanged -= subscriber;
            }
        }
    }

    #region treasures proprieties

    /// <summary>
    /// Static effect totals with plain storage: no validation or clamping on set.
    /// </summary>
    public static float BossLifeEffect
    {
        get
        {
            return bossLifeEffect;
        }

        set
        {
            bossLifeEffect = value;
        }
    }

    public static float CriticProbabilityEffect
    {
        get
        {
            return criticProbabilityEffect;
        }

        set
        {
            criticProbabilityEffect = value;
        }
    }

    public static float GoldQuantityEffect
    {
        get
        {
            return goldQuantityEffect;
        }

        set
        {
            goldQuantityEffect = value;
        }
    }

    public static float TapDamageEffect
    {
        get
        {
            return tapDamageEffect;
        }

        set
        {
            tapDamageEffect = value;
        }
    }

    public static float DPSEffect
    {
        get
        {
            return dpsEffect;
        }

        set
        {
            dpsEffect = value;
        }
    }

    public static float BoxProbabilityEffect
    {
        get
        {
            return boxProbabilityEffect;
        }

        set
        {
            boxProbabilityEffect = value;
        }
    }
    #endregion

    public void SaveData()
    {
        // Writes the count and one key per entry holding the enum name. Keys from an earlier,
        // longer save remain, but LoadData reads only as many as the count.
        PlayerPrefs.SetInt("trsqcount", treasuresQueue.Count);
        for (int i = 0; i < treasuresQueue.Count; i++)
        {
            PlayerPrefs.SetString("trsqueue_" + i, treasuresQueue[i].ToString());
        }
    }

    public void LoadData()
    {
        // A missing count key reads as 0, so neither loop runs. Entries are appended to the static
        // list, not written over it.
        int numOfTreasuresInQueue = PlayerPrefs.GetInt("trsqcount");
        // If the first entry is in PlayerPrefs, the entries are read from there; otherwise the
        // same keys are read through ObscuredPrefs.
        if (PlayerPrefs.HasKey("trsqueue_0"))
        {
            for (int i = 0; i < numOfTreasuresInQueue; i++)
            {
                treasuresQueue.Add((Global.GlobalMethods.TREASURE_TYPE)Enum.Parse(typeof(Global.GlobalMethods.TREASURE_TYPE), PlayerPrefs.GetString("trsqueue_" + i.ToString())));
            }
        }
        else
        {
            for (int i = 0; i < numOfTreasuresInQueue; i++)
            {
                treasuresQueue.Add((Global.GlobalMethods.TREASURE_TYPE)Enum.Parse(typeof(Global.GlobalMethods.TREASURE_TYPE), ObscuredPrefs.GetString("trsqueue_" + i.ToString())));
            }
        }
        // Anything loaded is shown at once, starting with the head of the queue.
        if (numOfTreasuresInQueue > 0)
        {
            CheckTreasuresInQueue();
        }
    }

    /// <summary>
    /// Never subscribed in the shown code, so its -= in OnDestroy does nothing. OnDestroy also
    /// drops DestroyInstance, which Start subscribes to the static event.
    /// </summary>
    void DestroyObject()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // The static events hold delegates to this instance. Removing them keeps queue and destroy
        // events from reaching a destroyed object.
        OnProcessBuyQueue -= ProcessTreasureInQueue;
        OnDestroyEvent -= DestroyObject;
        OnDestroyEvent -= DestroyInstance;
    }
}
