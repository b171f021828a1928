// The host's part, as the Unity editor and scene would do it: builds one small arena in code (a
// ground, the camera, the skill cooldown icon, the local player Archer and an AI Joker), drives the
// mouse, steps frames and prints what happens.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class Arena
{
    /// <summary>
    /// Adds a component of type T to go and runs the optional setup on it before returning it, so
    /// callers can set fields inline. A null setup leaves the component as added.
    /// </summary>
    public static T Add<T>(GameObject go, Action<T> setup = null) where T : Component, new()
    {
        T component = go.AddComponent<T>();
        setup?.Invoke(component);
        return component;
    }

    /// <summary>
    /// The child sits at localPosition relative to the parent and is turned yaw degrees about the
    /// vertical axis. For example, the archer's left shoot point uses yaw -20, so its forward
    /// (sin(-20°), 0, cos(-20°)) ≈ (-0.34, 0, 0.94) leans toward negative x.
    /// </summary>
    public static GameObject Child(GameObject parent, string name, Vector3 localPosition, float yaw = 0f)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = localPosition;
        child.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        return child;
    }

    /// <summary>A particle effect on a child object; looks only, unless the caller plays it.</summary>
    public static ParticleSystem Effect(GameObject parent, string name, float lifetime = 1f)
    {
        // The effect sits 1 unit above the parent's pivot, the same height as the shoot points,
        // and each particle lives lifetime seconds, 1 by default.
        return Add<ParticleSystem>(Child(parent, name, new Vector3(0f, 1f, 0f)), p => { p.playOnAwake = false; p.startLifetime = lifetime; });
    }

    /// <summary>A sensing sphere on a child object, out of raycasts like Unity's Ignore Raycast layer.</summary>
    public static T Trigger<T>(GameObject parent, string name, float radius) where T : Component, new()
    {
        // The layer is set on the child before its collider is added, so the sensing sphere never
        // stops a raycast that uses the default mask.
        GameObject child = Child(parent, name, Vector3.zero);
        child.layer = LayerMask.NameToLayer("Ignore Raycast");
        Add<SphereCollider>(child, c => { c.isTrigger = true; c.radius = radius; });
        // T goes on the same child as the trigger sphere, so it receives that sphere's trigger
        // contacts rather than the body's.
        return Add<T>(child);
    }

    /// <summary>
    /// Three effects, as many as the skillMaxSlot of 3 that PlayerParts and AIParts set beside
    /// them.
    /// </summary>
    public static ParticleSystem[] Circles(GameObject parent) =>
        new[] { Effect(parent, "ArcaneCircle0"), Effect(parent, "ArcaneCircle1"), Effect(parent, "ArcaneCircle2") };

    /// <summary>An animator controller with Idle and Move on the IsMoving bool.</summary>
    public static RuntimeAnimatorController Controller(string name) =>
        new RuntimeAnimatorController(name).AddBool("IsMoving", true, "Move", "Idle").AddBool("IsMoving", false, "Idle", "Move");

    /// <summary>A body as the characters' prefabs have it: Player tag, capsule, rigidbody, sound and a networked animator.</summary>
    public static GameObject Unit(string name, Vector3 position, float yaw, RuntimeAnimatorController controller, string tag = "Player")
    {
        // The tag defaults to Player. DuplicationPrefab passes Monster, which the spot scripts
        // handle differently from players.
        GameObject go = new GameObject(name) { tag = tag };
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        // The capsule centre is lifted 1 unit, so the body stands above its pivot, level with the
        // shoot points at height 1.
        Add<CapsuleCollider>(go, c => c.center = new Vector3(0f, 1f, 0f));
        // With gravity off and drag at 8, a push on the body fades quickly, and nothing pulls
        // units down.
        Add<Rigidbody>(go, r => { r.useGravity = false; r.drag = 8f; });
        Add<AudioSource>(go);
        Add<Animator>(go, a => a.runtimeAnimatorController = controller);
        // The skill scripts fire their triggers through this component and read its animator, so
        // every unit needs both.
        Add<NetworkAnimator>(go);
        return go;
    }

    public static GameObject Ground()
    {
        // The box is 80 by 1 by 80 and centred 0.5 below the origin, so its top face lies at y 0,
        // where the units stand.
        GameObject ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
        Add<BoxCollider>(ground, b => { b.size = new Vector3(80f, 1f, 80f); b.center = new Vector3(0f, -0.5f, 0f); });
        return ground;
    }

    /// <summary>The scene's camera and cooldown icon, as PlayerSetup and PlayerSkill find them by name.</summary>
    public static void CameraAndUI()
    {
        // The camera starts 20 units above the origin. Camera and follow script are both added
        // disabled.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0f, 20f, 0f);
        Add<Camera>(camera, c => c.enabled = false);
        Add<CameraFollow>(camera, c => c.enabled = false);
        GameObject icon = new GameObject("SkillCoolDownImage");
        Add<Image>(icon);
        Add<RectTransform>(icon);
    }

    /// <summary>An arrow prefab: a small solid ball flying straight.</summary>
    public static GameObject ArrowPrefab(int damage, string name = "Arrow")
    {
        // A solid sphere of radius 0.15 with gravity off, so the velocity set at the shoot moment
        // carries it straight.
        GameObject arrow = new GameObject(name);
        Add<SphereCollider>(arrow, c => c.radius = 0.15f);
        Add<Rigidbody>(arrow, r => r.useGravity = false);
        Add<Arrow>(arrow, a => { a.hitDamage = damage; a.lifeTime = 2f; a.gravityDelay = 5f; });
        // The returned object is the template that the attack scripts later pass to Instantiate.
        return Engine.Prefab(arrow);
    }

    public static GameObject VenomousArrowPrefab()
    {
        GameObject arrow = new GameObject("VenomousArrow");
        Add<SphereCollider>(arrow, c => c.radius = 0.15f);
        Add<Rigidbody>(arrow, r => r.useGravity = false);
        Add<VenomousArrow>(arrow, a => { a.lifeTime = 2f; a.venomousDuration = 5f; a.triggerDistance = 1f; a.triggerDamage = 4; });
        return Engine.Prefab(arrow);
    }

    public static GameObject BounceBallPrefab(int damage)
    {
        // On the Ignore Raycast layer, flying balls let default-mask rays through. The aim check
        // and skill checks therefore see the target, not the ball in front of it.
        GameObject ball = new GameObject("BounceBall") { layer = LayerMask.NameToLayer("Ignore Raycast") };
        Add<ParticleSystem>(ball, p => { p.startSpeed = 12f; p.startLifetime = 1.2f; });
        // A trigger, not a solid collider, so balls overlap bodies instead of bouncing off them
        // physically.
        Add<SphereCollider>(ball, c => { c.isTrigger = true; c.radius = 0.3f; });
        Add<AudioSource>(ball);
        Add<BounceBall>(ball, b => { b.hitDamage = damage; b.collideOffset = 0.2f; b.destroyDelay = 0.3f; b.syncInterval = 0.2f; });
        return Engine.Prefab(ball);
    }

    public static GameObject BallBombingPrefab(int damage)
    {
        GameObject ball = new GameObject("BallBombing");
        Add<ParticleSystem>(ball, p => { p.startSpeed = 15f; p.startLifetime = 2f; p.duration = 0.1f; p.collision = true; });
        Add<AudioSource>(ball);
        Add<BallBombing>(ball, b => { b.hitDamage = damage; b.destroyDelay = 0.5f; b.bombingRadius = 2f; });
        return Engine.Prefab(ball);
    }

    public static GameObject CoinPrefab()
    {
        GameObject coin = new GameObject("Coin");
        // A trigger sphere of radius 0.5. Spot scripts such as AIAlchemistSpot recognise it by its
        // Coin component.
        Add<SphereCollider>(coin, c => { c.isTrigger = true; c.radius = 0.5f; });
        Add<Coin>(coin);
        return Engine.Prefab(coin);
    }

    /// <summary>The player bookkeeping every player character carries (the local one also gets PlayerSetup).</summary>
    public static void PlayerParts(GameObject go, float moveSpeed = 5f)
    {
        // Every call builds its own circles, coin prefab and effects, so two players never share
        // these objects.
        Add<PlayerSkill>(go, s => { s.arcaneCircleEffects = Circles(go); s.skillMaxSlot = 3; s.skillCoolDownSmoothTime = 0.1f; s.skillCoolDownRange = 100f; s.skillCoolDownAlphaThreshold = 0.9f; s.skillChangeSound = new AudioClip("SkillChange"); });
        // coinObj and coinObjNum are parallel arrays, one entry each here: the coin prefab and
        // 1000.
        Add<PlayerScore>(go, s => { s.coinObj = new[] { CoinPrefab() }; s.coinObjNum = new[] { 1000 }; s.addKillEffect = Effect(go, "AddKillEffect"); s.addCoinSound = new AudioClip("AddCoin"); });
        Add<PlayerHealth>(go, h => { h.maxHealth = 100; h.hitSound = new AudioClip("Hit"); });
        Add<PlayerEffect>(go);
        Add<PlayerMotion>(go, m => m.moveSpeed = moveSpeed);
    }

    /// <summary>The AI bookkeeping every computer-controlled character carries.</summary>
    public static void AIParts(GameObject go, string name, float speed = 3f)
    {
        // The agent stops 0.5 units short of its destination. AIMotion flees within 6 units.
        Add<NavMeshAgent>(go, a => { a.speed = speed; a.stoppingDistance = 0.5f; });
        Add<AIMotion>(go, m => m.fleeDistance = 6f);
        Add<AIEffect>(go);
        Add<AIHealth>(go, h => { h.maxHealth = 100; h.hitSound = new AudioClip("Hit"); });
        Add<AIScore>(go);
        Add<AISetup>(go, s => { s.aiName = name; s.aiColor = new Color(1f, 0.2f, 0.2f); });
        Add<AISkill>(go, s => { s.arcaneCircleEffects = Circles(go); s.skillMaxSlot = 3; });
    }

    /// <summary>The archers' animator: attack and the three skills, each with its animation event.</summary>
    public static RuntimeAnimatorController ArcherAnimator() => Controller("Archer")
        .AddTrigger("IsAttacking", "Attack", "Idle", "Move").AddState("Attack", 0.5f, "Idle", ("Shoot", 0.2f))
        .AddTrigger("IsMultiAttacking", "MultiAttack", "Idle", "Move").AddState("MultiAttack", 0.5f, "Idle", ("MultiShoot", 0.2f))
        .AddTrigger("IsDeadAiming", "DeadAim", "Idle", "Move").AddState("DeadAim", 0.6f, "Idle", ("DeadAim", 0.3f))
        .AddTrigger("IsVenomousAttacking", "VenomousAttack", "Idle", "Move").AddState("VenomousAttack", 0.5f, "Idle", ("VenomousShoot", 0.2f));

    /// <summary>The jokers' animator: bounce attack, duplicate and bombing, each with its animation event.</summary>
    public static RuntimeAnimatorController JokerAnimator() => Controller("Joker")
        .AddTrigger("IsAttacking", "Attack", "Idle", "Move").AddState("Attack", 0.6f, "Idle", ("BounceAttack", 0.3f))
        .AddTrigger("IsDuplicating", "Duplicate", "Idle", "Move").AddState("Duplicate", 0.5f, "Idle", ("Duplicate", 0.3f))
        .AddTrigger("IsBombing", "Bombing", "Idle", "Move").AddState("Bombing", 0.6f, "Idle", ("CastBombing", 0.3f));

    /// <summary>The local player's Archer: tap a unit to shoot, hold to move, drag from self to cast the slot's skill.</summary>
    public static GameObject Archer(Vector3 position, float yaw)
    {
        // PlayerSetup is added before PlayerParts and the archer scripts, so it is the first
        // component attached after the body's own parts.
        GameObject archer = Unit("Archer", position, yaw, ArcherAnimator());
        Add<PlayerSetup>(archer);
        PlayerParts(archer);
        // A single forward shoot point, 0.9 ahead at height 1. It is shared by the plain attack,
        // the centre of the multi attack and the venomous attack.
        GameObject shootPoint = Child(archer, "ShootPoint", new Vector3(0f, 1f, 0.9f));
        // One arrow prefab with damage 20 serves both the plain and the multi attack.
        GameObject arrow = ArrowPrefab(20);
        var sound = new AudioClip("ArcherAttack");
        Add<ArcherController>(archer, c => { c.dirGuideParticleSystem = Effect(archer, "DirGuide"); c.rayLength = 100f; c.targetTouchRadius = 1.5f; c.preSkillWithinRadius = 1f; c.preSkillDragLength = 2f; c.multiAttackInterval = 3f; c.deadAimInterval = 3f; c.venomousAttackInterval = 3f; });
        Add<ArcherAttack>(archer, a => { a.archerAttackSound = sound; a.arrowInstance = arrow; a.shootPoint = shootPoint.transform; a.attackForce = 20f; });
        // Three points fan out at -20, 0 and +20 degrees, 0.6 to each side, with the middle one
        // reused from the plain attack.
        Add<ArcherMultiAttack>(archer, a => { a.archerAttackSound = sound; a.arrowInstance = arrow; a.multiAttackForce = 20f; a.shootPoints = new[] { Child(archer, "ShootPointLeft", new Vector3(-0.6f, 1f, 0.9f), -20f).transform, shootPoint.transform, Child(archer, "ShootPointRight", new Vector3(0.6f, 1f, 0.9f), 20f).transform }; });
        Add<ArcherDeadAim>(archer, a => { a.archerDeadAimSound = new AudioClip("DeadAim"); a.deadAimEffect = Effect(archer, "DeadAimEffect"); a.deadAimRange = 30f; a.deadAimDamage = 40; });
        Add<ArcherVenomousAttack>(archer, a => { a.archerAttackSound = sound; a.venomousArrowInstance = VenomousArrowPrefab(); a.shootPoint = shootPoint.transform; a.venomousAttackForce = 20f; });
        return archer;
    }

    /// <summary>The AI Joker: spots, aims and throws bounce balls, flees from players close by and casts its slot's skill.</summary>
    public static GameObject AIJoker(Vector3 position, float yaw)
    {
        GameObject joker = Unit("AIJoker", position, yaw, JokerAnimator());
        AIParts(joker, "AIJoker");
        // The joker's shoot point has the same offset as the archer's.
        GameObject shootPoint = Child(joker, "ShootPoint", new Vector3(0f, 1f, 0.9f));
        // One ball prefab with damage 8 is used both by the joker's attack and by its duplicate,
        // so copies throw the same balls.
        GameObject ball = BounceBallPrefab(8);
        Add<AIJokerAttack>(joker, a => { a.jokerAttackSound = new AudioClip("JokerAttack"); a.bounceBall = ball; a.shootPoint = shootPoint.transform; a.aimCheckRange = 20f; a.aimCheckInterval = 0.2f; a.aimOffset = 0.8f; a.monsterSpotProbability = 3; });
        Add<AIJokerDuplicate>(joker, d => { d.duplicateSound = new AudioClip("Duplicate"); d.duplicateInstance = DuplicationPrefab(ball); d.connectDistance = 6f; d.checkSkillInterval = 0.5f; d.duplicateInterval = 8f; d.castSkillProbability = 5; });
        Add<AIJokerTeleport>(joker, t => { t.jokerTeleportSound = new AudioClip("Teleport"); t.teleportEffectInstance = TeleportEffectPrefab(); t.collideOffset = 1f; t.rayHeight = 1f; t.teleportEffectHeight = 0.1f; t.checkSkillInterval = 0.5f; t.teleportMaxDistance = 6f; t.teleportInterval = 5f; t.castSkillProbability = 5; });
        Add<AIJokerBombing>(joker, b => { b.bombingSound = new AudioClip("Bombing"); b.bombingInstance = BallBombingPrefab(15); b.bombingHeight = 8f; b.checkSkillInterval = 0.5f; b.bombingMaxDistance = 12f; b.bombingInterval = 6f; b.castSkillProbability = 5; b.predictBombingProbability = 0; b.predictBombingMinOffset = 2; b.predictBombingMaxOffset = 5; });
        // The three sensing spheres are nested by radius: 12 to spot, 9 to attack, 2.5 to flee. A
        // player walking in enters them in that order.
        Trigger<AIJokerSpot>(joker, "Spot", 12f);
        Trigger<AIJokerDetectAttack>(joker, "DetectAttack", 9f);
        Trigger<AIJokerDetectFlee>(joker, "DetectFlee", 2.5f);
        return joker;
    }

    /// <summary>The joker's copy: a Monster that turns and throws bounce balls for its owner.</summary>
    public static GameObject DuplicationPrefab(GameObject ball)
    {
        // The copy's controller has only the attack state besides idle and move, matching its one
        // BounceAttack event.
        var controller = Controller("Joker").AddTrigger("IsAttacking", "Attack", "Idle", "Move").AddState("Attack", 0.6f, "Idle", ("BounceAttack", 0.3f));
        // Tagged Monster, and placed at the origin until an instance is spawned elsewhere.
        GameObject copy = Unit("JokerDuplication", Vector3.zero, 0f, controller, "Monster");
        // Kinematic, so collisions and pushes never move the copy.
        copy.GetComponent<Rigidbody>().isKinematic = true;
        Add<JokerDuplication>(copy, d => { d.bounceBall = ball; d.shootPoint = Child(copy, "ShootPoint", new Vector3(0f, 1f, 0.9f)).transform; d.jokerAttackSound = new AudioClip("JokerAttack"); d.duplicationExpiredSound = new AudioClip("Expired"); d.arcaneCircleEffect = Effect(copy, "ArcaneCircle"); d.lifeTime = 10f; d.destroyDelay = 0.5f; });
        return Engine.Prefab(copy);
    }

    public static GameObject TeleportEffectPrefab()
    {
        GameObject effect = new GameObject("TeleportEffect");
        Add<ParticleSystem>(effect, p => p.startLifetime = 0.5f);
        return Engine.Prefab(effect);
    }
}

