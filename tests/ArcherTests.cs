// The local player's Archer, driven by the mouse through ArcherController.
using UnityEngine;
using Xunit;
using static Prefabs;

public class ArcherTests : Play
{
    readonly GameObject archer;

    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own archer at
    /// the origin.
    /// </summary>
    public ArcherTests() => archer = Local(Arena.Archer(Vector3.zero, 0f));

    [Fact]
    public void HoldingTheMouseAwayMovesTheArcherThatWay()
    {
        Run(0.1f);
        Hold(new Vector3(6f, 0f, 0f), 0.5f);
        // Holding the mouse 6 units along x for half a second must carry the archer more than 1.5
        // units that way.
        Assert.True(archer.transform.position.x > 1.5f);
        Assert.True(InState(archer, "Move"));
        Release();
        Run(0.1f);
        Assert.True(InState(archer, "Idle"));
    }

    [Fact]
    public void TappingAUnitShootsAnArrowThatHurtsIt()
    {
        GameObject ai = Target("Dummy", new Vector3(5f, 0f, 5f));
        Run(0.1f);
        Tap(ai.transform.position);
        RunUntil(() => Health(ai) < 100, 2f);
        // An arrow costs 20. No arrow clone may remain after the hit.
        Assert.Equal(80, Health(ai));
        Assert.Equal(0, Count("Arrow(Clone)"));
    }

    [Fact]
    public void MultiAttackShootsFromEveryShootPoint()
    {
        // Each skill drag in these tests comes after more than 3 seconds of play.
        Run(3.1f);
        Drag(archer, new Vector3(0f, 0f, 4f));
        RunUntil(() => Count("Arrow(Clone)") > 0, 1f);
        // Exactly three arrows are expected, one per shoot point.
        Assert.Equal(3, Count("Arrow(Clone)"));
    }

    [Fact]
    public void DeadAimDamagesTheFirstUnitAndExpiresAGuardInFront()
    {
        Run(0.1f);
        archer.GetComponent<PlayerSkill>().ChangeSkill();
        GameObject near = Target("Near", new Vector3(0f, 0f, 5f));
        GameObject far = Target("Far", new Vector3(0f, 0f, 9f));
        Run(3.1f);
        Drag(archer, new Vector3(0f, 0f, 4f));
        Run(1f);
        // Near, at z 5, loses 40 and Far, at z 9, is untouched, which shows that only the first
        // unit on the line is hurt.
        Assert.Equal(60, Health(near));
        Assert.Equal(100, Health(far));

        GameObject bear = Object.Instantiate(Guard<BearGuard, BearGuardSpot, BearGuardDetectAttack>("BearGuard"), new Vector3(0f, 0f, 3f), Quaternion.identity) as GameObject;
        // With speed zero the bear guard stays at z 3, between the archer and Near. Near owns it
        // through SetOwner.
        bear.GetComponent<NavMeshAgent>().speed = 0f;
        bear.GetComponent<BearGuard>().SetOwner("Near");
        Run(3.1f);
        Drag(archer, new Vector3(0f, 0f, 2.5f));
        Run(1f);
        // A destroyed object compares equal to null, so the guard in front is expected to be gone.
        // Near keeps its 60.
        Assert.True(bear == null);
        Assert.Equal(60, Health(near));
    }

    [Fact]
    public void VenomousArrowPoisonsSoMovingHurts()
    {
        Run(0.1f);
        archer.GetComponent<PlayerSkill>().ChangeSkill();
        // Two ChangeSkill calls move the archer from its first skill to the third, which is
        // Venomous.
        archer.GetComponent<PlayerSkill>().ChangeSkill();
        GameObject ai = AIOrge(new Vector3(0f, 0f, 6f), 180f);
        Run(3.1f);
        Drag(archer, new Vector3(0f, 0f, 4f));
        RunUntil(() => Engine.Inspect<bool>(ai.GetComponent<AIEffect>(), "isVenomous"), 1f);
        // Poisoning alone costs nothing, so health stays 100 until the orge moves.
        Assert.Equal(100, Health(ai));
        // The orge walks at the archer, and every unit it walks costs it 4.
        Run(1f);
        Assert.True(Health(ai) < 100);
        Assert.Equal(0, (100 - Health(ai)) % 4);
    }
}
