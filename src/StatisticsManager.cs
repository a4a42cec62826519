/*
 * Builds a rich-text statistics panel from static counters held by other game classes. Start
 * copies the inspector-assigned Text into a static field so that the static UpdateData can write
 * to it without an instance, so UpdateData needs Start to have run first. Each call rebuilds the
 * whole text, with localized labels tinted orange.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatisticsManager : MonoBehaviour {
    public Text statisticsText;

    // Private
    static Text statisticsTextGO;

    /// <summary>
    /// Unity calls this once before the first frame; it is where the static field gets its value.
    /// </summary>
    void Start() {
        statisticsTextGO = statisticsText;
    }
    
    public static void UpdateData() {
        float drop = GameController.BoxDropChance;
        // The two bonuses compound rather than add: a base of 10 with an artifact effect of 20
        // gives 12, then a treasure effect of 50 gives 18, not 17.
        drop += drop * Enemy.boxProbalityArtifactEffect / 100f;
        drop += drop * TreasuresManager.BoxProbabilityEffect / 100f;
        // Plain assignment here clears the previous contents; every later line appends, and a
        // blank line separates groups.
        statisticsTextGO.text = "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 15) + ":</color> " + Utils.ParseNumber(GameController.dps) + "\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 16) + ":</color> " + Utils.ParseNumber(GameController.dpt) + "\n\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 18) + ":</color> " + Utils.ParseNumber(DamageSystem.numTaps) + "\n";
        // Money reuses the text already shown on the money label instead of formatting a number
        // again.
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 17) + ":</color> " + GameController.money_text.text + "\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 27) + ":</color> " + ResetButton.numResets + "\n\n";
        // The cast drops any fractional part of the zone before formatting.
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 46) + ":</color> " + Utils.ParseNumber((int)LevelController.highestZone) + "\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 19) + ":</color> " + Utils.ParseNumber(LevelController.numEnemiesKilled) + "\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 20) + ":</color> " + Utils.ParseNumber(LevelController.numBossesKilled) + "\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 14) + ":</color> " + GameController.totalTripulationLevelsUpgraded + "\n\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 21) + ":</color> " + Utils.ParseNumber(Global.GlobalVariables.numTreasuresGenerated) + "\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 22) + ":</color> " + Utils.ParseNumber(Global.GlobalVariables.numTreasuresObtained) + "\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 23) + ":</color> " + Utils.ParseNumber(ArtifactsManager.numArtifactsObtained) + "\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 47) + ":</color> " + Utils.ParseNumber(ArtifactsManager.DPSEffect) + "%\n\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 24) + ":</color> " + GameController.CriticalChance + "%\n";
        // The multiplier is shown as a bonus percentage, so 0.5 becomes +50%.
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 48) + ":</color> +" + GameController.CriticalDamage * 100f + "%\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 25) + ":</color> " + drop + "%\n";
        statisticsTextGO.text += "<color=#FF8A00FF>" + LM.GetText(Global.GlobalConstants.T_OPTIONS, 26) + ":</color> " + GameController.MimicChance + "%\n";
    }
}
