/*
 * Drives one ogre character's attacks across the network. SetAttack picks an animation trigger for
 * the active form. Each hit method plays its sound on every instance, then, on the local player
 * only, scans a cone in front and sends the server one Command per target found. The server checks
 * the damage value, applies it, and broadcasts a hit sound by RPC. Targets travel as GameObject
 * names and are looked up with GameObject.Find at each end, so the first object found with that
 * name is the one hit.
 */
using UnityEngine;
using UnityEngine.Networking;

public class OrgeAttack : NetworkBehaviour
{
    public AudioClip orgeAttackSound;
    /// <summary>
    /// Base melee damage, and one of the three values IsOrgeAttackDamage accepts.
    /// </summary>
    public int attackDamage;
    public float attackRadius;
    /// <summary>
    /// Full cone width in degrees. The checks compare against half of it, so 90 allows targets up
    /// to 45 degrees either side of forward.
    /// </summary>
    public float attackAngle;
    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    PlayerEffect playerEffect;
    OrgeAvatar orgeAvatar;
    OrgeSlinger orgeSlinger;
    OrgeMidget orgeMidget;

    /// <summary>
    /// Caches sibling components that every other method here uses without null checks.
    /// </summary>
    public override void PreStartClient ()
    {
        audioSource = GetComponent <AudioSource> ();
        networkAnimator = GetComponent <NetworkAnimator> ();
        playerEffect = GetComponent <PlayerEffect> ();
        orgeAvatar = GetComponent <OrgeAvatar> ();
        orgeSlinger = GetComponent <OrgeSlinger> ();
        orgeMidget = GetComponent <OrgeMidget> ();
    }

    /// <summary>
    /// The order decides which form wins: avatar over slinger over midget, with the plain attack as
    /// the fallback.
    /// </summary>
    void Animating ()
    {
        if (orgeAvatar.CheckAvatar ()) {
            networkAnimator.SetTrigger ("IsClobbering");
        } else if (orgeSlinger.CheckSlinger ()) {
            networkAnimator.SetTrigger ("IsSlinging");
        } else if (orgeMidget.CheckMidget ()) {
            networkAnimator.SetTrigger ("IsHitting");
        } else {
            networkAnimator.SetTrigger ("IsAttacking");
        }
    }

