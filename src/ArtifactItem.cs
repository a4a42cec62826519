/*
 * Models one artifact whose save data lives in an XML document passed in, combined with a shared
 * artifact table loaded from Resources. The constructor loads that table, looks up five
 * SkillController components by scene path, then calls LoadData. LoadData reads the save fields by
 * child position and reads the effect, base DPS and max level from the table entry at index id.
 * LvlUp raises the level, writes the new values back into the save XML by element name, then calls
 * LoadEffect and ArtifactsManager.UpdateDPSEffect. SaveData stores the save XML in PlayerPrefs.
 */
using System.Xml;
using UnityEngine;

public class ArtifactItem : IData {
    /// <summary>
    /// Raised only from LoadEffect in the TAP_DAMAGE case, after
    /// DamageSystem.TapDamageArtifactEffect is set; being static, subscribers hear it from any
    /// artifact.
    /// </summary>
    public delegate void OnDPTArtifactUpdate();
    public static event OnDPTArtifactUpdate OnDPTArtifactUpdated;

    /// <summary>
    /// Also used as the index into the table's "artifact" elements, so table order must match
    /// artifact ids.
    /// </summary>
    public int id;
    /// <summary>
    /// Appended to ART_ID to form the PlayerPrefs key in SaveData.
    /// </summary>
    public int saveID;
    public string name;
    public string expressionSymbol;
    public string effectDescription;
    public string influence;
    public string optionalInfo;
    public float effectQuantity;
    /// <summary>
    /// Holds -1 when the table's maxlevel attribute is not an integer.
    /// </summary>
    public int maxLvl;
    public int currentLvl;
    /// <summary>
    /// Equals effectQuantity times currentLvl, e.g. 0.5 at level 4 gives 2.0; LvlUp adds
    /// effectQuantity per level, so it stays linear.
    /// </summary>
    public float currentEffectQuantity;
    public int baseDPS, currentDPS;
    public long price;

    /// <summary>
    /// Replaced by LoadData from child 9, then recomputed in LvlUp.
    /// </summary>
    public int upgradeCost = 1;

    private SkillController skillAutoTap;
    private SkillController skillDpsIncrease;
    private SkillController skillCriticalChanceIncrease;
    private SkillController skillCriticalDamageIncrease;
    private SkillController skillTapDamageIncrease;

    public Sprite frameImage;
    public Sprite artifactImage;

    /// <summary>
    /// xmlInfo is the caller's save document and is changed in place by LvlUp; xmlData is the
    /// table, loaded separately for each instance.
    /// </summary>
    private XmlDocument xmlData, xmlInfo;
    private TextAsset xmlArtifacts;

    /// <summary>
    /// Category text must match a member name exactly, since Enum.Parse here is case-sensitive and
    /// throws on unknown text.
    /// </summary>
    private enum CATEGORY {
        SKILL_COOLDOWN,
        ALL_SKILL_COOLDOWN,
        SKILL_DURATION,
        TAP_DAMAGE,
        GOLD_ENEMY_QUANTITY,
        GOLD_ENEMY_APPEAR,
        BOSS_TIME,
        BOSS_LIFE,
        BOSS_FAME_PROBABILITY,
        BOSS_FAME_QUANTITY,
        TRIPULATION_COST,
        ENEMY_PER_LVL,
        ENEMY_GOLD_VALUE,
        INITIAL_LEVEL,
        TAP_CRITICAL_CHANCE,
        TAP_CRITICAL_DAMAGE,
        CARGO_BOX_APPEAR,
        ROULETTE_GOLD,
        DPS
    }

    private CATEGORY categoryEnum;

    /// <summary>
    /// The table must load before LoadData, which indexes it. GameObject.Find only finds active
    /// objects, so a missing or inactive skill object makes GetComponent throw.
    /// </summary>
    public ArtifactItem(int saveID, XmlDocument xml) {
        this.saveID = saveID;
        xmlInfo = xml;

        // Resources.Load returns null for a missing asset, and reading .text then throws.
        xmlArtifacts = (TextAsset)Resources.Load("XML/artefactos");
        xmlData = new XmlDocument();
        xmlData.LoadXml(xmlArtifacts.text);

        // Skills 0 to 4 correspond to the optionalInfo values "0" to "4" checked in LoadEffect.
        skillAutoTap = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 0").GetComponent<SkillController>();
        skillDpsIncrease = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 1").GetComponent<SkillController>();
        skillCriticalChanceIncrease = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 2").GetComponent<SkillController>();
        skillCriticalDamageIncrease = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 3").GetComponent<SkillController>();
        skillTapDamageIncrease = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 4").GetComponent<SkillController>();

        LoadData();
    }

