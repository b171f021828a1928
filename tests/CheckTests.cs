// The dragon and its fire, and the other characters' parts the code consults.
using UnityEngine;
using Xunit;
using static Prefabs;

public class CheckTests : Play
{
    [Fact]
    public void DragonTakesTheFirstPlayerAsOwnerAndBreathesFireAtTheOther()
    {
        GameObject dragon = Dragon(Vector3.zero);
        GameObject owner = Target("Owner", new Vector3(0f, 0f, 15f));
        Run(0.1f);
        // The owner comes in through the spot range, then another player comes.
        owner.transform.position = new Vector3(0f, 0f, 11f);
        Run(0.1f);
        owner.transform.position = new Vector3(0f, 0f, 2f);
        Run(0.1f);
        GameObject other = Target("Other", new Vector3(6f, 0f, 0f));
        Run(0.1f);
        RunUntil(() => Health(other) < 100, 3f);
        // The fire costs Other 20. Two more seconds pass with Owner untouched, and the dragon's
        // private owner field still names Owner.
        Assert.Equal(80, Health(other));
        Run(2f);
        Assert.Equal(100, Health(owner));
        Assert.Equal("Owner", Engine.Inspect<string>(dragon.GetComponent<Dragon>(), "owner"));
    }

    [Fact]
    public void DragonFireCounteredTurnsBackWithTheCountererAsOwner()
    {
        Dragon(Vector3.zero);
        Target("Owner", new Vector3(0f, 0f, -2f));
        // The warrior stands 6 units up z, between the dragon and nothing. Owner is behind the
        // dragon at z −2.
        GameObject warrior = Target("Warrior", new Vector3(0f, 0f, 6f), 180f, Holding("Warrior", "IsCountering", "Counter"));
        Arena.Add<WarriorCounter>(warrior);
        Run(0.1f);
        warrior.GetComponent<Animator>().SetTrigger("IsCountering");
        RunUntil(() => Count("DragonFire(Clone)") == 1, 2f);
        GameObject fire = GameObject.Find("DragonFire(Clone)");
        RunUntil(() => Engine.Inspect<string>(fire.GetComponent<DragonFire>(), "owner") == "Warrior", 2f);
        // After the counter the fire names Warrior as its owner and points back down z, towards
        // the dragon and Owner.
        Assert.True(fire.transform.forward.z < -0.99f);
        Run(0.5f);
        Assert.Equal(100, Health(warrior));
    }

    [Fact]
    public void DragonFireIsStoppedByABlock()
    {
        Dragon(Vector3.zero);
        Target("Owner", new Vector3(0f, 0f, -2f));
        GameObject warrior = Target("Warrior", new Vector3(0f, 0f, 6f), 180f, Holding("Warrior", "IsBlocking", "Block"));
        Arena.Add<WarriorBlock>(warrior);
        Run(0.1f);
        warrior.GetComponent<Animator>().SetTrigger("IsBlocking");
        RunUntil(() => Count("DragonFire(Clone)") == 1, 2f);
        GameObject fire = GameObject.Find("DragonFire(Clone)");
        // A block is expected to destroy the fire within 3 seconds, and the warrior loses nothing.
        RunUntil(() => fire == null, 3f);
        Assert.Equal(100, Health(warrior));
    }