public static class Program
{
    public static void Main()
    {
        // The engine is reset with seed 7 before anything is built.
        Engine.Reset(seed: 7);
        Arena.Ground();
        Arena.CameraAndUI();
        GameObject archer = Arena.Archer(Vector3.zero, 0f);
        // Name and colour are given to PlayerSetup before the archer becomes the local player.
        archer.GetComponent<PlayerSetup>().AddPrePlayerNameAndColor("Archer", new Color(0.2f, 0.6f, 1f));
        Engine.LocalPlayer = archer;
        // Fourteen units ahead along z with yaw 180. Its forward is then (0, 0, -1), facing the
        // archer at the origin.
        GameObject joker = Arena.AIJoker(new Vector3(0f, 0f, 14f), 180f);
        // seen holds every object already reported; HashSet.Add returns false for repeats, so each
        // object is printed once.
        var seen = new HashSet<GameObject>();
        // said keeps the last printed value of each state line.
        var said = new Dictionary<string, string>();

        void Report()
        {
            // The filter adds to seen while the foreach pulls items, so objects are reported in
            // the order the engine lists them. An object that appears later is reported on the
            // first Report after it exists.
            foreach (GameObject go in Engine.Objects.Where(o => seen.Add(o)))
            {
                // Instantiate names copies with a "(Clone)" suffix. Arrows and bounce balls get
                // their own wording, and other clones such as VenomousArrow(Clone) fall to the
                // generic line.
                if (go.name == "Arrow(Clone)")
                    Console.WriteLine($"{Time.time,5:0.00}s  Archer shoots an arrow");
                else if (go.name == "BounceBall(Clone)")
                    Console.WriteLine($"{Time.time,5:0.00}s  A bounce ball flies at the archer");
                else if (go.name.Contains("(Clone)") || go.name.Contains("JokerDuplication"))
                    Console.WriteLine($"{Time.time,5:0.00}s  {go.name} appears");
            }
            // Health scale times 100 gives the percentage, e.g. 0.8 prints "80%". The joker's
            // health shows "dead" once CheckDead is true, otherwise its raw health field.
            var state = new Dictionary<string, string>
            {
                ["Archer health"] = $"{archer.GetComponent<PlayerHealth>().GetHealthScale() * 100f:0}%",
                ["AI Joker health"] = joker.GetComponent<AIHealth>().CheckDead() ? "dead" : Engine.Inspect<int>(joker.GetComponent<AIHealth>(), "health").ToString(),
                ["Archer kills"] = archer.GetComponent<PlayerScore>().GetKill().ToString(),
                ["AI Joker kills"] = Engine.Inspect<int>(joker.GetComponent<AIScore>(), "kill").ToString(),
            };
            // A line prints only when its key was never printed or its value changed. The first
            // Report therefore prints all four lines, and later ones print only changes.
            foreach (var line in state.Where(s => !said.TryGetValue(s.Key, out string v) || v != s.Value))
            {
                said[line.Key] = line.Value;
                Console.WriteLine($"{Time.time,5:0.00}s  {line.Key}: {line.Value}");
            }
        }

        // Steps the engine count frames and reports after every step, so events are stamped with
        // the frame time they happened in.
        void Frames(int count)
        {
            for (int f = 0; f < count; f++)
            {
                Engine.Step();
                Report();
            }
        }

        // One frame before any input prints the starting state.
        Frames(1);
        // Hold the mouse ahead of the archer: it walks toward the joker.
        Input.SetMouse(new Vector3(0f, 6f, 0f), true);
        // Twenty-five frames with the button held.
        Frames(25);
        Input.SetMouse(new Vector3(0f, 6f, 0f), false);
        // One more frame, so the release is seen before the position is printed.
        Frames(1);
        Console.WriteLine($"{Time.time,5:0.00}s  Archer walked to z = {archer.transform.position.z:0.0}");
        // Tap the joker to shoot, again and again, while it fights back.
        for (int i = 0; i < 14 && !joker.GetComponent<AIHealth>().CheckDead(); i++)
        {
            // The pixel is the joker's x and z offset from the archer. For example, archer at z 5
            // and joker at z 14 give pixel (0, 9, 0).
            Vector3 pixel = new Vector3(joker.transform.position.x - archer.transform.position.x, joker.transform.position.z - archer.transform.position.z, 0f);
            // Pressed for 2 frames and then released, so each press is a short tap rather than a
            // hold. Thirty frames follow before the next tap.
            Input.SetMouse(pixel, true);
            Frames(2);
            Input.SetMouse(pixel, false);
            Frames(30);
        }
        // Sixty extra frames let projectiles still in flight land and their results print.
        Frames(60);
        // Errors collected by the engine during the run are printed last.
        foreach (Exception error in Engine.Errors)
            Console.WriteLine("error: " + error);
    }
}
