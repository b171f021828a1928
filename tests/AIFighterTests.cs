// The AI archer, alchemist, gargoyle and orge, each from its real start.
using UnityEngine;
using Xunit;
using static Prefabs;

/// <summary>
/// In each test, one AI fighter is placed up the z axis with 180 as its second argument, and a
/// Target stands at the origin. The test then advances time with Run and RunUntil. In the asserts,
/// a target that has not been hit has 100 health, so every expected value is 100 minus one hit's
/// damage.
/// </summary>
public class AIFighterTests : Play
{
    [Fact]
    public void AIArcherSpotsAndShootsArrowsAtAPlayer()
    {
        GameObject archer = AIArcher(new Vector3(0f, 0f, 8f), 180f, 1);
        // A zero skill chance keeps the archer to plain shots, so the first hit must be an
        // ordinary arrow.
        archer.GetComponent<AIArcherDeadAim>().castSkillProbability = 0;
        GameObject target = Target("Target", Vector3.zero);
        Run(0.1f);
        RunUntil(() => Health(target) < 100, 3f);
        // One plain arrow costs the target 10, so 100 becomes 90.
        Assert.Equal(90, Health(target));
        Assert.Equal(AIBehavior.Attack, Behavior(archer));
    }

    [Fact]
    public void AIArcherFleesAPlayerInsideItsFleeTriggerAndComesBack()
    {
        GameObject archer = AIArcher(new Vector3(0f, 0f, 8f), 180f, 1);
        GameObject target = Target("Target", Vector3.zero);
        RunUntil(() => Behavior(archer) == AIBehavior.Attack, 1f);
        // The target is put 1.5 units from the archer, which is inside the flee trigger the test
        // name refers to.
        target.transform.position = new Vector3(0f, 0f, 6.5f);
        RunUntil(() => Behavior(archer) == AIBehavior.Flee, 1f);
        float start = archer.transform.position.z;
        RunUntil(() => Behavior(archer) == AIBehavior.Attack, 2f);
        // The target stands at a lower z, so fleeing must raise the archer's z. The test requires
        // more than half a unit by the time the archer turns back to Attack.
        Assert.True(archer.transform.position.z > start + 0.5f);
    }

    [Theory]
    [InlineData(0, "MultiAttack")]
    [InlineData(1, "DeadAim")]
    [InlineData(2, "VenomousAttack")]
    public void AIArcherCastsTheSkillOfItsSlot(int slot, string state)
    {
        GameObject archer = AIArcher(new Vector3(0f, 0f, 8f), 180f, slot);
        // With hitDamage set to zero, any loss in these runs is not plain arrow damage. In slot 1
        // the 30 lost (100 to 70) therefore comes from Dead Aim.
        archer.GetComponent<AIArcherAttack>().arrowInstance.GetComponent<Arrow>().hitDamage = 0;
        GameObject target = Target("Target", Vector3.zero);
        Run(0.1f);
        RunUntil(() => InState(archer, state), 2f);
        // Each slot has its own proof of the cast: Multi Attack gives two or more arrows alive at
        // once, and Dead Aim takes the target to 70. Venomous Attack sets the private isVenomous
        // on the target's PlayerEffect, which the test reads through Engine.Inspect.
        if (slot == 0)
            RunUntil(() => Count("Arrow(Clone)") >= 2, 1f);
        else if (slot == 1)
            RunUntil(() => Health(target) == 70, 1f);
        else
            RunUntil(() => Engine.Inspect<bool>(target.GetComponent<PlayerEffect>(), "isVenomous"), 1f);
    }

    [Fact]
    public void AIAlchemistSwingsMakesThePlayerBleedFleesAndAttacksAgain()
    {
        GameObject alchemist = AIAlchemist(new Vector3(0f, 0f, 6f), 180f);
        alchemist.GetComponent<AIAlchemistBomb>().castSkillProbability = 0;
        GameObject target = Target("Target", Vector3.zero);
        Run(0.1f);
        RunUntil(() => target.GetComponent<PlayerEffect>().CheckBleeding(), 4f);
        // The swing alone costs 10, before any bleeding tick lands.
        Assert.Equal(90, Health(target));
        RunUntil(() => Behavior(alchemist) == AIBehavior.Flee, 1f);
        RunUntil(() => !target.GetComponent<PlayerEffect>().CheckBleeding(), 2f);
        // Bleeding lands two ticks of 2 before it stops, so 100 − 10 − 2×2 gives 86.
        Assert.Equal(90 - 2 * 2, Health(target));
        RunUntil(() => Behavior(alchemist) == AIBehavior.Attack, 1f);
    }

    [Theory]
    [InlineData(0, "Bomb(Clone)", 15)]
    [InlineData(1, "Molotov(Clone)", 12)]
    [InlineData(2, "Potion(Clone)", 9)]
    public void AIAlchemistThrowsTheBombOfItsSlot(int slot, string thrown, int damage)
    {
        GameObject alchemist = AIAlchemist(new Vector3(0f, 0f, 8f), 180f, slot);
        GameObject target = Target("Target", Vector3.zero);
        Run(0.1f);
        // The wait for exactly one clone named after the slot's projectile proves that the right
        // kind was thrown before any damage is read. The damage column then gives that
        // projectile's hit, for example slot 1: 100 − 12 = 88.
        RunUntil(() => Count(thrown) == 1, 2f);
        RunUntil(() => Health(target) < 100, 2f);
        Assert.Equal(100 - damage, Health(target));
        Assert.Equal(AIBehavior.Attack, Behavior(alchemist));
    }

