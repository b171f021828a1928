// The host's part for the characters the example does not build: components, child triggers,
// inspector values and animator controller data, as their prefabs would be.
using UnityEngine;
using static Arena;

/// <summary>
/// Static builders that put together each character from the Arena helpers and fill its inspector
/// fields inside Add lambdas. A sub-prefab built once into a local, such as the archer's arrow or
/// the Joker's ball, is given to several components, so those components point at one shared
/// object. The Joker tests rely on this sharing when they count two "BounceBall(Clone)" objects.
/// </summary>
public static class Prefabs
{
    /// <summary>A player body with the bookkeeping but no controller: a target that stands still.</summary>
    public static GameObject Target(string name, Vector3 position, float yaw = 0f, RuntimeAnimatorController controller = null)
    {
        // A null controller falls back to Controller(name), so each target gets a controller named
        // after itself unless the caller passes one, as Holding does.
        GameObject target = Unit(name, position, yaw, controller ?? Controller(name));
        // Only player bookkeeping is added here, with no controller or skill components.
        PlayerParts(target);
        return target;
    }

    /// <summary>A controller whose trigger holds the unit in one state, for checks that read the animator state.</summary>
    public static RuntimeAnimatorController Holding(string name, string trigger, string state) =>
        Controller(name).AddTrigger(trigger, state);

    /// <summary>
    /// Each call makes a new AudioClip, so two components given Clip("Throw") hold separate clips
    /// that share a name.
    /// </summary>
    public static AudioClip Clip(string name) => new AudioClip(name);

    /// <summary>
    /// Adds a child named ShootPoint, passing (0, 1, 0.9) to Child.
    /// </summary>
    static GameObject Shoot(GameObject go) => Child(go, "ShootPoint", new Vector3(0f, 1f, 0.9f));

    /// <summary>
    /// Builds the unit first, then its AI parts and slot steps, then the four skill components, and
    /// last the three detection triggers. Because slot defaults to 0, Skill adds nothing unless a
    /// caller asks for a later slot.
    /// </summary>
    public static GameObject AIArcher(Vector3 position, float yaw, int slot = 0)
    {
        GameObject archer = Unit("AIArcher", position, yaw, ArcherAnimator());
        AIParts(archer, "AIArcher");
        Skill(archer, slot);
        GameObject shootPoint = Shoot(archer);
        // Built once and given to both AIArcherAttack and AIArcherMultiAttack, so both fire clones
        // of the same arrow prefab with 10 damage.
        GameObject arrow = ArrowPrefab(10);
        Add<AIArcherAttack>(archer, a => { a.archerAttackSound = Clip("Shoot"); a.arrowInstance = arrow; a.shootPoint = shootPoint.transform; a.attackForce = 20f; a.aimCheckRange = 20f; a.aimCheckInterval = 0.1f; a.aimOffset = 0.8f; });
        // The multi attack gets two points: the shared ShootPoint and a second child 0.6 units
        // further left.
        Add<AIArcherMultiAttack>(archer, a => { a.archerAttackSound = Clip("Shoot"); a.arrowInstance = arrow; a.shootPoints = new[] { shootPoint.transform, Child(archer, "ShootPointLeft", new Vector3(-0.6f, 1f, 0.9f), -15f).transform }; a.multiAttackForce = 20f; a.checkSkillInterval = 0.2f; a.multiAttackInterval = 5f; a.castSkillProbability = 10; });
        // deadAimRange 30 reaches past both the 20-unit aimCheckRange and the 12-unit spot
        // trigger.
        Add<AIArcherDeadAim>(archer, a => { a.archerDeadAimSound = Clip("DeadAim"); a.deadAimEffect = Effect(archer, "DeadAimEffect"); a.deadAimRange = 30f; a.deadAimDamage = 30; a.checkSkillInterval = 0.2f; a.deadAimInterval = 5f; a.castSkillProbability = 10; });
        // The venomous attack gets its own arrow prefab but shares the main shoot point.
        Add<AIArcherVenomousAttack>(archer, a => { a.archerAttackSound = Clip("Shoot"); a.venomousArrowInstance = VenomousArrowPrefab(); a.shootPoint = shootPoint.transform; a.venomousAttackForce = 20f; a.checkSkillInterval = 0.2f; a.venomousAttackInterval = 5f; a.castSkillProbability = 10; });
        // The trigger radii nest as 12, 9 and 2.5: spot, then attack, then flee.
        Trigger<AIArcherSpot>(archer, "Spot", 12f);
        Trigger<AIArcherDetectAttack>(archer, "DetectAttack", 9f);
        Trigger<AIArcherDetectFlee>(archer, "DetectFlee", 2.5f);
        return archer;
    }