    /// <summary>
    /// Reads save fields by position under the first top-level node: child 0 name, 2 category, 3
    /// influence, 5 symbol, 6 description, 9 upgrade cost, 11 level, 12 optional info, 15 price.
    /// Reordering elements breaks parsing. It does not apply the effect; LoadEffect does.
    /// </summary>
    public void LoadData() {
        XmlNodeList infoItems = xmlInfo.ChildNodes;
        XmlNodeList artifactData = xmlData.GetElementsByTagName("artifact");

        // ChildNodes here are the document's top-level nodes, so a leading XML declaration or
        // comment would become Item(0) and shift every read.
        name = infoItems.Item(0).FirstChild.InnerText;
        id = int.Parse(infoItems.Item(0).Attributes["id"].Value);
        currentLvl = int.Parse(infoItems.Item(0).ChildNodes.Item(11).InnerText);

        categoryEnum = (CATEGORY)System.Enum.Parse(typeof(CATEGORY), infoItems.Item(0).ChildNodes.Item(2).InnerText);

        influence = infoItems.Item(0).ChildNodes.Item(3).InnerText;
        optionalInfo = infoItems.Item(0).ChildNodes.Item(12).InnerText;

        // The artifact entry's first child carries the effect value as text and basedps and
        // maxlevel as attributes.
        effectQuantity = float.Parse(artifactData.Item(id).FirstChild.InnerText);
        expressionSymbol = infoItems.Item(0).ChildNodes.Item(5).InnerText;
        effectDescription = infoItems.Item(0).ChildNodes.Item(6).InnerText;
        currentEffectQuantity = effectQuantity * currentLvl;

        upgradeCost = int.Parse(infoItems.Item(0).ChildNodes.Item(9).InnerText);
        
        baseDPS = int.Parse(artifactData.Item(id).FirstChild.Attributes["basedps"].Value);
        // Example: baseDPS 10 at level 3 gives 30.
        currentDPS = baseDPS * currentLvl;

        price = long.Parse(infoItems.Item(0).ChildNodes.Item(15).InnerText);

        int parsedMaxLvl;
        // A missing maxlevel attribute throws on .Value, so the attribute must exist even when its
        // value is not numeric.
        if (!int.TryParse(artifactData.Item(id).FirstChild.Attributes["maxlevel"].Value, out parsedMaxLvl))
            parsedMaxLvl = -1;
        maxLvl = parsedMaxLvl;
        artifactImage = ArtifactsManager.GetImageByID(id);
        frameImage = Global.GlobalVariables.GetImageByString("t_legendario");
    }

    /// <summary>
    /// Updates in-memory values first so the XML writes below store the new level. Unlike LoadData,
    /// it matches elements by name across every top-level node.
    /// </summary>
    public void LvlUp() {
        currentLvl++;
        currentEffectQuantity += effectQuantity;
        currentDPS += baseDPS;

        XmlNodeList infoItems = xmlInfo.ChildNodes;
        for (int i = 0, count = infoItems.Count; i < count; i++) {
            XmlNodeList infoChildNodes = infoItems[i].ChildNodes;

            for (int j = 0, subCount = infoChildNodes.Count; j < subCount; j++) {
                switch (infoChildNodes[j].Name) {
                    case "currentlvl":
                        infoChildNodes[j].InnerText = currentLvl.ToString();
                        break;
                    case "currenteffect":
                        infoChildNodes[j].InnerText = currentEffectQuantity.ToString();
                        break;
                    case "upgradecost":
                        // "n" makes the cost grow by one per level; any other text is an exponent,
                        // e.g. level 4 with "1.5" gives 4^1.5 = 8 after truncation. upgradecost
                        // must come before currentupgradecost among the children for the stored
                        // value to be the new one.
                        if (infoChildNodes[j].InnerText == "n") {
                            upgradeCost++;
                        } else {
                            upgradeCost = (int)Mathf.Pow(currentLvl, float.Parse(infoChildNodes[j].InnerText));
                        }
                        break;
                    case "currentupgradecost":
                        infoChildNodes[j].InnerText = upgradeCost.ToString();
                        break;
                    case "currentdps":
                        infoChildNodes[j].InnerText = currentDPS.ToString();
                        break;
                }
            }
        }

        // Runs after every field update so the static targets and the DPS total see the new level.
        LoadEffect();
        ArtifactsManager.UpdateDPSEffect();
    }

