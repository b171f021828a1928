// The rules the characters share: wrap-around, once-only death, evolve and curse damage, stun and
// tremble, venom by distance, and probabilities at their ends.
using UnityEngine;
using Xunit;
using static Prefabs;

/// <summary>
/// Each test builds its own units, then compares health, slots, states and counts against fixed
/// values, so a changed damage, duration or range in the game breaks the matching numbers here.
/// </summary>
public class RuleTests : Play
{
    [Fact]
    public void SkillSlotsWrapAroundAfterTheLast()
    {
        GameObject player = Target("Player", Vector3.zero);
        GameObject ai = AIOrge(new Vector3(5f, 0f, 0f), 0f);
        Run(0.1f);
        // Three changes bring both the player's and the AI's slot back to 0, so each has three
        // slots and the index wraps after the last one.
        for (int i = 0; i < 3; i++)
        {
            player.GetComponent<PlayerSkill>().ChangeSkill();
            ai.GetComponent<AISkill>().ChangeSkill();
        }
        Run(0.1f);
        Assert.Equal(0, player.GetComponent<PlayerSkill>().GetSkillSlot());
        Assert.Equal(0, ai.GetComponent<AISkill>().GetSkillSlot());
        // After wrapping, the first slot's arcane circle plays and the last slot's circle on the
        // AI is stopped, so the effects follow the slot index.
        Assert.True(player.GetComponent<PlayerSkill>().arcaneCircleEffects[0].isPlaying);
        Assert.True(ai.GetComponent<AISkill>().arcaneCircleEffects[2].isStopped);
    }

    [Fact]
    public void OnlyTheKillingHitReportsADeath()
    {
        GameObject player = Target("Player", Vector3.zero);
        GameObject ai = AIOrge(new Vector3(5f, 0f, 0f), 0f);
        Run(0.1f);
        // A hit of 99 leaves the player alive and returns false; the next 5 goes past zero and
        // returns true; a third hit on the dead player returns false again, so the death is
        // reported exactly once.
        Assert.False(player.GetComponent<PlayerHealth>().TakeDamage(99));
        Assert.True(player.GetComponent<PlayerHealth>().TakeDamage(5));
        Assert.False(player.GetComponent<PlayerHealth>().TakeDamage(5));
        Assert.Equal(0f, player.GetComponent<PlayerHealth>().GetHealthScale());
        Assert.True(player.GetComponent<PlayerEffect>().CheckDead());
        // The death count stays at 1 even though the player took three hits.
        Assert.Equal(1, player.GetComponent<PlayerScore>().GetDead());
        Assert.True(ai.GetComponent<AIHealth>().TakeDamage(100));
        Assert.False(ai.GetComponent<AIHealth>().TakeDamage(100));
        Run(0.1f);
        // Only one coin exists after two 100-point hits on the AI, so the drop follows the single
        // reported death.
        Assert.Equal(1, Count("Coin(Clone)"));
    }

    [Fact]
    public void EvolvedPlayerGargoyleTakesHalfOrDoubleAndCurseDoublesAfterEvolve()
    {
        GameObject gargoyle = Target("Gargoyle", new Vector3(4f, 0f, 0f), 0f, Holding("Gargoyle", "IsEvolving", "EvolvePhysics").AddTrigger("IsEvolvingMagic", "EvolveMagic"));
        GargoyleEvolve evolve = Arena.Add<GargoyleEvolve>(gargoyle);
        Run(0.1f);
        // Before any evolve trigger the damage passes through unchanged: 30 stays 30.
        Assert.Equal(30, evolve.CheckGetEvolveDamage(true, 30));
        gargoyle.GetComponent<Animator>().SetTrigger("IsEvolving");
        Run(0.1f);
        // After IsEvolving, the true flag halves 30 to 15 and the false flag doubles it to 60.
        Assert.Equal(15, evolve.CheckGetEvolveDamage(true, 30));
        Assert.Equal(60, evolve.CheckGetEvolveDamage(false, 30));
        gargoyle.GetComponent<Animator>().SetTrigger("IsEvolvingMagic");
        Run(0.1f);
        // After IsEvolvingMagic, the same true flag that halved before now doubles 30 to 60.
        Assert.Equal(60, evolve.CheckGetEvolveDamage(true, 30));
        gargoyle.GetComponent<PlayerEffect>().SetCurse(5f);
        FireTotem(Vector3.zero, "Nobody");
        RunUntil(() => Health(gargoyle) < 100, 2f);
        // The expected value uses integer arithmetic from left to right: 10 / 2 is 5, times 2 is
        // 10, so health must end at exactly 90.
        Assert.Equal(100 - 10 / 2 * 2, Health(gargoyle));
    }