    /// <summary>Puts an AI's skill slot where a test wants it, as skill pickups would.</summary>
    public static void Skill(GameObject ai, int slot)
    {
        // Adds one SkillSlotStep for each slot step, so slot 0 or a negative slot adds none and
        // slot 2 adds two, which advances the slot twice.
        for (int i = 0; i < slot; i++)
            Add<SkillSlotStep>(ai);
    }

    /// <summary>Moves the AI's slot on once at start, as touching a skill pickup does.</summary>
    public class SkillSlotStep : MonoBehaviour
    {
        /// <summary>
        /// Unity calls Start once for each enabled component, after this builder has returned. By
        /// then the unit must have an AISkill, or GetComponent returns null and the call throws.
        /// </summary>
        void Start() => GetComponent<AISkill>().ChangeSkill();
    }

    /// <summary>
    /// A particle burst lasting 0.1 s, with collision on, plus a Bomb whose damage comes from the
    /// caller. Its radius is 1.5 and it is destroyed after a 0.5 s delay.
    /// </summary>
    public static GameObject BombPrefab(string name, int damage)
    {
        GameObject bomb = new GameObject(name);
        Add<ParticleSystem>(bomb, p => { p.startSpeed = 12f; p.startLifetime = 2f; p.duration = 0.1f; p.collision = true; });
        Add<AudioSource>(bomb);
        Add<Bomb>(bomb, b => { b.hitDamage = damage; b.destroyDelay = 0.5f; b.bombingRadius = 1.5f; });
        return Engine.Prefab(bomb);
    }

    public static GameObject AIAlchemist(Vector3 position, float yaw, int slot = 0)
    {
        // Each skill is a trigger that leaves Idle or Move for its own state, plus an AddState
        // entry. That entry gives a length of 0.5, Idle as the state to return to, and named
        // events with their times. For example, Bomb fires BombBegin at 0 and Bomb at 0.2.
        var controller = Controller("Alchemist")
            .AddTrigger("IsAttacking", "Attack", "Idle", "Move").AddState("Attack", 0.5f, "Idle", ("AlchemistHit", 0.2f))
            .AddTrigger("IsBombing", "Bomb", "Idle", "Move").AddState("Bomb", 0.5f, "Idle", ("BombBegin", 0f), ("Bomb", 0.2f))
            .AddTrigger("IsMolotoving", "Molotov", "Idle", "Move").AddState("Molotov", 0.5f, "Idle", ("MolotovBegin", 0f), ("Molotov", 0.2f))
            .AddTrigger("IsPotioning", "Potion", "Idle", "Move").AddState("Potion", 0.5f, "Idle", ("PotionBegin", 0f), ("Potion", 0.2f));
        GameObject alchemist = Unit("AIAlchemist", position, yaw, controller);
        AIParts(alchemist, "AIAlchemist");
        Skill(alchemist, slot);
        // The same shoot point serves the bomb, molotov and potion throws, and all three also
        // share the dagger renderer created on the next line.
        Transform shootPoint = Shoot(alchemist).transform;
        MeshRenderer dagger = Add<MeshRenderer>(Child(alchemist, "Dagger", Vector3.zero));
        // The melee hit deals 10 in a 2-unit, 120-degree arc and adds bleeding of 2 per 0.5 s for
        // 1.5 s.
        Add<AIAlchemistAttack>(alchemist, a => { a.alchemistAttackSound = Clip("Swing"); a.attackDamage = 10; a.attackRadius = 2f; a.attackAngle = 120f; a.bleedingDuration = 1.5f; a.bleedingDamageRate = 0.5f; a.bleedingDamage = 2; a.lockCheckInterval = 0.1f; a.monsterSpotProbability = 3; });
        // The three throws are built from BombPrefab with damage 15, 12 and 9, and they share the
        // same check interval, offset, range and probability.
        Add<AIAlchemistBomb>(alchemist, a => { a.alchemistBombSound = Clip("Throw"); a.bombInstance = BombPrefab("Bomb", 15); a.shootPoint = shootPoint; a.daggerMeshRenderer = dagger; a.checkSkillInterval = 0.2f; a.bombCheckOffset = 0.8f; a.bombCheckRange = 15f; a.bombInterval = 5f; a.castSkillProbability = 10; });
        Add<AIAlchemistMolotov>(alchemist, a => { a.alchemistMolotovSound = Clip("Throw"); a.molotovInstance = BombPrefab("Molotov", 12); a.shootPoint = shootPoint; a.daggerMeshRenderer = dagger; a.checkSkillInterval = 0.2f; a.molotovCheckOffset = 0.8f; a.molotovCheckRange = 15f; a.molotovInterval = 5f; a.castSkillProbability = 10; });
        Add<AIAlchemistPotion>(alchemist, a => { a.alchemistPotionSound = Clip("Throw"); a.potionInstance = BombPrefab("Potion", 9); a.shootPoint = shootPoint; a.daggerMeshRenderer = dagger; a.checkSkillInterval = 0.2f; a.potionCheckOffset = 0.8f; a.potionCheckRange = 15f; a.potionInterval = 5f; a.castSkillProbability = 10; });
        Trigger<AIAlchemistSpot>(alchemist, "Spot", 12f);
        // The melee trigger has a radius of only 1.8, compared with the archer's 9-unit attack
        // trigger.
        Trigger<AIAlchemistDetectAttack>(alchemist, "DetectAttack", 1.8f);
        return alchemist;
    }