    [Fact]
    public void AIGargoyleSpotsAndClawsAPlayer()
    {
        GameObject gargoyle = AIGargoyle(new Vector3(0f, 0f, 3f), 180f, 2);
        // With Evolve switched off, the only damage can come from the claw.
        gargoyle.GetComponent<AIGargoyleEvolve>().castSkillProbability = 0;
        GameObject target = Target("Target", Vector3.zero);
        Run(0.1f);
        RunUntil(() => Health(target) < 100, 3f);
        // A claw costs 12, so 100 becomes 88.
        Assert.Equal(88, Health(target));
    }

    [Fact]
    public void AIGargoyleDivesOntoAFarTarget()
    {
        // The gargoyle starts 10 units from the target along z, far enough for the Fly state the
        // test waits for.
        GameObject gargoyle = AIGargoyle(new Vector3(1f, 0f, 10f), 180f, 0);
        GameObject target = Target("Target", new Vector3(1f, 0f, 0f));
        Run(0.1f);
        RunUntil(() => InState(gargoyle, "Fly"), 2f);
        // One more engine step after Fly begins is needed before the NavMeshAgent is expected to
        // be switched off.
        Engine.Step();
        Assert.False(gargoyle.GetComponent<NavMeshAgent>().enabled);
        RunUntil(() => gargoyle.transform.position.y > 1f, 1f);
        RunUntil(() => Health(target) < 100, 3f);
        // The dive costs 30, and afterwards the agent must be on again, with the gargoyle landed
        // within 3 units of the target.
        Assert.Equal(70, Health(target));
        Assert.True(gargoyle.GetComponent<NavMeshAgent>().enabled);
        Assert.True((gargoyle.transform.position - target.transform.position).magnitude < 3f);
    }

    [Fact]
    public void AIGargoyleCureBlocksAPhysicalHitHealsToFullAndFightsAgain()
    {
        GameObject gargoyle = AIGargoyle(new Vector3(0f, 0f, 3f), 180f, 1);
        Target("Target", Vector3.zero);
        Run(0.1f);
        // 40 damage leaves the gargoyle at 60, which is what sends it into Cure.
        gargoyle.GetComponent<AIHealth>().TakeDamage(40);
        RunUntil(() => InState(gargoyle, "Cure"), 2f);
        GameObject orge = AIOrge(new Vector3(0f, 0f, 5f), 180f, 1);
        orge.GetComponent<AIOrgeSlinger>().castSkillProbability = 0;
        Run(0.1f);
        // SetSpot aims the orge at the gargoyle rather than at the Target, so the punch lands on
        // the curing unit.
        orge.GetComponent<AIOrgeAttack>().SetSpot(gargoyle);
        RunUntil(() => InState(orge, "Attack"), 3f);
        Run(0.5f);
        Assert.Equal("CureHit", gargoyle.GetComponent<AudioSource>().clip.name);
        // The CureHit clip and health still above the 60 it had show that the punch was blocked
        // rather than taken.
        Assert.True(Health(gargoyle) > 60);
        RunUntil(() => Health(gargoyle) == 100, 5f);
        RunUntil(() => !InState(gargoyle, "Cure"), 1f);
        RunUntil(() => Behavior(gargoyle) == AIBehavior.Attack, 1f);
    }

    [Fact]
    public void AIGargoyleEvolveHalvesOneKindOfDamageAndDoublesTheOther()
    {
        GameObject gargoyle = AIGargoyle(new Vector3(0f, 0f, 3f), 180f, 2);
        Target("Target", Vector3.zero);
        RunUntil(() => gargoyle.GetComponent<AIGargoyleEvolve>().CheckEvolve(), 2f);
        AIGargoyleEvolve evolve = gargoyle.GetComponent<AIGargoyleEvolve>();
        // Which kind of damage Evolve halves is decided at run time. The test learns it from one
        // probe, where 30 physical becoming 15 means physical is the halved kind. The other kind
        // is then expected to double, 30 to 60.
        bool physics = evolve.CheckGetEvolveDamage(true, 30) == 15;
        Assert.Equal(physics ? 60 : 15, evolve.CheckGetEvolveDamage(false, 30));
        Assert.Equal(physics ? 15 : 60, evolve.CheckGetEvolveDamage(true, 30));
        RunUntil(() => !evolve.CheckEvolve(), 4f);
        // Once Evolve has ended, a 30-point hit comes through unchanged.
        Assert.Equal(30, evolve.CheckGetEvolveDamage(true, 30));
    }