    [Fact]
    public void StunStopsThePlayerAndTrembleBlocksOnlyTheSkill()
    {
        GameObject archer = Local(Arena.Archer(Vector3.zero, 0f));
        Run(3f);
        archer.GetComponent<PlayerEffect>().SetStun(0.5f);
        // The 0.3 second hold falls inside the 0.5 second stun, so the archer must stay exactly at
        // x = 0.
        Hold(new Vector3(5f, 0f, 0f), 0.3f);
        Release();
        Assert.Equal(0f, archer.transform.position.x);
        // The 0.3 second hold and this 0.3 second run make 0.6 seconds, past the 0.5 second stun,
        // so the later movement check is not still stunned.
        Run(0.3f);
        archer.GetComponent<PlayerEffect>().SetTremble(2f);
        Drag(archer, new Vector3(0f, 0f, 4f));
        Run(0.5f);
        // A drag during tremble must spawn no arrow.
        Assert.Equal(0, Count("Arrow(Clone)"));
        Hold(new Vector3(5f, 0f, 0f), 0.3f);
        // Tremble blocks the skill but not walking, so the same hold now moves the archer past x =
        // 1.
        Assert.True(archer.transform.position.x > 1f);
    }

    [Fact]
    public void VenomHurtsAWalkingPlayerAndCreditsItsOwnersKill()
    {
        GameObject archer = Local(Arena.Archer(Vector3.zero, 0f));
        GameObject owner = AIOrge(new Vector3(30f, 0f, 0f), 0f);
        Run(0.1f);
        // The archer starts at 100 health, as the other tests show, so 90 damage leaves 10.
        archer.GetComponent<PlayerHealth>().TakeDamage(90);
        archer.GetComponent<PlayerEffect>().SetVenomous("AIOrge", 5f, 1f, 4);
        Hold(new Vector3(0f, 0f, 1.5f), 0.3f);
        // Walking 1.5 units under venom takes the health from 10 to 6, a drop of 4, which matches
        // the last venom argument.
        Assert.Equal(6, Health(archer));
        Hold(new Vector3(0f, 0f, 20f), 1f);
        Assert.True(archer.GetComponent<PlayerEffect>().CheckDead());
        // The kill is credited to the AIOrge whose name was passed as the venom's owner, even
        // though it stands 30 units away.
        Assert.Equal(1, Kills(owner));
    }

    [Theory]
    [InlineData(0, AIBehavior.Patrol)]
    [InlineData(10, AIBehavior.Attack)]
    public void MonsterSpotProbabilityZeroNeverAndTenAlwaysTakesAMonster(int probability, AIBehavior expected)
    {
        GameObject joker = Arena.AIJoker(Vector3.zero, 0f);
        joker.GetComponent<AIJokerAttack>().monsterSpotProbability = probability;
        GameObject wolf = Object.Instantiate(Guard<WolfGuard, WolfGuardSpot, WolfGuardDetectAttack>("WolfGuard"), new Vector3(0f, 0f, 5f), Quaternion.identity) as GameObject;
        wolf.GetComponent<WolfGuard>().SetOwner("Nobody");
        // Speed 0 keeps the wolf at z = 5, so the joker's choice depends only on the probability.
        wolf.GetComponent<NavMeshAgent>().speed = 0f;
        Run(0.5f);
        // A probability of 0 must leave the joker patrolling, and 10 must always make it attack
        // the wolf.
        Assert.Equal(expected, Behavior(joker));
    }

    [Fact]
    public void AnAIIgnoresItsOwnSummon()
    {
        GameObject joker = Arena.AIJoker(Vector3.zero, 0f);
        joker.GetComponent<AIJokerAttack>().monsterSpotProbability = 10;
        GameObject wolf = Object.Instantiate(Guard<WolfGuard, WolfGuardSpot, WolfGuardDetectAttack>("WolfGuard"), new Vector3(0f, 0f, 5f), Quaternion.identity) as GameObject;
        // The wolf is owned by the joker, so even at probability 10 the joker keeps patrolling.
        wolf.GetComponent<WolfGuard>().SetOwner("AIJoker");
        Run(0.5f);
        Assert.Equal(AIBehavior.Patrol, Behavior(joker));
    }
}