    public static GameObject AIGargoyle(Vector3 position, float yaw, int slot = 0)
    {
        // Fly starts from Idle or Move. After that the chain runs Landing from Fly, DiveAttack
        // from Landing, and back to Idle from Landing on IsLandingEnd. IsCuring set to true enters
        // Cure, and set to false returns to Idle.
        var controller = Controller("Gargoyle")
            .AddTrigger("IsAttacking", "Attack", "Idle", "Move").AddState("Attack", 0.5f, "Idle", ("GargoyleHit", 0.2f))
            .AddTrigger("IsFlying", "Fly", "Idle", "Move").AddState("Fly", 0f, "Idle", ("PreFly", 0f))
            .AddTrigger("IsLanding", "Landing", "Fly").AddTrigger("IsDiveAttacking", "DiveAttack", "Landing").AddTrigger("IsLandingEnd", "Idle", "Landing")
            .AddState("DiveAttack", 0.5f, "Idle", ("DiveAttack", 0.2f))
            .AddBool("IsCuring", true, "Cure", "Idle", "Move").AddBool("IsCuring", false, "Idle", "Cure");
        GameObject gargoyle = Unit("AIGargoyle", position, yaw, controller);
        AIParts(gargoyle, "AIGargoyle");
        // Reads the AIHealth that AIParts must already have added, since GetComponent would
        // otherwise return null and the assignment would throw.
        gargoyle.GetComponent<AIHealth>().cureHealthRate = 10f;
        Skill(gargoyle, slot);
        // The dive climbs to a height of 4 and hits 30 in a 3-unit arc. diveAttackMinDistance 4 is
        // larger than diveStartDistance 1.5.
        Add<AIGargoyleDiveAttack>(gargoyle, d => { d.diveAttackSound = Clip("Dive"); d.flySound = Clip("Fly"); d.flyHeight = 4f; d.attackRadius = 3f; d.attackAngle = 120f; d.diveStartDistance = 1.5f; d.smoothRate = 10f; d.flySpeed = 10f; d.diveAttackDamage = 30; d.checkSkillInterval = 0.2f; d.diveAttackMinDistance = 4f; d.diveAttackInterval = 5f; d.castSkillProbability = 10; });
        Add<AIGargoyleCure>(gargoyle, c => { c.cureHitSound = Clip("CureHit"); c.checkSkillInterval = 0.2f; c.cureInterval = 5f; c.castSkillProbability = 10; });
        // Evolve swaps the Body child's material, which starts as Stone, using three separate
        // materials. The 2 s evolveLerpTime fits inside the 3 s evolveDuration.
        Add<AIGargoyleEvolve>(gargoyle, e => { e.gargoyleEvolveSound = Clip("Evolve"); e.materialFadein = new Material("Fadein"); e.physicsMaterialFadeout = new Material("Physics"); e.magicMaterialFadeout = new Material("Magic"); e.meshRenderer = Add<SkinnedMeshRenderer>(Child(gargoyle, "Body", Vector3.zero), r => r.sharedMaterial = new Material("Stone")); e.evolveDuration = 3f; e.evolveLerpTime = 2f; e.evolveResetMaterialDelay = 0.5f; e.checkSkillInterval = 0.2f; e.evolveInterval = 10f; e.castSkillProbability = 10; });
        Add<AIGargoyleAttack>(gargoyle, a => { a.gargoyleAttackSound = Clip("Claw"); a.attackDamage = 12; a.attackRadius = 2f; a.attackAngle = 120f; a.lockCheckInterval = 0.1f; a.monsterSpotProbability = 3; });
        // The spot radius is 14 and the melee trigger radius is 1.8.
        Trigger<AIGargoyleSpot>(gargoyle, "Spot", 14f);
        Trigger<AIGargoyleDetectAttack>(gargoyle, "DetectAttack", 1.8f);
        return gargoyle;
    }