    /// <summary>
    /// Assigns rather than adds the artifact's total effect to one static target chosen by
    /// category, so calling it repeatedly gives the same result.
    /// </summary>
    public void LoadEffect() {

        switch (categoryEnum) {
            case CATEGORY.SKILL_COOLDOWN:
                // Only "0" to "4" pick a skill; any other value changes nothing.
                if (optionalInfo != string.Empty) {
                    if (optionalInfo == "0")
                        skillAutoTap.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
                    else if (optionalInfo == "1")
                        skillDpsIncrease.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
                    else if (optionalInfo == "2")
                        skillCriticalChanceIncrease.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
                    else if (optionalInfo == "3")
                        skillCriticalDamageIncrease.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
                    else if (optionalInfo == "4")
                        skillTapDamageIncrease.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
                }
                break;
            // Applies the same reduction to all five skills.
            case CATEGORY.ALL_SKILL_COOLDOWN:
                skillAutoTap.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
                skillDpsIncrease.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
                skillCriticalChanceIncrease.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
                skillCriticalDamageIncrease.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
                skillTapDamageIncrease.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
                break;
            case CATEGORY.SKILL_DURATION:
                if (optionalInfo != string.Empty) {
                    if (optionalInfo == "0")
                        skillAutoTap.DurationLocal = currentEffectQuantity;
                    else if (optionalInfo == "1")
                        skillDpsIncrease.DurationLocal = currentEffectQuantity;
                    else if (optionalInfo == "2")
                        skillCriticalChanceIncrease.DurationLocal = currentEffectQuantity;
                    else if (optionalInfo == "3")
                        skillCriticalDamageIncrease.DurationLocal = currentEffectQuantity;
                    else if (optionalInfo == "4")
                        skillTapDamageIncrease.DurationLocal = currentEffectQuantity;
                }
                break;
            case CATEGORY.TAP_DAMAGE:
                // The value is set before the event fires, so handlers read the new amount; the
                // null check covers the case with no subscribers.
                DamageSystem.TapDamageArtifactEffect = currentEffectQuantity;
                if (OnDPTArtifactUpdated != null)
                    OnDPTArtifactUpdated();
                break;
            case CATEGORY.GOLD_ENEMY_QUANTITY:
                Enemy.MimicGoldQuantityArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.GOLD_ENEMY_APPEAR:
                GameController.GoldEnemyChanceArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.BOSS_TIME:
                // Integer targets truncate toward zero, e.g. 2.7 becomes 2.
                Enemy.BossTimeArtifactEffect = (int)currentEffectQuantity;
                break;
            case CATEGORY.BOSS_LIFE:
                DamageSystem.BossLifeArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.BOSS_FAME_PROBABILITY:
                LevelController.FameProbabilityArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.BOSS_FAME_QUANTITY:
                LevelController.FameQuantityArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.TRIPULATION_COST:
                GameController.TripulationCostArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.ENEMY_PER_LVL:
                LevelController.MaxSubLevelArtifactEffect = (int)currentEffectQuantity;
                break;
            case CATEGORY.ENEMY_GOLD_VALUE:
                Enemy.GoldValueArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.INITIAL_LEVEL:
                LevelController.InitialLevelArtifactEffect = (int)currentEffectQuantity;
                break;
            case CATEGORY.TAP_CRITICAL_CHANCE:
                GameController.TapCriticalChanceArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.TAP_CRITICAL_DAMAGE:
                GameController.TapCriticalDamageArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.CARGO_BOX_APPEAR:
                Enemy.BoxProbalityArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.ROULETTE_GOLD:
                Wheel.GoldQuantityArtifactEffect = currentEffectQuantity;
                break;
            case CATEGORY.DPS:
                GameController.IncreaseDPSArtifactEffect = currentEffectQuantity;
                break;
        }
    }

    /// <summary>
    /// Skips empty XML; otherwise the key is ART_ID followed by saveID, e.g. saveID 3 gives ART_ID
    /// + "3".
    /// </summary>
    public void SaveData() {
        if (xmlInfo.InnerXml != string.Empty) {
            PlayerPrefs.SetString(Global.GlobalConstants.ART_ID + saveID.ToString(), xmlInfo.InnerXml);
        }
    }
}
