/// <summary>
/// Skill slots of the AI gargoyle, compared with AISkill.GetSkillSlot(); the order matches the
/// arcane circles.
/// </summary>
public static class SkillSlot
{
    public const int DiveAttack = 0;
    public const int Cure = 1;
    public const int Evolve = 2;
}