    /// <summary>
    /// Every call builds a new controller, so AIOrge and Orge never share one. Sling fires three
    /// events, at 0, 0.2 and 0.4 of its 0.5 length.
    /// </summary>
    public static RuntimeAnimatorController OrgeController() => Controller("Orge")
        .AddTrigger("IsAttacking", "Attack", "Idle", "Move").AddState("Attack", 0.5f, "Idle", ("OrgeHit", 0.2f))
        .AddTrigger("IsClobbering", "Clobber", "Idle", "Move").AddState("Clobber", 0.5f, "Idle", ("OrgePowerHit", 0.2f))
        .AddTrigger("IsHitting", "Hit", "Idle", "Move").AddState("Hit", 0.4f, "Idle", ("OrgeTinyHit", 0.2f))
        .AddTrigger("IsSlinging", "Sling", "Idle", "Move").AddState("Sling", 0.5f, "Idle", ("OrgeSlingBegin", 0f), ("OrgeSling", 0.2f), ("OrgeSlingEnd", 0.4f));

    /// <summary>
    /// A small sphere without gravity whose gravityDelay of 1 s falls inside its 2 s lifetime. Each
    /// call builds a separate prefab.
    /// </summary>
    public static GameObject SlingPrefab()
    {
        GameObject sling = new GameObject("Sling");
        Add<SphereCollider>(sling, c => c.radius = 0.2f);
        Add<Rigidbody>(sling, r => r.useGravity = false);
        Add<Sling>(sling, s => { s.hitDamage = 14; s.lifeTime = 2f; s.gravityDelay = 1f; });
        return Engine.Prefab(sling);
    }

    /// <summary>
    /// Beside the spot and melee triggers, the AI orge has a 10-unit ranged trigger for its slinger
    /// form.
    /// </summary>
    public static GameObject AIOrge(Vector3 position, float yaw, int slot = 0)
    {
        GameObject orge = Unit("AIOrge", position, yaw, OrgeController());
        AIParts(orge, "AIOrge");
        Skill(orge, slot);
        Add<AIOrgeAttack>(orge, a => { a.orgeAttackSound = Clip("Punch"); a.attackDamage = 15; a.attackRadius = 2f; a.attackAngle = 120f; a.lockCheckInterval = 0.1f; a.monsterSpotProbability = 3; });
        // The avatar form scales to 1.5 for 2 s, doubles health and clobbers for 25 within 2.5
        // units.
        Add<AIOrgeAvatar>(orge, a => { a.orgeAvatarSound = Clip("Avatar"); a.orgeClobberSound = Clip("Clobber"); a.avatarScale = new Vector3(1.5f, 1.5f, 1.5f); a.avatarDuration = 2f; a.avatarSmoothTime = 0.1f; a.avatarAttackRadius = 2.5f; a.avatarHealthFactor = 2f; a.avatarAttackDamage = 25; a.checkSkillInterval = 0.2f; a.avatarInterval = 10f; a.castSkillProbability = 10; });
        Add<AIOrgeSlinger>(orge, s => { s.orgeSlingerSound = Clip("Slinger"); s.orgeSlingSound = Clip("Sling"); s.slingInstance = SlingPrefab(); s.shootPoint = Child(orge, "SlingPoint", new Vector3(0f, 1.5f, 1f)).transform; s.slingMeshRenderer = Add<MeshRenderer>(Child(orge, "SlingMesh", Vector3.zero)); s.slingerScale = new Vector3(1.2f, 1.2f, 1.2f); s.slingerDuration = 2f; s.slingerSmoothTime = 0.1f; s.slingerHealthFactor = 1.5f; s.slingAttackForce = 15f; s.checkSkillInterval = 0.2f; s.slingerInterval = 10f; s.castSkillProbability = 10; });
        // The midget form moves at up to 6, compared with 9 for the player's Orge.
        Add<AIOrgeMidget>(orge, m => { m.orgeMidgetSound = Clip("Midget"); m.orgeHitSound = Clip("TinyHit"); m.midgetScale = new Vector3(0.5f, 0.5f, 0.5f); m.midgetDuration = 2f; m.midgetSmoothTime = 0.1f; m.midgetMaxMoveSpeed = 6f; m.midgetAttackDamage = 5; m.checkSkillInterval = 0.2f; m.midgetInterval = 10f; m.castSkillProbability = 10; });
        Trigger<AIOrgeSpot>(orge, "Spot", 14f);
        Trigger<AIOrgeDetectAttack>(orge, "DetectAttack", 1.8f);
        Trigger<AIOrgeDetectRangeAttack>(orge, "DetectRangeAttack", 10f);
        return orge;
    }

