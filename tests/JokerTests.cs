// The Joker, played with the mouse and by itself.
using UnityEngine;
using Xunit;
using static Prefabs;

public class JokerTests : Play
{
    /// <summary>
    /// A box 10 wide, 4 tall and 1 deep, so its near face sits half a unit in front of the given z.
    /// </summary>
    static GameObject Wall(Vector3 position)
    {
        GameObject wall = new GameObject("Wall");
        wall.transform.position = position;
        Arena.Add<BoxCollider>(wall, b => b.size = new Vector3(10f, 4f, 1f));
        return wall;
    }

    [Fact]
    public void PlayerJokerThrowsABounceBallThatHurts()
    {
        Local(Joker(Vector3.zero, 0f));
        GameObject target = Target("Target", new Vector3(0f, 0f, 6f));
        Run(0.1f);
        Tap(target.transform.position);
        RunUntil(() => Health(target) < 100, 2f);
        // One bounce-ball hit of 10, the value Joker passes to BounceBallPrefab, off a full 100.
        Assert.Equal(90, Health(target));
    }

    [Fact]
    public void PlayerJokerDuplicateTurnsAndAttacksWithItsOwner()
    {
        GameObject joker = Local(Joker(Vector3.zero, 0f));
        GameObject target = Target("Target", new Vector3(4f, 0f, 4f));
        // Waits out the duplicateInterval of 3 that Joker sets before the skill can be cast.
        Run(3.1f);
        // Holding 0.5 on the joker itself is longer than its preSkillHoldInterval of 0.3.
        Hold(joker.transform.position, 0.5f);
        Release();
        RunUntil(() => Engine.Objects.Length > 0 && GameObject.Find("JokerJokerDuplication0") != null, 1f);
        GameObject copy = GameObject.Find("JokerJokerDuplication0");
        // Moves the copy 2 from its owner, inside the connectDistance of 6, so the two are apart
        // when it turns.
        copy.transform.position = new Vector3(-2f, 0f, 0f);
        Run(0.3f);
        Tap(target.transform.position);
        // Owner and copy each throw one ball.
        RunUntil(() => Count("BounceBall(Clone)") == 2, 1f);
        Run(0.1f);
        // The copy has to turn to its own bearing on the target, not take the owner's forward.
        Assert.True(Vector3.Angle(copy.transform.forward, target.transform.position - copy.transform.position) < 5f);
        // Two hits of 10 from full health.
        RunUntil(() => Health(target) == 80, 2f);
    }

    [Fact]
    public void PlayerJokerTeleportsForwardAndStopsShortOfAWall()
    {
        GameObject joker = Local(Joker(Vector3.zero, 0f));
        Wall(new Vector3(0f, 1f, 6f));
        Run(0.1f);
        // One change selects the teleport slot; the bombing test changes twice.
        joker.GetComponent<PlayerSkill>().ChangeSkill();
        Run(3.1f);
        // A 10-long drag, well past preSkillDragLength of 2.
        Drag(joker, new Vector3(0f, 0f, 10f));
        Run(0.5f);
        // The wall's near face is at 5.5, and the collideOffset of 1 stops the joker at 4.5.
        Assert.Equal(4.5f, joker.transform.position.z, 1);
        // The body must be handed back to physics once the teleport ends.
        Assert.False(joker.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void PlayerJokerBombsAPointWithAreaDamage()
    {
        GameObject joker = Local(Joker(Vector3.zero, 0f));
        GameObject target = Target("Target", new Vector3(5f, 0f, 0f));
        GameObject beside = Target("Beside", new Vector3(6f, 0f, 1f));
        Run(0.1f);
        joker.GetComponent<PlayerSkill>().ChangeSkill();
        joker.GetComponent<PlayerSkill>().ChangeSkill();
        Run(3.1f);
        Drag(joker, new Vector3(5f, 0f, 0f));
        // Waiting on the farther target means both hits have landed when the asserts run.
        RunUntil(() => Health(beside) < 100, 2f);
        Assert.Equal(85, Health(target));
        // The thrower, 5 from the blast, takes none of its own area damage.
        Assert.Equal(100, Health(joker));
    }

    [Fact]
    public void AIJokerSpotsAimsAndThrowsAtAPlayer()
    {
        GameObject joker = Arena.AIJoker(new Vector3(0f, 0f, 10f), 180f);
        Skill(joker, 1);
        GameObject target = Target("Target", Vector3.zero);
        Run(0.1f);
        RunUntil(() => Health(target) < 100, 5f);
        Assert.Equal(92, Health(target));
    }

    [Fact]
    public void AIJokerDuplicateCopiesItsAttacks()
    {
        Arena.AIJoker(new Vector3(0f, 0f, 10f), 180f);
        Target("Target", Vector3.zero);
        RunUntil(() => GameObject.Find("AIJokerJokerDuplication0") != null, 4f);
        RunUntil(() => Count("BounceBall(Clone)") == 2, 3f);
    }

    [Fact]
    public void AIJokerFleesAPlayerCloseByAndTeleportsAwayShortOfAWall()
    {
        GameObject joker = Arena.AIJoker(new Vector3(0f, 0f, 11f), 180f);
        Skill(joker, 1);
        // Always casting, checked every 0.02, so the flee teleport follows the player's approach
        // almost at once.
        joker.GetComponent<AIJokerTeleport>().castSkillProbability = 10;
        joker.GetComponent<AIJokerTeleport>().checkSkillInterval = 0.02f;
        GameObject target = Target("Target", Vector3.zero);
        Wall(new Vector3(0f, 1f, 15f));
        RunUntil(() => Behavior(joker) == AIBehavior.Attack, 1f);
        // The joker walks up to the player it faces, and the player steps into its flee trigger.
        Run(0.2f);
        float start = joker.transform.position.z;
        // Puts the player 2 in front of the joker, which faces toward negative z.
        target.transform.position = new Vector3(0f, 0f, start - 2f);
        RunUntil(() => joker.transform.position.z > start + 1f, 1f);
        // The wall's near face is at 14.5; the joker must land short of it.
        Assert.InRange(joker.transform.position.z, 13.3f, 13.5f);
    }

    [Fact]
    public void AIJokerBombsAPlayerInRange()
    {
        GameObject joker = Arena.AIJoker(new Vector3(0f, 0f, 10f), 180f);
        Skill(joker, 2);
        GameObject target = Target("Target", Vector3.zero);
        RunUntil(() => Count("BallBombing(Clone)") == 1, 4f);
        int before = Health(target);
        // At least one bomb's 15 has to land after the bomb appears.
        RunUntil(() => Health(target) <= before - 15, 2f);
    }
}