    [Fact]
    public void CuringPlayerGargoyleIgnoresAPhysicalHit()
    {
        GameObject gargoyle = Target("Gargoyle", Vector3.zero, 0f, Holding("Gargoyle", "IsCuring", "Cure"));
        // The cure sound is a clip named CureHit, and the final assert reads that name back from
        // the AudioSource.
        Arena.Add<GargoyleCure>(gargoyle, c => c.cureHitSound = Clip("CureHit"));
        GameObject orge = AIOrge(new Vector3(0f, 0f, 4f), 180f, 1);
        orge.GetComponent<AIOrgeSlinger>().castSkillProbability = 0;
        Run(0.1f);
        gargoyle.GetComponent<Animator>().SetTrigger("IsCuring");
        RunUntil(() => InState(orge, "Attack"), 3f);
        // Half a second into the orge's Attack state, the punch has had time to land, yet health
        // stays 100.
        Run(0.5f);
        Assert.Equal(100, Health(gargoyle));
        Assert.Equal("CureHit", gargoyle.GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void BlockingWarriorTakesNoDamageFromABounceBallOrASling()
    {
        GameObject warrior = Target("Warrior", new Vector3(0f, 0f, 6f), 180f, Holding("Warrior", "IsBlocking", "Block"));
        Arena.Add<WarriorBlock>(warrior);
        GameObject joker = Arena.AIJoker(new Vector3(0f, 0f, 0f), 0f);
        // Skill puts the joker in slot 1, which gives the bounce balls counted below. The orge in
        // slot 1 gives slings.
        Skill(joker, 1);
        GameObject orge = AIOrge(new Vector3(3f, 0f, 0f), 0f, 1);
        Run(0.1f);
        warrior.GetComponent<Animator>().SetTrigger("IsBlocking");
        RunUntil(() => Count("Sling(Clone)") > 0 && Count("BounceBall(Clone)") > 0, 3f);
        Run(2f);
        Assert.Equal(100, Health(warrior));
        // Only the warrior's rotation changes before the last wait, and the test then expects it
        // to be hurt, so the block depends on which way the warrior faces.
        warrior.transform.rotation = Quaternion.identity;
        RunUntil(() => Health(warrior) < 100, 3f);
    }

    [Fact]
    public void CloakedPlayerIsNotTakenAsASpot()
    {
        GameObject assassin = Target("Assassin", Vector3.zero, 0f, Holding("Assassin", "IsCloaking", "Cloak"));
        Arena.Add<AssassinCloak>(assassin);
        GameObject joker = Arena.AIJoker(new Vector3(0f, 0f, 30f), 180f);
        Run(0.1f);
        assassin.GetComponent<Animator>().SetTrigger("IsCloaking");
        Run(0.1f);
        // The joker is moved in to 8 units only after the cloak has begun, so the assassin is
        // already hidden when it comes into range.
        joker.transform.position = new Vector3(0f, 0f, 8f);
        int circle = assassin.GetComponent<PlayerSkill>().GetSkillSlot();
        Assert.True(assassin.GetComponent<PlayerSkill>().arcaneCircleEffects[circle].isStopped);
        GameObject plain = Target("Plain", new Vector3(5f, 0f, 0f));
        RunUntil(() => Health(plain) < 100, 3f);
        // The plain target 5 units away is hurt while the assassin keeps 100, so the joker
        // attacked only Plain.
        Assert.Equal(100, Health(assassin));
    }

    [Fact]
    public void CoinDroppedOnDeathIsPickedUpByAnotherPlayer()
    {
        GameObject victim = Target("Victim", Vector3.zero);
        GameObject finder = Target("Finder", new Vector3(5f, 0f, 0f));
        Run(0.1f);
        victim.GetComponent<PlayerScore>().AddGold(8);
        // TakeDamage(100) is expected to return true, as the victim dies from this hit.
        Assert.True(victim.GetComponent<PlayerHealth>().TakeDamage(100));
        Run(0.1f);
        Assert.Equal(1, Count("Coin(Clone)"));
        // After death one coin lies on the ground. The victim's gold reads 1 and its death count
        // 1.
        Assert.Equal(1, victim.GetComponent<PlayerScore>().GetGold());
        Assert.Equal(1, victim.GetComponent<PlayerScore>().GetDead());
        // The finder is moved to 0.5 units from the origin, where the victim died, and is expected
        // to pick the coin up within the next run.
        finder.transform.position = new Vector3(0.5f, 0f, 0f);
        Run(0.1f);
        Assert.Equal(0, Count("Coin(Clone)"));
        Assert.Equal(1 + 5, finder.GetComponent<PlayerScore>().GetGold());
    }

    [Fact]
    public void SkillPickupMovesTheSlotOnAndSwitchesTheLitCircle()
    {
        GameObject player = Target("Player", Vector3.zero);
        GameObject pickup = new GameObject("SkillPickup");
        pickup.transform.position = new Vector3(4f, 0f, 0f);
        // The pickup's trigger sphere has radius 0.5 at x 4, so moving the player to x 4 puts it
        // inside the sphere.
        Arena.Add<SphereCollider>(pickup, c => { c.isTrigger = true; c.radius = 0.5f; });
        Arena.Add<SkillTrigger>(pickup);
        Run(0.1f);
        ParticleSystem[] circles = player.GetComponent<PlayerSkill>().arcaneCircleEffects;
        Assert.True(circles[0].isPlaying);
        player.transform.position = new Vector3(4f, 0f, 0f);
        Run(0.1f);
        Assert.Equal(1, player.GetComponent<PlayerSkill>().GetSkillSlot());
        Assert.True(circles[1].isPlaying && circles[0].isStopped);
        // The slot moves from 0 to 1, the lit circle follows, and the pickup is destroyed.
        Assert.True(pickup == null);
    }

    [Fact]
    public void AIWalksToACoinItSpots()
    {
        GameObject joker = Arena.AIJoker(Vector3.zero, 0f);
        GameObject coin = Object.Instantiate(Arena.CoinPrefab(), new Vector3(5f, 0f, 5f), Quaternion.identity) as GameObject;
        Run(3f);
        // The coin is about 7.07 units away, and the joker must end within 1 unit of it after 3
        // seconds.
        Assert.True((joker.transform.position - coin.transform.position).magnitude < 1f);
    }

    [Fact]
    public void StunClearsAnAIMagesLightningAndFrost()
    {
        GameObject mage = Arena.Unit("AIMage", Vector3.zero, 0f, Arena.Controller("Mage"));
        Arena.AIParts(mage, "AIMage");
        ParticleSystem lightning = Arena.Effect(mage, "Lightning"), frost = Arena.Effect(mage, "Frost");
        Arena.Add<AIMageLightning>(mage, m => m.lightningEffect = lightning);
        Arena.Add<AIMageFrost>(mage, m => m.frostEffect = frost);
        Run(0.1f);
        lightning.Play();
        frost.Play();
        mage.GetComponent<AIEffect>().SetStun(1f);
        Run(0.1f);
        // Both effects are started by hand, and a stun is expected to stop both.
        Assert.True(lightning.isStopped && frost.isStopped);
    }
}
