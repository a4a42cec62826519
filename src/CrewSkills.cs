/// <summary>
/// One of the eight skills a crew member unlocks by level. Personal DPS, global DPS and global tap
/// damage are multipliers (1 = no change); the other values add. The type is the first value that
/// differs from its default, in the order of the SkillType list; the last skill is the evolution.
/// </summary>
public class CrewSkills
{
    public enum SkillType { DPS, GDPS, GTAP, DPSTOTAP, GOLD, CHC, CHD, EVO, SOCKET };

    private SkillType type = SkillType.SOCKET;
    private float dps = 1;
    private float globalDps = 1;
    private float globalTap = 1;
    private float dpsConverted;
    private float gold;
    private float criticalChance;
    private float criticalDamage;
    private bool active;
    private bool added;

    public void Init(float _dps, float _globalDps, float _globalTap, float _dpsConverted, float _gold, float _criticalChance, float _criticalDamage, bool _evo)
    {
        dps = _dps;
        globalDps = _globalDps;
        globalTap = _globalTap;
        dpsConverted = _dpsConverted;
        gold = _gold;
        criticalChance = _criticalChance;
        criticalDamage = _criticalDamage;

        if (_evo) type = SkillType.EVO;
        else if (dps != 1) type = SkillType.DPS;
        else if (globalDps != 1) type = SkillType.GDPS;
        else if (globalTap != 1) type = SkillType.GTAP;
        else if (dpsConverted != 0) type = SkillType.DPSTOTAP;
        else if (gold != 0) type = SkillType.GOLD;
        else if (criticalChance != 0) type = SkillType.CHC;
        else if (criticalDamage != 0) type = SkillType.CHD;
        else type = SkillType.SOCKET;
    }

    public SkillType GetSkillType() { return type; }
    public float GetDps() { return dps; }
    public float GetGlobalDps() { return globalDps; }
    public float GetGlobalTap() { return globalTap; }
    public float GetDpsConverted() { return dpsConverted; }
    public float GetGold() { return gold; }
    public float GetCriticalChance() { return criticalChance; }
    public float GetCriticalDamage() { return criticalDamage; }

    public bool GetActive() { return active; }
    public void SetActive(bool _active) { active = _active; }

    /// <summary>
    /// True once the bonuses were applied to the game totals, so they are applied only once.
    /// </summary>
    public bool GetAdded() { return added; }
    public void SetAdded(bool _added) { added = _added; }
}
