// The Huntress and her guards, the player Orge, and the cultist's totems.
using UnityEngine;
using Xunit;
using static Prefabs;

/// <summary>
/// Spawns each summoner with its guards, avatars or totems and checks exact health values; every
/// target starts at 100, so each expected number is 100 minus one hit.
/// </summary>
public class SummonTests : Play
{
    [Fact]
    public void HuntressShootsAWoodArrowAtATappedUnit()
    {
        Local(Huntress(Vector3.zero, 0f));
        GameObject target = Target("Target", new Vector3(-4f, 0f, 5f));
        Run(0.1f);
        Tap(target.transform.position);
        // The second argument bounds the wait; an arrow hit is 10, so the target must reach
        // exactly 90.
        RunUntil(() => Health(target) == 90, 2f);
    }

    [Theory]
    [InlineData(0, "HuntressPlantGuard0", 1)]
    [InlineData(1, "HuntressWolfGuard0", 1)]
    [InlineData(2, "HuntressBearGuard0", 2)]
    public void HuntressSummonsAGuardThatBitesAnEnemyAndExpiresWhenHit(int slot, string guardName, int lives)
    {
        GameObject huntress = Local(Huntress(Vector3.zero, 0f));
        GameObject enemy = Target("Enemy", new Vector3(0f, 0f, 5f));
        Run(0.1f);
        // The slot index is the number of ChangeSkill calls from slot 0: 0 gives the plant, 1 the
        // wolf and 2 the bear.
        for (int i = 0; i < slot; i++)
            huntress.GetComponent<PlayerSkill>().ChangeSkill();
        Run(3f);
        Hold(huntress.transform.position, 0.4f);
        Release();
        // The summoned guard's name carries a 0 suffix, which the InlineData guard names match.
        RunUntil(() => GameObject.Find(guardName) != null, 1f);
        GameObject guard = GameObject.Find(guardName);
        // The guard's bite takes 7 points, 100 to 93, and the huntress itself stays at 100.
        RunUntil(() => Health(enemy) == 93, 3f);
        Assert.Equal(100, Health(huntress));
        // Each hit takes one point of life, as an arrow or a sling does.
        Component script = slot == 0 ? guard.GetComponent<PlantGuard>() : slot == 1 ? guard.GetComponent<WolfGuard>() : (Component)guard.GetComponent<BearGuard>();
        for (int i = 0; i < lives; i++)
        {
            // Before each hit the guard must still have lives left, so the bear, with 2 lives,
            // survives its first hit.
            Assert.True(Engine.Inspect<int>(script, "expireCount") > 0);
            script.GetType().GetMethod("SetExpired").Invoke(script, new object[] { 1 });
        }
        Run(0.1f);
        Assert.True(InState(guard, "Die"));
        Run(0.5f);
        // Unity's overloaded equality reports a destroyed object as null, so this passes only once
        // the guard has been removed after its Die state.
        Assert.True(guard == null);
    }

    [Fact]
    public void AGuardExpiresWhenItsLifeRunsOut()
    {
        GameObject wolf = Object.Instantiate(Guard<WolfGuard, WolfGuardSpot, WolfGuardDetectAttack>("WolfGuard"), Vector3.zero, Quaternion.identity) as GameObject;
        wolf.GetComponent<WolfGuard>().SetOwner("Nobody");
        Run(5.9f);
        // The wolf's lifetime ends between 5.9 and 6.1 seconds after it spawns.
        Assert.False(wolf.GetComponent<WolfGuard>().GetExpired());
        Run(0.2f);
        Assert.True(wolf.GetComponent<WolfGuard>().GetExpired());
    }

    [Fact]
    public void OrgeWalksAndPunchesAUnitInFront()
    {
        GameObject orge = Local(Orge(Vector3.zero, 0f));
        GameObject target = Target("Target", new Vector3(0f, 0f, 3.5f));
        Run(0.1f);
        Hold(new Vector3(0f, 0f, 8f), 0.5f);
        Release();
        // A 0.5 second hold toward z = 8 must carry the Orge past z = 1.5, toward the target at
        // 3.5.
        Assert.True(orge.transform.position.z > 1.5f);
        Tap(target.transform.position);
        // A punch takes 15 points, 100 to 85.
        RunUntil(() => Health(target) == 85, 2f);
    }

