// The player's and the AI's bookkeeping.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Prefabs;

public class BookkeepingTests : Play
{
    [Fact]
    public void PlayerSetupNamesAndColoursTheLocalPlayerAndTheCameraFollowsIt()
    {
        GameObject archer = Local(Arena.Archer(Vector3.zero, 0f));
        // The name and colour passed here are expected to be applied during the next run.
        archer.GetComponent<PlayerSetup>().AddPrePlayerNameAndColor("Hero", new Color(1f, 0f, 0f));
        Run(0.1f);
        Assert.Equal("Hero", archer.name);
        ParticleSystem[] circles = archer.GetComponent<PlayerSkill>().arcaneCircleEffects;
        Assert.Equal(1f, circles[0].startColor.r);
        // The first circle takes the colour as given, with red at 1. The second circle carries it
        // at alpha 0.5.
        Assert.Equal(0.5f, circles[1].startColor.a);
        Hold(new Vector3(5f, 0f, 0f), 0.5f);
        // The camera runs before the player in a frame, so it trails by one frame's step.
        Assert.InRange(archer.transform.position.x - Camera.main.transform.position.x, 0f, 0.15f);
    }

    [Fact]
    public void SkillCoolDownIconSlidesAfterACastAsFarAsHealthAllows()
    {
        GameObject archer = Local(Arena.Archer(Vector3.zero, 0f));
        Run(0.1f);
        // The archer is left at 50 health before the cast, which limits how far the cool-down icon
        // slides.
        archer.GetComponent<PlayerHealth>().TakeDamage(50);
        RectTransform icon = GameObject.Find("SkillCoolDownImage").GetComponent<RectTransform>();
        Run(3f);
        Drag(archer, new Vector3(0f, 0f, 4f));
        Run(0.1f);
        // Right after the cast the icon sits near x 0 and is clearly visible.
        Assert.True(icon.anchoredPosition.x < 10f);
        Assert.True(GameObject.Find("SkillCoolDownImage").GetComponent<Image>().color.a > 0.2f);
        Run(4f);
        // Four seconds later it has slid to between 45 and 50 and faded almost out.
        Assert.InRange(icon.anchoredPosition.x, 45f, 50f);
        Assert.True(GameObject.Find("SkillCoolDownImage").GetComponent<Image>().color.a < 0.05f);
    }

    [Fact]
    public void AIEffectsStartRestartOnReapplyAndEndOnTime()
    {
        GameObject ai = AIOrge(new Vector3(0f, 0f, 0f), 0f);
        AIEffect effect = ai.GetComponent<AIEffect>();
        Run(0.1f);
        effect.SetStun(1f);
        effect.SetTremble(1f);
        effect.SetCramp(1f);
        effect.SetCurse(1f);
        // Frozen at 0.5 halves the agent's speed, so 3 becomes 1.5.
        effect.SetFrozen(1f, 0.5f);
        Run(0.1f);
        Assert.True(effect.CheckStun() && effect.CheckTremble() && effect.CheckCramp() && effect.CheckCurse());
        Assert.Equal(1.5f, ai.GetComponent<NavMeshAgent>().speed);
        Run(0.5f);
        // Stun is renewed 0.6 s after the first set, so it lasts to 1.6 s. At 1.1 s the other
        // 1-second effects are over and speed is back to 3, while stun still holds. At 1.6 s stun
        // ends too.
        effect.SetStun(1f);
        Run(0.5f);
        Assert.True(effect.CheckStun());
        Assert.False(effect.CheckTremble() || effect.CheckCramp() || effect.CheckCurse());
        Assert.Equal(3f, ai.GetComponent<NavMeshAgent>().speed);
        Run(0.5f);
        Assert.False(effect.CheckStun());
    }

    [Fact]
    public void BleedingTicksCreditTheOwnerWithTheKillOnce()
    {
        GameObject owner = Target("Owner", new Vector3(20f, 0f, 0f));
        GameObject ai = AIOrge(new Vector3(0f, 0f, 0f), 0f);
        Run(0.1f);
        // 95 damage leaves the orge at 5 before the bleeding starts.
        ai.GetComponent<AIHealth>().TakeDamage(95);
        ai.GetComponent<AIEffect>().SetBleeding("Owner", 5f, 0.5f, 3);
        Run(0.6f);
        // After 0.6 s the orge is at 2 and still alive. Later ticks must kill it and give Owner
        // exactly one kill, not one per tick.
        Assert.Equal(2, Health(ai));
        Assert.False(ai.GetComponent<AIHealth>().CheckDead());
        Run(2f);
        Assert.True(ai.GetComponent<AIEffect>().CheckDead());
        Assert.Equal(1, Kills(owner));
        Assert.False(ai.GetComponent<AIMotion>().enabled);
        // Death is expected to switch off both AIMotion and the NavMeshAgent.
        Assert.False(ai.GetComponent<NavMeshAgent>().enabled);
    }

    [Fact]
    public void AISkillChangesSlotTakesItsColourAndHidesWhileCloaked()
    {
        GameObject ai = Arena.Unit("AIAssassin", Vector3.zero, 0f, Holding("Assassin", "IsCloaking", "Cloak"));
        Arena.AIParts(ai, "AIAssassin");
        Arena.Add<AIAssassinCloak>(ai);
        Run(0.1f);
        ParticleSystem[] circles = ai.GetComponent<AISkill>().arcaneCircleEffects;
        // Each circle has its own colour, and the third one is a set red (1, 0.2, 0.2).
        Assert.Equal(new Color(1f, 0.2f, 0.2f, 1f), circles[2].startColor);
        ai.GetComponent<AISkill>().ChangeSkill();
        Run(0.1f);
        // After ChangeSkill, circle 1 is lit and circle 0 is stopped.
        Assert.True(circles[1].isPlaying && circles[0].isStopped);
        ai.GetComponent<Animator>().SetTrigger("IsCloaking");
        Run(0.1f);
        // Cloaking stops the lit circle. A further ChangeSkill leaves the next circle, circle 2,
        // stopped as well while cloaked.
        Assert.True(circles[1].isStopped);
        ai.GetComponent<AISkill>().ChangeSkill();
        Run(0.1f);
        Assert.True(circles[2].isStopped);
    }
}