    [Fact]
    public void AIGargoyleFleesATargetStrongAgainstItsHardeningUntilItEnds()
    {
        GameObject gargoyle = AIGargoyle(new Vector3(0f, 0f, 3f), 180f, 2);
        AIGargoyleEvolve evolve = gargoyle.GetComponent<AIGargoyleEvolve>();
        // With this run's hardening (magic), a target of a physical class is the strong one.
        Target("Target", Vector3.zero);
        RunUntil(() => evolve.CheckEvolve(), 2f);
        Assert.True(evolve.CheckEvolveFlee());
        RunUntil(() => Behavior(gargoyle) == AIBehavior.Flee, 0.1f);
        Run(1f);
        // From its start at z 3, the gargoyle must be more than 2 units further from the origin
        // after a second of fleeing.
        Assert.True(gargoyle.transform.position.z > 5f);
        RunUntil(() => !evolve.CheckEvolve(), 4f);
        RunUntil(() => Behavior(gargoyle) == AIBehavior.Attack, 0.1f);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void AIGargoyleDeathEndsItsCureOrHardeningAtOnce(int slot)
    {
        GameObject gargoyle = AIGargoyle(new Vector3(0f, 0f, 3f), 180f, slot);
        AIGargoyleEvolve evolve = gargoyle.GetComponent<AIGargoyleEvolve>();
        Target("Target", Vector3.zero);
        Run(0.1f);
        gargoyle.GetComponent<AIHealth>().TakeDamage(40);
        RunUntil(() => InState(gargoyle, "Cure") || evolve.CheckEvolve(), 2f);
        // The 40 taken earlier plus this 100 exceeds the 100 health, so the gargoyle dies while
        // its skill is still running.
        gargoyle.GetComponent<AIHealth>().TakeDamage(100);
        Assert.False(evolve.CheckEvolve());
        // The behaviour expected after death differs by slot: Patrol after Cure (slot 1) and
        // Attack after hardening (slot 2).
        Assert.Equal(slot == 1 ? AIBehavior.Patrol : AIBehavior.Attack, Behavior(gargoyle));
    }

    [Fact]
    public void AIOrgeClosesInAndPunchesAPlayer()
    {
        GameObject orge = AIOrge(new Vector3(0f, 0f, 6f), 180f, 1);
        orge.GetComponent<AIOrgeSlinger>().castSkillProbability = 0;
        GameObject target = Target("Target", Vector3.zero);
        Run(0.1f);
        RunUntil(() => Health(target) < 100, 4f);
        // A punch costs 15. The orge must also have walked from z 6 to below z 3 to land it.
        Assert.Equal(85, Health(target));
        Assert.True(orge.transform.position.z < 3f);
    }

    [Fact]
    public void AIOrgeSlingsAtAPlayerInRangeWhileSlingering()
    {
        GameObject orge = AIOrge(new Vector3(0f, 0f, 8f), 180f, 1);
        GameObject target = Target("Target", Vector3.zero);
        Run(0.1f);
        RunUntil(() => orge.GetComponent<AIOrgeSlinger>().CheckSlingering(), 2f);
        // Skills are left on here, and while slingering the orge's maxHealth reads 150.
        Assert.Equal(150, orge.GetComponent<AIHealth>().maxHealth);
        RunUntil(() => Count("Sling(Clone)") == 1, 2f);
        RunUntil(() => Health(target) < 100, 2f);
        // One sling costs 14, so 100 becomes 86.
        Assert.Equal(86, Health(target));
    }

    [Fact]
    public void AIOrgeAvatarGrowsWithMoreHealthAndEndsOnItsTimer()
    {
        GameObject orge = AIOrge(new Vector3(0f, 0f, 8f), 180f, 0);
        Target("Target", Vector3.zero);
        Run(0.1f);
        // 20 damage leaves 80 before Avatar starts.
        orge.GetComponent<AIHealth>().TakeDamage(20);
        RunUntil(() => orge.GetComponent<AIOrgeAvatar>().CheckAvataring(), 2f);
        // During Avatar health is 160, twice the 80 it had. The scale grows past 1.4 within a
        // second, and when the timer ends health is back at 80 and the scale below 1.05.
        Assert.Equal(160, Health(orge));
        Run(1f);
        Assert.True(orge.transform.localScale.x > 1.4f);
        RunUntil(() => !orge.GetComponent<AIOrgeAvatar>().CheckAvataring(), 3f);
        Assert.Equal(80, Health(orge));
        Run(1f);
        Assert.True(orge.transform.localScale.x < 1.05f);
    }

    [Fact]
    public void AIOrgeMidgetRunsFasterAndEndsOnItsTimer()
    {
        GameObject orge = AIOrge(new Vector3(0f, 0f, 12f), 180f, 2);
        Target("Target", Vector3.zero);
        RunUntil(() => orge.GetComponent<AIOrgeMidget>().CheckMidgeting(), 2f);
        // NavMeshAgent speed is 6 while Midget lasts and 3 once it ends.
        Assert.Equal(6f, orge.GetComponent<NavMeshAgent>().speed);
        RunUntil(() => !orge.GetComponent<AIOrgeMidget>().CheckMidgeting(), 3f);
        Assert.Equal(3f, orge.GetComponent<NavMeshAgent>().speed);
    }
}