    [Fact]
    public void OrgeAvatarGrowsWithMoreHealthAndClobbers()
    {
        GameObject orge = Local(Orge(Vector3.zero, 0f));
        GameObject target = Target("Target", new Vector3(0f, 0f, 2.2f));
        Run(0.1f);
        Hold(orge.transform.position, 0.4f);
        Release();
        Assert.True(orge.GetComponent<OrgeAvatar>().CheckAvatar());
        // The avatar raises health to 200 as it starts.
        Assert.Equal(200, Health(orge));
        Run(0.8f);
        Assert.True(orge.transform.localScale.x > 1.3f);
        Tap(target.transform.position);
        // A clobber takes 25 points, 100 to 75.
        RunUntil(() => Health(target) == 75, 2f);
        RunUntil(() => !orge.GetComponent<OrgeAvatar>().CheckAvatar(), 2f);
        // When the avatar ends, health returns to 100.
        Assert.Equal(100, Health(orge));
    }

    [Fact]
    public void OrgeSlingerThrowsASlingAtATappedUnit()
    {
        GameObject orge = Local(Orge(Vector3.zero, 0f));
        GameObject target = Target("Target", new Vector3(0f, 0f, 8f));
        Run(0.1f);
        // One change selects slot 1, the slinger, which sets health to 150.
        orge.GetComponent<PlayerSkill>().ChangeSkill();
        Run(0.1f);
        Hold(orge.transform.position, 0.4f);
        Release();
        Assert.True(orge.GetComponent<OrgeSlinger>().CheckSlinger());
        Assert.Equal(150, Health(orge));
        Tap(target.transform.position);
        RunUntil(() => Count("Sling(Clone)") == 1, 1f);
        // Exactly one sling spawns, and it takes 14 points, 100 to 86.
        RunUntil(() => Health(target) == 86, 2f);
    }

    [Fact]
    public void OrgeKeepsItsSlingerSizeWhenTheSlotMovesOnToTheAvatar()
    {
        GameObject orge = Local(Orge(Vector3.zero, 0f));
        Run(0.1f);
        orge.GetComponent<PlayerSkill>().ChangeSkill();
        Run(0.1f);
        Hold(orge.transform.position, 0.4f);
        Release();
        // From slot 1 two more changes give slot 3, which wraps to 0, the avatar, without casting
        // it.
        orge.GetComponent<PlayerSkill>().ChangeSkill();
        orge.GetComponent<PlayerSkill>().ChangeSkill();
        Run(1f);
        Assert.True(orge.GetComponent<OrgeSlinger>().CheckSlinger());
        // The slinger stays active and the scale stays between 1.19 and 1.2, so moving the slot
        // does not shrink the Orge or grow it to avatar size.
        Assert.InRange(orge.transform.localScale.x, 1.19f, 1.2f);
    }

    [Fact]
    public void OrgeMidgetRunsFaster()
    {
        GameObject orge = Local(Orge(Vector3.zero, 0f));
        Run(0.1f);
        orge.GetComponent<PlayerSkill>().ChangeSkill();
        // Two changes select slot 2, the midget.
        orge.GetComponent<PlayerSkill>().ChangeSkill();
        Run(0.1f);
        Hold(orge.transform.position, 0.4f);
        Release();
        Assert.True(orge.GetComponent<OrgeMidget>().CheckMidget());
        Hold(new Vector3(10f, 0f, 0f), 0.5f);
        Release();
        // In the 0.5 second hold the midget covers 4 to 4.6 units, far more than the 1.5 units the
        // normal Orge must pass in the same hold.
        Assert.InRange(orge.transform.position.x, 4f, 4.6f);
    }