    /// <summary>
    /// The player version is built in this order: PlayerSetup, then PlayerParts with an extra 4f,
    /// then a controller, then the same three forms. It has no probability or check-interval
    /// fields, and each form has a 5 s interval on the controller.
    /// </summary>
    public static GameObject Orge(Vector3 position, float yaw)
    {
        GameObject orge = Unit("Orge", position, yaw, OrgeController());
        Add<PlayerSetup>(orge);
        PlayerParts(orge, 4f);
        Add<OrgeController>(orge, c => { c.rayLength = 100f; c.targetTouchRadius = 1.5f; c.preSkillWithinRadius = 1f; c.preSkillHoldInterval = 0.3f; c.avatarInterval = 5f; c.slingerInterval = 5f; c.midgetInterval = 5f; });
        Add<OrgeAttack>(orge, a => { a.orgeAttackSound = Clip("Punch"); a.attackDamage = 15; a.attackRadius = 2f; a.attackAngle = 120f; });
        Add<OrgeAvatar>(orge, a => { a.orgeAvatarSound = Clip("Avatar"); a.orgeClobberSound = Clip("Clobber"); a.avatarScale = new Vector3(1.5f, 1.5f, 1.5f); a.avatarDuration = 2f; a.avatarSmoothTime = 0.1f; a.avatarAttackRadius = 2.5f; a.avatarHealthFactor = 2f; a.avatarAttackDamage = 25; });
        Add<OrgeSlinger>(orge, s => { s.orgeSlingerSound = Clip("Slinger"); s.orgeSlingSound = Clip("Sling"); s.slingInstance = SlingPrefab(); s.shootPoint = Child(orge, "SlingPoint", new Vector3(0f, 1.5f, 1f)).transform; s.slingMeshRenderer = Add<MeshRenderer>(Child(orge, "SlingMesh", Vector3.zero)); s.slingerScale = new Vector3(1.2f, 1.2f, 1.2f); s.slingerDuration = 2f; s.slingerSmoothTime = 0.1f; s.slingerHealthFactor = 1.5f; s.slingAttackForce = 15f; });
        Add<OrgeMidget>(orge, m => { m.orgeMidgetSound = Clip("Midget"); m.orgeHitSound = Clip("TinyHit"); m.midgetScale = new Vector3(0.5f, 0.5f, 0.5f); m.midgetDuration = 2f; m.midgetSmoothTime = 0.1f; m.midgetMaxMoveSpeed = 9f; m.midgetAttackDamage = 5; });
        return orge;
    }

