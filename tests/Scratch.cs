using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Prefabs;

public class Scratch : Play
{
    readonly ITestOutputHelper o;
    public Scratch(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Flee()
    {
        GameObject joker = Arena.AIJoker(new Vector3(0f, 0f, 4f), 180f);
        Skill(joker, 1);
        joker.GetComponent<AIJokerTeleport>().castSkillProbability = 10;
        joker.GetComponent<AIJokerAttack>().aimCheckRange = 0.1f;
        GameObject target = Target("Target", Vector3.zero);
        JokerTests_Wall();
        RunUntil(() => Behavior(joker) == AIBehavior.Attack, 1f);
        target.transform.position = new Vector3(0f, 0f, 2f);
        for (int i = 0; i < 80; i++) { Engine.Step(); if (true) o.WriteLine($"{Time.time:0.00} {Behavior(joker)} pos={joker.transform.position} fwd={joker.transform.forward} tt={Engine.Inspect<float>(joker.GetComponent<AIJokerTeleport>(), "skillTimer"):0.0} dest={joker.GetComponent<NavMeshAgent>().remainingDistance:0.0} stop={Engine.Inspect<bool>(joker.GetComponent<AIMotion>(), "isNavMeshAgentStoped")} lock={Engine.Inspect<bool>(joker.GetComponent<AIJokerAttack>(), "isTargetLocked")} h={Health(target)} {Engine.Errors.Count}"); }
    }
    static void JokerTests_Wall()
    {
        GameObject wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0f, 1f, 10f);
        Arena.Add<BoxCollider>(wall, b => b.size = new Vector3(10f, 4f, 1f));
    }
}
