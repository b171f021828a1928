using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Prefabs;

public class Scratch : Play
{
    readonly ITestOutputHelper o;
    public Scratch(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Dive()
    {
        GameObject gargoyle = AIGargoyle(new Vector3(0f, 0f, 10f), 180f, 0);
        GameObject target = Target("Target", Vector3.zero);
        for (int i = 0; i < 80; i++) { Engine.Step(); string st = ""; foreach (var n in new[]{"Idle","Move","Fly","Landing","DiveAttack","Attack"}) if (InState(gargoyle, n)) st = n; o.WriteLine($"{Time.time:0.00} {Behavior(gargoyle)} {st} pos={gargoyle.transform.position} h={Health(target)} trig={gargoyle.GetComponent<CapsuleCollider>().isTrigger} {Engine.Errors.Count} {(Engine.Errors.Count > 0 ? Engine.Errors[0].ToString() : "")}"); }
    }
}