    /// <summary>
    /// The Joker tests read these values. Each skill interval is 3 s, which the tests pass with 3.1
    /// s waits. Holds must last longer than 0.3 s, and drags must run further than 2 units.
    /// </summary>
    public static GameObject Joker(Vector3 position, float yaw)
    {
        GameObject joker = Unit("Joker", position, yaw, JokerAnimator());
        Add<PlayerSetup>(joker);
        PlayerParts(joker);
        // The ball is built once with 10 damage and goes to both JokerAttack and
        // DuplicationPrefab. As a result, the owner and its copy throw the same prefab and each
        // hit costs 10.
        GameObject ball = BounceBallPrefab(10);
        Add<JokerController>(joker, c => { c.dirGuideParticleSystem = Effect(joker, "DirGuide"); c.locGuideParticleSystem = Effect(joker, "LocGuide"); c.rayLength = 100f; c.targetTouchRadius = 1.5f; c.preSkillWithinRadius = 1f; c.preSkillHoldInterval = 0.3f; c.preSkillDragLength = 2f; c.duplicateInterval = 3f; c.teleportInterval = 3f; c.bombingInterval = 3f; });
        Add<JokerAttack>(joker, a => { a.jokerAttackSound = Clip("Throw"); a.bounceBall = ball; a.shootPoint = Shoot(joker).transform; });
        // connectDistance 6 is the copy's allowed distance from its owner.
        Add<JokerDuplicate>(joker, d => { d.duplicateSound = Clip("Duplicate"); d.duplicateInstance = DuplicationPrefab(ball); d.connectDistance = 6f; });
        // collideOffset 1 is the gap kept before an obstacle. With a wall face at z 5.5, the
        // teleport ends at 4.5.
        Add<JokerTeleport>(joker, t => { t.jokerTeleportSound = Clip("Teleport"); t.teleportEffectInstance = TeleportEffectPrefab(); t.collideOffset = 1f; t.rayHeight = 1f; t.teleportEffectHeight = 0.1f; });
        // The bombing ball is built with 15 damage, which the player bombing test expects on the
        // target.
        Add<JokerBombing>(joker, b => { b.bombingSound = Clip("Bombing"); b.bombingInstance = BallBombingPrefab(15); b.bombingHeight = 8f; });
        return joker;
    }

    public static GameObject Huntress(Vector3 position, float yaw)
    {
        // The plant trigger leads to the state named Summon, whose event is SummonPlant. The wolf
        // and bear each get their own state and event.
        var controller = Controller("Huntress")
            .AddTrigger("IsAttacking", "Attack", "Idle", "Move").AddState("Attack", 0.5f, "Idle", ("HuntressShoot", 0.2f))
            .AddTrigger("IsPlantSummoning", "Summon", "Idle", "Move").AddTrigger("IsWolfSummoning", "SummonWolf", "Idle", "Move").AddTrigger("IsBearSummoning", "SummonBear", "Idle", "Move")
            .AddState("Summon", 0.4f, "Idle", ("SummonPlant", 0.2f)).AddState("SummonWolf", 0.4f, "Idle", ("SummonWolf", 0.2f)).AddState("SummonBear", 0.4f, "Idle", ("SummonBear", 0.2f));
        GameObject huntress = Unit("Huntress", position, yaw, controller);
        Add<PlayerSetup>(huntress);
        PlayerParts(huntress);
        Add<HuntressController>(huntress, c => { c.rayLength = 100f; c.targetTouchRadius = 1.5f; c.preSkillWithinRadius = 1f; c.preSkillHoldInterval = 0.3f; c.summonPlantInterval = 3f; c.summonWolfInterval = 3f; c.summonBearInterval = 3f; });
        // Unlike the archer, this arrow prefab is built with an extra "WoodArrow" argument.
        Add<HuntressAttack>(huntress, a => { a.huntressAttackSound = Clip("Shoot"); a.arrowInstance = ArrowPrefab(10, "WoodArrow"); a.shootPoint = Shoot(huntress).transform; a.attackForce = 20f; });
        // Each summon gets a separate guard prefab, typed by its guard, spot and detect
        // components.
        Add<HuntressSummonPlant>(huntress, s => { s.huntressSummonSound = Clip("Summon"); s.plantInstance = Guard<PlantGuard, PlantGuardSpot, PlantGuardDetectAttack>("PlantGuard"); });
        Add<HuntressSummonWolf>(huntress, s => { s.huntressSummonSound = Clip("Summon"); s.wolfInstance = Guard<WolfGuard, WolfGuardSpot, WolfGuardDetectAttack>("WolfGuard"); });
        Add<HuntressSummonBear>(huntress, s => { s.huntressSummonSound = Clip("Summon"); s.bearInstance = Guard<BearGuard, BearGuardSpot, BearGuardDetectAttack>("BearGuard"); });
        return huntress;
    }