    /// <summary>
    /// Plain melee hit: base radius, base damage and the plain sound.
    /// </summary>
    void OrgeHit ()
    {
        // Clears the trigger so a pending one does not start a second swing.
        networkAnimator.animator.ResetTrigger ("IsAttacking");
        if (playerEffect.CheckDead ()) {
            return;
        }
        audioSource.clip = orgeAttackSound;
        audioSource.Play ();
        // Sound plays on every instance, but only the owning client scans and sends Commands, so
        // each hit reaches the server once.
        if (!isLocalPlayer) {
            return;
        }
        Collider[] colliders = Physics.OverlapSphere (transform.position, attackRadius);
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders [i].gameObject != gameObject) {
                Vector3 direction = colliders [i].transform.position - transform.position;
                // Vector3.Angle gives 0 to 180 whatever the side, and direction keeps its height
                // difference. With attackAngle 120, a target 70 degrees off forward fails 70 < 60
                // and is skipped.
                if (Vector3.Angle (transform.forward, direction) < attackAngle / 2) {
                    // Players go to the damage Command, and Monster-tagged objects go to the
                    // summon check, which removes them instead of damaging them.
                    if (colliders [i].CompareTag ("Player")) {
                        CmdOrgeAtk (colliders [i].name, attackDamage);
                    } else if (colliders [i].CompareTag ("Monster")) {
                        CmdCheckSummons (colliders [i].name, attackDamage);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Avatar swing: it uses the avatar's radius and damage but keeps the base attackAngle.
    /// </summary>
    void OrgePowerHit ()
    {
        networkAnimator.animator.ResetTrigger ("IsClobbering");
        if (playerEffect.CheckDead ()) {
            return;
        }
        audioSource.clip = orgeAvatar.GetOrgeClobberSound ();
        audioSource.Play ();
        if (!isLocalPlayer) {
            return;
        }
        Collider[] colliders = Physics.OverlapSphere (transform.position, orgeAvatar.GetAvatarAttackRadius ());
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders [i].gameObject != gameObject) {
                Vector3 direction = colliders [i].transform.position - transform.position;
                if (Vector3.Angle (transform.forward, direction) < attackAngle / 2) {
                    if (colliders [i].CompareTag ("Player")) {
                        CmdOrgeAtk (colliders [i].name, orgeAvatar.GetAvatarAttackDamage ());
                    } else if (colliders [i].CompareTag ("Monster")) {
                        CmdCheckSummons (colliders [i].name, orgeAvatar.GetAvatarAttackDamage ());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Midget swing: it uses the base radius with the midget's damage.
    /// </summary>
    void OrgeTinyHit ()
    {
        networkAnimator.animator.ResetTrigger ("IsHitting");
        if (playerEffect.CheckDead ()) {
            return;
        }
        audioSource.clip = orgeMidget.GetOrgeHitSound ();
        audioSource.Play ();
        if (!isLocalPlayer) {
            return;
        }
        Collider[] colliders = Physics.OverlapSphere (transform.position, attackRadius);
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders [i].gameObject != gameObject) {
                Vector3 direction = colliders [i].transform.position - transform.position;
                if (Vector3.Angle (transform.forward, direction) < attackAngle / 2) {
                    if (colliders [i].CompareTag ("Player")) {
                        CmdOrgeAtk (colliders [i].name, orgeMidget.GetMidgetAttackDamage ());
                    } else if (colliders [i].CompareTag ("Monster")) {
                        CmdCheckSummons (colliders [i].name, orgeMidget.GetMidgetAttackDamage ());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Server-side. The first matching component type wins. Only BearGuard looks at damage: the
    /// avatar damage value passes 2 and anything else passes 1, so if attackDamage equals
    /// avatarAttackDamage a plain hit also passes 2.
    /// </summary>
    [Command]
    void CmdCheckSummons (string name, int damage)
    {
        GameObject target = GameObject.Find (name);
        if (target == null) {
            return;
        }
        if (target.GetComponent <QuakeTotem> () != null) {
            target.GetComponent <QuakeTotem> ().SetExpired ();
        } else if (target.GetComponent <FireTotem> () != null) {
            target.GetComponent <FireTotem> ().SetExpired ();
        } else if (target.GetComponent <ShockTotem> () != null) {
            target.GetComponent <ShockTotem> ().SetExpired ();
        } else if (target.GetComponent <JokerDuplication> () != null) {
            target.GetComponent <JokerDuplication> ().SetExpired ();
        } else if (target.GetComponent <PlantGuard> () != null) {
            target.GetComponent <PlantGuard> ().SetExpired (1);
        } else if (target.GetComponent <WolfGuard> () != null) {
            target.GetComponent <WolfGuard> ().SetExpired (1);
        } else if (target.GetComponent <BearGuard> () != null) {
            target.GetComponent <BearGuard> ().SetExpired (damage != orgeAvatar.GetAvatarAttackDamage () ? 1 : 2);
        }
    }

    /// <summary>
    /// Hides the held sling model while the throw plays.
    /// </summary>
    void OrgeSlingBegin ()
    {
        orgeSlinger.SetSlingVisible (false);
    }

    /// <summary>
    /// Every instance plays the sound, and only the owner asks the server to spawn, so one
    /// projectile is made per throw.
    /// </summary>
    void OrgeSling ()
    {
        networkAnimator.animator.ResetTrigger ("IsSlinging");
        audioSource.clip = orgeSlinger.GetOrgeSlingSound ();
        audioSource.Play ();
        if (isLocalPlayer) {
            CmdOrgeSling ();
        }
    }

    /// <summary>
    /// Shows the held sling again once the throw is over.
    /// </summary>
    void OrgeSlingEnd ()
    {
        orgeSlinger.SetSlingVisible (true);
    }

    /// <summary>
    /// Server-side. It spawns the projectile at the shoot point, records the thrower's name as
    /// owner, and sets velocity to force times the shoot point's forward before spawning it to
    /// clients.
    /// </summary>
    [Command]
    void CmdOrgeSling ()
    {
        GameObject sling = Instantiate (orgeSlinger.GetSlingInstance (), orgeSlinger.GetShootPoint ().position, orgeSlinger.GetShootPoint ().rotation) as GameObject;
        sling.GetComponent <Sling> ().SetOwner (transform.name);
        Rigidbody slingRigidbody = sling.GetComponent <Rigidbody> ();
        slingRigidbody.velocity = orgeSlinger.GetSlingAttackForce () * orgeSlinger.GetShootPoint ().forward;
        NetworkServer.Spawn (sling);
    }

    /// <summary>
    /// A false input does nothing, so the controller can call this every frame.
    /// </summary>
    public void SetAttack (bool isAttacking)
    {
        if (isAttacking) {
            Animating ();
        }
    }

    [Command]
    void CmdOrgeAtk (string name, int damage)
    {
        // Any damage value other than the three configured ones is dropped before any lookup.
        if (!IsOrgeAttackDamage (damage)) {
            return;
        }
        GameObject target = GameObject.Find (name);
        if (target == null) {
            return;
        }
        GargoyleCure gargoyleCure = target.GetComponent <GargoyleCure> ();
        AIGargoyleCure aiGargoyleCure = target.GetComponent <AIGargoyleCure> ();
        // && binds tighter than ||, so a target is skipped if either of its cure components
        // reports an active cure. No damage is dealt and no hit sound is sent.
        if (gargoyleCure != null && gargoyleCure.CheckCure () || aiGargoyleCure != null && aiGargoyleCure.CheckCure ()) {
            return;
        }
        PlayerHealth playerHealth = target.GetComponent <PlayerHealth> ();
        AIHealth aiHealth = target.GetComponent <AIHealth> ();
        int atkDamage = damage;
        // An evolve component, player or AI version, may replace the damage before it is applied.
        GargoyleEvolve gargoyleEvolve = target.GetComponent <GargoyleEvolve> ();
        AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent <AIGargoyleEvolve> ();
        if (gargoyleEvolve != null) {
            atkDamage = gargoyleEvolve.CheckGetEvolveDamage (true, damage);
        } else if (aiGargoyleEvolve != null) {
            atkDamage = aiGargoyleEvolve.CheckGetEvolveDamage (true, damage);
        }
        // A kill is credited only when TakeDamage returns true, and player health is tried before
        // AI health.
        if (playerHealth != null && playerHealth.TakeDamage (atkDamage)) {
            GetComponent <PlayerScore> ().AddKill ();
        } else if (aiHealth != null && aiHealth.TakeDamage (atkDamage)) {
            GetComponent <PlayerScore> ().AddKill ();
        }
        // This is sent whenever the target was found and not cured, even if it had no health
        // component.
        RpcOrgeAtk (name);
    }

    /// <summary>
    /// With attackDamage 10, avatar 25 and midget 5, a value of 10 passes and 12 fails.
    /// </summary>
    bool IsOrgeAttackDamage (int damage)
    {
        return damage == attackDamage || damage == orgeAvatar.GetAvatarAttackDamage () || damage == orgeMidget.GetMidgetAttackDamage ();
    }

    /// <summary>
    /// Runs on every client and plays the target's hit sound through whichever health component it
    /// has.
    /// </summary>
    [ClientRpc]
    void RpcOrgeAtk (string name)
    {
        GameObject target = GameObject.Find (name);
        if (target == null) {
            return;
        }
        PlayerHealth playerHealth = target.GetComponent <PlayerHealth> ();
        AIHealth aiHealth = target.GetComponent <AIHealth> ();
        if (playerHealth != null) {
            playerHealth.PlayHitSound ();
        } else if (aiHealth != null) {
            aiHealth.PlayHitSound ();
        }
    }

    /// <summary>
    /// The midget form also gets the base radius here, matching OrgeTinyHit.
    /// </summary>
    public float GetAttackRadius ()
    {
        return orgeAvatar.CheckAvatar () ? orgeAvatar.GetAvatarAttackRadius () : attackRadius;
    }

    /// <summary>
    /// Uses the same cone test as the hit methods, without damage, and returns at the first Player
    /// or Monster. The controller uses it to decide whether a release counts as an attack.
    /// </summary>
    public bool CheckTargetAttack ()
    {
        Collider[] colliders = Physics.OverlapSphere (transform.position, orgeAvatar.CheckAvatar () ? orgeAvatar.GetAvatarAttackRadius () : attackRadius);
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders [i].gameObject != gameObject) {
                Vector3 direction = colliders [i].transform.position - transform.position;
                if (Vector3.Angle (transform.forward, direction) < attackAngle / 2) {
                    if (colliders [i].CompareTag ("Player") || colliders [i].CompareTag ("Monster")) {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