    [Fact]
    public void QuakeTotemPushesEveryoneButHurtsOnlyTheCursed()
    {
        GameObject cultist = Local(Cultist(Vector3.zero));
        GameObject plain = Target("Plain", new Vector3(2f, 0f, 0f));
        GameObject cursed = Target("Cursed", new Vector3(-2f, 0f, 0f));
        Run(0.1f);
        cursed.GetComponent<PlayerEffect>().SetCurse(5f);
        cultist.GetComponent<CultistQuakeTotem>().SetQuakeTotem(0f);
        RunUntil(() => GameObject.Find("CultistQuakeTotem0") != null, 1f);
        RunUntil(() => Health(cursed) < 100, 1f);
        // Only the cursed target loses health, 10 points, while the plain target and the cultist
        // stay at 100.
        Assert.Equal(90, Health(cursed));
        Assert.Equal(100, Health(plain));
        Assert.Equal(100, Health(cultist));
        Run(0.1f);
        Assert.True(plain.transform.position.x > 2.1f);
        // Both targets are pushed away from the origin: the one at +2 moves past 2.1 and the one
        // at -2 moves past -2.1.
        Assert.True(cursed.transform.position.x < -2.1f);
    }

    [Fact]
    public void ShockTotemShocksTheNearestLivingNonOwner()
    {
        GameObject cultist = Local(Cultist(Vector3.zero));
        GameObject near = Target("Near", new Vector3(2f, 0f, 0f));
        GameObject far = Target("Far", new Vector3(-4f, 0f, 0f));
        Run(0.1f);
        cultist.GetComponent<CultistShockTotem>().SetShockTotem(0f);
        RunUntil(() => Health(near) < 100, 2f);
        Run(1f);
        // The extra second shows the shock stays on the nearer target at 2 units and does not
        // reach the one at 4.
        Assert.Equal(100, Health(far));
        Assert.Equal(100, Health(cultist));
        Assert.True(GameObject.Find("CultistShockTotem0").GetComponent<ShockTotem>().shockTotemEffect.isPlaying);
        // The locked target leaves: the shock lets it go and takes the next one.
        Object.Destroy(near);
        RunUntil(() => Health(far) < 100, 2f);
    }

    [Fact]
    public void FireTotemShootsFireballsThatHurtTheFirstUnitHit()
    {
        GameObject owner = Target("Owner", new Vector3(0f, 0f, -3f));
        GameObject near = Target("Near", new Vector3(4f, 0f, 0f));
        GameObject behind = Target("Behind", new Vector3(7f, 0f, 0f));
        FireTotem(Vector3.zero, "Owner");
        Run(0.1f);
        RunUntil(() => Health(near) < 100, 2f);
        // The fireball takes 10 points from the unit at x = 4, and the unit at x = 7 on the same
        // line is never reached.
        Assert.Equal(90, Health(near));
        Assert.Equal(100, Health(behind));
        // The owner, 3 units behind the totem, stays untouched.
        Assert.Equal(100, Health(owner));
    }

    [Fact]
    public void CounteredFireballHitsOnceOnItsWayBack()
    {
        // The warrior stands at z = 4, turned 180 degrees toward the totem at the origin.
        GameObject warrior = Target("Warrior", new Vector3(0f, 0f, 4f), 180f, Holding("Warrior", "IsCountering", "Counter"));
        Arena.Add<WarriorCounter>(warrior);
        GameObject passer = Target("Passer", new Vector3(20f, 0f, 0f));
        GameObject totem = FireTotem(Vector3.zero, "Nobody");
        Run(0.1f);
        warrior.GetComponent<Animator>().SetTrigger("IsCountering");
        // The countered fireball flies back, and the totem reports expired once it is hit.
        RunUntil(() => totem.GetComponent<FireTotem>().GetExpired(), 2f);
        // The spent fireball lingers for its destroy delay; a unit walking into it is not hurt.
        GameObject fireball = GameObject.Find("FireTotemSpell(Clone)");
        // TransformPoint turns the collider's local center into a world position, so the passer is
        // placed right where the spent fireball sits.
        Vector3 spent = fireball.transform.TransformPoint(fireball.GetComponent<SphereCollider>().center);
        passer.transform.position = new Vector3(spent.x, 0f, spent.z);
        Run(0.1f);
        Assert.Equal(100, Health(passer));
        // The warrior that countered also keeps its full 100 health.
        Assert.Equal(100, Health(warrior));
    }
}