    /// <summary>A summoned guard: a Monster that chases on its agent and bites from its attack trigger.</summary>
    public static GameObject Guard<TGuard, TSpot, TDetect>(string name) where TGuard : Component, new() where TSpot : Component, new() where TDetect : Component, new()
    {
        // Only Attack and Die are wired. The hit event name is built from the guard name, for
        // example "WolfGuardHit".
        var controller = Controller(name)
            .AddTrigger("IsAttacking", "Attack", "Idle", "Move").AddState("Attack", 0.5f, "Idle", (name + "Hit", 0.2f))
            .AddTrigger("IsDying", "Die");
        GameObject guard = Unit(name, Vector3.zero, 0f, controller, "Monster");
        // The guard chases at speed 4 and stops 1 unit short of its goal.
        Add<NavMeshAgent>(guard, a => { a.speed = 4f; a.stoppingDistance = 1f; });
        Component g = Add<TGuard>(guard);
        // Each "name:value" pair is split at the colon. The value is parsed as a float with the
        // invariant culture, so "0.5" reads the same in any locale. The ?. skips names the guard
        // type lacks, but a field that does exist must accept a float, or SetValue throws.
        foreach (string field in new[] { "lifeTime:6", "destroyDelay:0.5", "lockCheckInterval:0.1", "attackCheckInterval:0.2", "attackMaxDistance:12", "attackRadius:2", "attackAngle:120" })
            g.GetType().GetField(field.Split(':')[0])?.SetValue(g, float.Parse(field.Split(':')[1], System.Globalization.CultureInfo.InvariantCulture));
        // There is no ?. here, so every guard type must declare a public attackDamage field that
        // accepts an int, or this line throws.
        g.GetType().GetField("attackDamage").SetValue(g, 7);
        // The spot trigger radius is 10, and the bite trigger radius is the usual 1.8.
        Trigger<TSpot>(guard, "Spot", 10f);
        Trigger<TDetect>(guard, "DetectAttack", 1.8f);
        return Engine.Prefab(guard);
    }

    /// <summary>
    /// The cultist has player parts but no PlayerSetup and no controller. Both totem skills place
    /// from one TotemPoint child at the unit's origin, with a height of 0.
    /// </summary>
    public static GameObject Cultist(Vector3 position)
    {
        var controller = Controller("Cultist")
            .AddTrigger("IsQuakeToteming", "QuakeTotem", "Idle", "Move").AddState("QuakeTotem", 0.4f, "Idle", ("QuakeTotem", 0.2f))
            .AddTrigger("IsShockToteming", "ShockTotem", "Idle", "Move").AddState("ShockTotem", 0.4f, "Idle", ("ShockTotem", 0.2f));
        GameObject cultist = Unit("Cultist", position, 0f, controller);
        PlayerParts(cultist);
        Transform totemPoint = Child(cultist, "TotemPoint", Vector3.zero).transform;
        Add<CultistQuakeTotem>(cultist, c => { c.cultistTotemSound = Clip("Totem"); c.quakeTotemInstance = QuakeTotemPrefab(); c.totemPoint = totemPoint; c.quakeTotemHeight = 0f; });
        Add<CultistShockTotem>(cultist, c => { c.cultistTotemSound = Clip("Totem"); c.shockTotemInstance = ShockTotemPrefab(); c.totemPoint = totemPoint; c.shockTotemHeight = 0f; });
        return cultist;
    }

    /// <summary>
    /// The shared totem body is tagged Monster. It has a capsule raised 1 unit, a kinematic
    /// rigidbody without gravity so physics does not move it, and an AudioSource.
    /// </summary>
    static GameObject Totem(string name)
    {
        GameObject totem = new GameObject(name) { tag = "Monster" };
        Add<CapsuleCollider>(totem, c => c.center = new Vector3(0f, 1f, 0f));
        Add<Rigidbody>(totem, r => { r.isKinematic = true; r.useGravity = false; });
        Add<AudioSource>(totem);
        return totem;
    }

    public static GameObject QuakeTotemPrefab()
    {
        GameObject totem = Totem("QuakeTotem");
        // The quake totem waits 0.2 s, then activates every second over a 10 s life. It pushes
        // with force 400 and deals 10 within 5 units.
        Add<QuakeTotem>(totem, q => { q.quakeTotemEffect = Effect(totem, "Quake"); q.totemQuakeSound = Clip("Quake"); q.totemExpiredSound = Clip("Expired"); q.lifeTime = 10f; q.destroyDelay = 0.5f; q.initDelay = 0.2f; q.activateInterval = 1f; q.totemRadius = 5f; q.quakeTotemForce = 400f; q.quakeTotemDamage = 10; });
        return Engine.Prefab(totem);
    }

    public static GameObject ShockTotemPrefab()
    {
        GameObject totem = Totem("ShockTotem");
        // The beam effect is a child of the totem and gets its own AudioSource.
        ParticleSystem beam = Effect(totem, "Shock");
        Add<AudioSource>(beam.gameObject);
        // The shock totem activates every 0.5 s within 6 units and deals 6 at a 0.5 s rate.
        Add<ShockTotem>(totem, s => { s.shockTotemEffect = beam; s.lifeTime = 10f; s.destroyDelay = 0.5f; s.initDelay = 0.2f; s.activateInterval = 0.5f; s.totemRadius = 6f; s.shockDamageRate = 0.5f; s.shockInitialDelay = 0.1f; s.shockBaseLength = 2f; s.shockDamage = 6; });
        return Engine.Prefab(totem);
    }

    /// <summary>
    /// This builder returns a placed totem, not a prefab. Only its spell becomes a prefab. The
    /// owner string is handed to the totem after setup.
    /// </summary>
    public static GameObject FireTotem(Vector3 position, string owner)
    {
        // The spell goes on the Ignore Raycast layer, with a 0.3 trigger sphere and 10 damage on
        // hit.
        GameObject spell = new GameObject("FireTotemSpell") { layer = LayerMask.NameToLayer("Ignore Raycast") };
        Add<ParticleSystem>(spell, p => { p.startSpeed = 10f; p.startLifetime = 1.5f; });
        Add<SphereCollider>(spell, c => { c.isTrigger = true; c.radius = 0.3f; });
        Add<AudioSource>(spell);
        Add<FireTotemSpell>(spell, f => { f.hitDamage = 10; f.collideOffset = 0.2f; f.destroyDelay = 0.3f; });
        GameObject totem = Totem("FireTotem");
        totem.transform.position = position;
        // The fire totem activates every second within 8 units over a 10 s life, shooting from a
        // point 1 unit up.
        Add<FireTotem>(totem, f => { f.fireTotemSpell = Engine.Prefab(spell); f.totemFireSound = Clip("Fire"); f.totemExpiredSound = Clip("Expired"); f.shootPoint = Child(totem, "ShootPoint", new Vector3(0f, 1f, 0f)).transform; f.lifeTime = 10f; f.destroyDelay = 0.5f; f.initDelay = 0.2f; f.activateInterval = 1f; f.totemRadius = 8f; });
        // Called on the component added just above, once its fields are set.
        totem.GetComponent<FireTotem>().SetOwner(owner);
        return totem;
    }

    public static GameObject DragonFirePrefab()
    {
        GameObject fire = new GameObject("DragonFire") { layer = LayerMask.NameToLayer("Ignore Raycast") };
        Add<ParticleSystem>(fire, p => { p.startSpeed = 10f; p.startLifetime = 1.5f; });
        Add<SphereCollider>(fire, c => { c.isTrigger = true; c.radius = 0.4f; });
        Add<AudioSource>(fire);
        GameObject blast = Child(fire, "Blast", Vector3.zero);
        // The blast child starts inactive before its ParticleSystem is given to DragonFire.
        blast.SetActive(false);
        Add<DragonFire>(fire, d => { d.blastEffect = Add<ParticleSystem>(blast); d.collideOffset = 0.2f; d.destroyDelay = 0.3f; d.hitDamage = 20; });
        return Engine.Prefab(fire);
    }

    public static GameObject Dragon(Vector3 position)
    {
        var controller = Controller("Dragon").AddTrigger("IsAttacking", "Attack", "Idle").AddState("Attack", 0.8f, "Idle", ("DragonBreath", 0.2f));
        GameObject dragon = Unit("Dragon", position, 0f, controller, "Monster");
        // Reads the Rigidbody that Unit must provide, so the dragon does not move under physics.
        dragon.GetComponent<Rigidbody>().isKinematic = true;
        Add<Dragon>(dragon, d => { d.dragonAttackSound = Clip("Breath"); d.dragonFire = DragonFirePrefab(); d.shootPoint = Child(dragon, "Mouth", new Vector3(0f, 1f, 1f)).transform; });
        // The trigger radii are 12 to spot, 8 to attack and 3 to detect its owner.
        Trigger<DragonSpot>(dragon, "Spot", 12f);
        Trigger<DragonDetectAttack>(dragon, "DetectAttack", 8f);
        Trigger<DragonDetectOwner>(dragon, "DetectOwner", 3f);
        return dragon;
    }
}
