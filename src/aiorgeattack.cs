/*
 * Drives the AI orge's combat on the server. Each frame, Update keeps the navigation agent in step
 * with the behaviour and drops the target back to Patrol when it dies, disappears, becomes an
 * ignored summon or cloaks. Spot triggers call SetSpot to take a target and switch to Attack.
 * Attack triggers call SetAttack or SetRangeAttack, which start the CheckLock poll and fire the
 * trigger of the current form. The animation events that follow run on every peer: they play
 * sounds there, while only the server applies cone damage, expires summons or spawns slings.
 * playerSpot and its cached effect and cloak components are the shared state, and SetSpot replaces
 * them together.
 */
using UnityEngine; 
using UnityEngine.Networking; 
 
/// <summary>
/// Server-side attack loop for the AI orge. It chases the spot in Attack, hits with the attack of
/// its current form, throws slings at range while in the slinger form, and hands player spots to
/// the form of its slot: avatar, slinger or midget.
/// </summary>
public class AIOrgeAttack : NetworkBehaviour 
{ 
    public AudioClip orgeAttackSound; 
    public int attackDamage; 
    public float attackRadius; 
    /// <summary>
    /// Full width of the hit cone in degrees; OrgeHitDamage compares against half of it, so 120
    /// reaches 60 degrees either side of forward.
    /// </summary>
    public float attackAngle; 
    /// <summary>
    /// Seconds between CheckLock polls.
    /// </summary>
    public float lockCheckInterval; 
    /// <summary>
    /// With 3, Random.Range(0, 10) accepts a monster on rolls 0, 1 and 2, so three tries in ten.
    /// </summary>
    public int monsterSpotProbability; 
 
    private AudioSource audioSource; 
    private NetworkAnimator networkAnimator; 
    private NavMeshAgent navMeshAgent; 
 
    private AIMotion aiMotion; 
    private AIEffect aiEffect; 
    private AISkill aiSkill; 
    private AIOrgeAvatar aiOrgeAvatar; 
    private AIOrgeSlinger aiOrgeSlinger; 
    private AIOrgeMidget aiOrgeMidget; 
 
    /// <summary>
    /// Written only by CheckLock; while true, Update keeps the agent stopped.
    /// </summary>
    private bool isTargetLocked; 
 
    /// <summary>
    /// Current target, player or monster; Update and CheckLock read it, and only SetSpot replaces
    /// it.
    /// </summary>
    private GameObject playerSpot; 
    private PlayerEffect playerSpotEffect; 
    private AIEffect aiSpotEffect; 
    private AssassinCloak assassinCloak; 
    private AIAssassinCloak aiAssassinCloak; 
 
    // Common
 
    public override void PreStartClient() 
    { 
        audioSource = GetComponent<AudioSource>(); 
        networkAnimator = GetComponent<NetworkAnimator>(); 
        navMeshAgent = GetComponent<NavMeshAgent>(); 
 
        aiMotion = GetComponent<AIMotion>(); 
        aiEffect = GetComponent<AIEffect>(); 
        aiSkill = GetComponent<AISkill>(); 
        aiOrgeAvatar = GetComponent<AIOrgeAvatar>(); 
        aiOrgeSlinger = GetComponent<AIOrgeSlinger>(); 
        aiOrgeMidget = GetComponent<AIOrgeMidget>(); 
 
        isTargetLocked = false; 
    } 
 
    [ServerCallback] 
    private void Update() 
    { 
        // Guards against running while no server is active, on top of the ServerCallback
        // attribute.
        if (!NetworkServer.active) 
        { 
            return; 
        } 
 
        // Recomputed each frame from the animator, so the true that SetAttack reports lasts only
        // until the next Update.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack")); 
 
        // The agent stands still while locked in melee range and while casting.
        if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast) 
        { 
            aiMotion.StopNavMeshAgent(); 
        } 
        else 
        { 
            aiMotion.ResumeNavMeshAgent(); 
        } 
 
        // Any lost target drops to Patrol, the only state in which SetSpot accepts a new spot.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee) 
        { 
            return; 
        } 
 
        // Checked in order: own death first, then the target's death, a missing or ignored target,
        // and a cloaked target. Any of these sets Patrol for this frame, and the chase below runs
        // only when none apply.
        if (aiEffect.CheckDead()) 
        { 
            aiMotion.SetAIBehavior(AIBehavior.Patrol); 
        } 
        else if (playerSpotEffect != null && playerSpotEffect.CheckDead()) 
        { 
            aiMotion.SetAIBehavior(AIBehavior.Patrol); 
        } 
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead()) 
        { 
            aiMotion.SetAIBehavior(AIBehavior.Patrol); 
        } 
        else if (playerSpot == null || (playerSpot.CompareTag("Monster") && CheckSummonsIgnore())) 
        { 
            aiMotion.SetAIBehavior(AIBehavior.Patrol); 
        } 
        else if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking())) 
        { 
            aiMotion.SetAIBehavior(AIBehavior.Patrol); 
        } 
        else if (aiMotion.GetAIBehavior() == AIBehavior.Attack) 
        { 
            // The destination is refreshed every frame, so the chase follows a moving target; in
            // Flee the drop checks still run but no destination is set here.
            navMeshAgent.SetDestination(playerSpot.transform.position); 
        } 
    } 
 
    public void SetSpot(GameObject spotGO) 
    { 
        // Targets are taken only while patrolling.
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol) 
        { 
            return; 
        } 
 
        // The spot is stored before the checks below, so a rejected target still becomes
        // playerSpot; components are looked up again only when the object changes.
        if (playerSpot != spotGO) 
        { 
            playerSpot = spotGO; 
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>(); 
            aiSpotEffect = spotGO.GetComponent<AIEffect>(); 
            assassinCloak = spotGO.GetComponent<AssassinCloak>(); 
            aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>(); 
        } 
 
        // A dead target is kept as playerSpot but starts no attack.
        if ((playerSpotEffect != null && playerSpotEffect.CheckDead()) || (aiSpotEffect != null && aiSpotEffect.CheckDead())) 
        { 
            return; 
        } 
 
        // A monster is taken with probability monsterSpotProbability out of 10.
        if (playerSpot.CompareTag("Monster") && (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore())) 
        { 
            return; 
        } 
 
        if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking())) 
        { 
            return; 
        } 
 
        // Attack is set before any form is cast, so the behaviour changes even when the slot
        // matches no form.
        aiMotion.SetAIBehavior(AIBehavior.Attack); 
 
        // Forms are cast only at players, and the skill slot picks which one.
        if (playerSpot.CompareTag("Player")) 
        { 
            // Slot 0 asks the avatar form, 1 the slinger and 2 the midget, which also gets the
            // target; each form's Check method decides whether it casts.
            int skillSlot = aiSkill.GetSkillSlot(); 
            if (skillSlot == 0) 
            { 
                aiOrgeAvatar.CheckCastAvatar(); 
            } 
            else if (skillSlot == 1) 
            { 
                aiOrgeSlinger.CheckCastSlinger(); 
            } 
            else if (skillSlot == 2) 
            { 
                aiOrgeMidget.CheckCastMidget(playerSpot); 
            } 
        } 
    } 
 
    public void SetAttack(GameObject attackGO) 
    { 
        // Only the current spot can start an attack, and only from Idle or a move state.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack || attackGO != playerSpot) 
        { 
            return; 
        } 
 
        // The poll starts at once (delay 0), and IsInvoking keeps a second repeating schedule from
        // stacking.
        if (!IsInvoking("CheckLock")) 
        { 
            InvokeRepeating("CheckLock", 0.0f, lockCheckInterval); 
        } 
 
        // Only Idle or a move state can start a swing, and never while stunned, so a swing already
        // running is not restarted.
        if ((CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move") || CheckCurrentAnimatorState("SlowMove") || CheckCurrentAnimatorState("FastMove")) && !aiEffect.CheckStun()) 
        { 
            // While cramped, the orge keeps its facing and attacks in place.
            if (!aiEffect.CheckCramp()) 
            { 
                transform.rotation = Quaternion.LookRotation(playerSpot.transform.position - transform.position); 
            } 
            Animating(); 
            // Reports the attack before the animator has entered Attack; Update replaces this with
            // the animator's state next frame.
            aiMotion.SetMotionAttack(true); 
        } 
    } 
 
    /// <summary>
    /// Only the slinger form attacks at range; its attack is the sling throw.
    /// </summary>
    public void SetRangeAttack(GameObject attackGO) 
    { 
        // Outside the slinger form a range trigger does nothing; the slinger form routes through
        // the same SetAttack checks.
        if (aiOrgeSlinger.CheckSlingering()) 
        { 
            SetAttack(attackGO); 
        } 
    } 
 
    private void Animating() 
    { 
        // Form precedence is avatar, slinger, midget, then plain attack; the chosen trigger
        // decides which animation event later deals the hit.
        if (aiOrgeAvatar.CheckAvataring()) 
        { 
            networkAnimator.SetTrigger("IsClobbering"); 
        } 
        else if (aiOrgeSlinger.CheckSlingering()) 
        { 
            networkAnimator.SetTrigger("IsSlinging"); 
        } 
        else if (aiOrgeMidget.CheckMidgeting()) 
        { 
            networkAnimator.SetTrigger("IsHitting"); 
        } 
        else 
        { 
            networkAnimator.SetTrigger("IsAttacking"); 
        } 
    } 
 
    private bool CheckCurrentAnimatorState(string name) 
    { 
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name); 
    } 
 
    // Animation events: the sound plays on every peer, damage and slings only on the server
 
    private void OrgeHit() 
    { 
        // Each hit event clears its own trigger so the swing cannot fire again once it ends.
        networkAnimator.animator.ResetTrigger("IsAttacking"); 
        OrgeHitDamage(orgeAttackSound, attackRadius, attackDamage); 
    } 
 
    private void OrgePowerHit() 
    { 
        networkAnimator.animator.ResetTrigger("IsClobbering"); 
        // The avatar's own radius and damage replace the base values.
        OrgeHitDamage(aiOrgeAvatar.GetOrgeClobberSound(), aiOrgeAvatar.GetAvatarAttackRadius(), aiOrgeAvatar.GetAvatarAttackDamage()); 
    } 
 
    private void OrgeTinyHit() 
    { 
        networkAnimator.animator.ResetTrigger("IsHitting"); 
        // The midget keeps the base radius but uses its own damage.
        OrgeHitDamage(aiOrgeMidget.GetOrgeHitSound(), attackRadius, aiOrgeMidget.GetMidgetAttackDamage()); 
    } 
 
    private void OrgeSlingBegin() 
    { 
        // The held sling is hidden for the throw and shown again by OrgeSlingEnd.
        aiOrgeSlinger.SetSlingVisible(false); 
    } 
 
    private void OrgeSling() 
    { 
        networkAnimator.animator.ResetTrigger("IsSlinging"); 
        audioSource.clip = aiOrgeSlinger.GetOrgeSlingSound(); 
        audioSource.Play(); 
 
        // The sound plays on every peer; only the server spawns the sling.
        if (!isServer) 
        { 
            return; 
        } 
 
        Transform shootPoint = aiOrgeSlinger.GetShootPoint(); 
        GameObject sling = Instantiate(aiOrgeSlinger.GetSlingInstance(), shootPoint.position, shootPoint.rotation) as GameObject; 
        // The owner name is set before Spawn, while the sling exists only on the server.
        sling.GetComponent<Sling>().SetOwner(transform.name); 
        // Launch speed is the slinger's force along the shoot point's forward axis.
        sling.GetComponent<Rigidbody>().velocity = aiOrgeSlinger.GetSlingAttackForce() * shootPoint.forward; 
        NetworkServer.Spawn(sling); 
    } 
 
    private void OrgeSlingEnd() 
    { 
        aiOrgeSlinger.SetSlingVisible(true); 
    } 
 
    /// <summary>
    /// Hits players in the forward cone; a curing target ignores the hit. Monster summons are
    /// expired instead, a bear by two points from the avatar's damage.
    /// </summary>
    private void OrgeHitDamage(AudioClip hitSound, float radius, int damage) 
    { 
        // A dead orge's swing makes no sound and hits nothing.
        if (aiEffect.CheckDead()) 
        { 
            return; 
        } 
 
        audioSource.clip = hitSound; 
        audioSource.Play(); 
 
        if (!isServer) 
        { 
            return; 
        } 
 
        Collider[] colliders = Physics.OverlapSphere(transform.position, radius); 
        for (int i = 0; i < colliders.Length; i++) 
        { 
            GameObject target = colliders[i].gameObject; 
            // The cone test uses the target object's position, not its collider's extent. With
            // attackAngle 120, a target 70 degrees off forward is skipped.
            if (target == gameObject || Vector3.Angle(transform.forward, target.transform.position - transform.position) >= attackAngle / 2) 
            { 
                continue; 
            } 
 
            // Both player and AI health are checked under the Player tag.
            if (target.CompareTag("Player")) 
            { 
                GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure>(); 
                AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure>(); 
                // A curing target is skipped entirely: no damage and no hit sound from this orge,
                // though CheckCure itself plays the cure sound.
                if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure())) 
                { 
                    continue; 
                } 
 
                PlayerHealth playerHealth = target.GetComponent<PlayerHealth>(); 
                AIHealth aiHealth = target.GetComponent<AIHealth>(); 
                int atkDamage = damage; 
                if (target.GetComponent<GargoyleEvolve>() != null) 
                { 
                    // True marks the hit as physical: 30 becomes 15 against EvolvePhysics and 60
                    // against EvolveMagic.
                    atkDamage = target.GetComponent<GargoyleEvolve>().CheckGetEvolveDamage(true, damage); 
                } 
                else if (target.GetComponent<AIGargoyleEvolve>() != null) 
                { 
                    atkDamage = target.GetComponent<AIGargoyleEvolve>().CheckGetEvolveDamage(true, damage); 
                } 
 
                if (playerHealth != null && playerHealth.TakeDamage(atkDamage)) 
                { 
                    // The kill goes to this orge's AIScore only on the hit that kills.
                    GetComponent<AIScore>().AddKill(); 
                } 
                else if (aiHealth != null && aiHealth.TakeDamage(atkDamage)) 
                { 
                    GetComponent<AIScore>().AddKill(); 
                } 
                // Sent for every player hit, killing or not, so each peer plays that target's hit
                // sound.
                RpcOrgeHit(target.name); 
            } 
            else if (target.CompareTag("Monster")) 
            { 
                CheckSummons(target, damage); 
            } 
        } 
    } 
 
    [ClientRpc] 
    private void RpcOrgeHit(string name) 
    { 
        // The target is found by name on each client; if no object has that name, nothing plays.
        GameObject target = GameObject.Find(name); 
        if (target == null) 
        { 
            return; 
        } 
 
        if (target.GetComponent<PlayerHealth>() != null) 
        { 
            target.GetComponent<PlayerHealth>().PlayHitSound(); 
        } 
        else if (target.GetComponent<AIHealth>() != null) 
        { 
            target.GetComponent<AIHealth>().PlayHitSound(); 
        } 
    } 
 
    /// <summary>
    /// Monsters take no health damage. The first matching summon type is expired, in the order
    /// listed.
    /// </summary>
    private void CheckSummons(GameObject target, int damage) 
    { 
        if (target.GetComponent<QuakeTotem>() != null) 
        { 
            target.GetComponent<QuakeTotem>().SetExpired(); 
        } 
        else if (target.GetComponent<FireTotem>() != null) 
        { 
            target.GetComponent<FireTotem>().SetExpired(); 
        } 
        else if (target.GetComponent<ShockTotem>() != null) 
        { 
            target.GetComponent<ShockTotem>().SetExpired(); 
        } 
        else if (target.GetComponent<JokerDuplication>() != null) 
        { 
            target.GetComponent<JokerDuplication>().SetExpired(); 
        } 
        else if (target.GetComponent<PlantGuard>() != null) 
        { 
            target.GetComponent<PlantGuard>().SetExpired(1); 
        } 
        else if (target.GetComponent<WolfGuard>() != null) 
        { 
            target.GetComponent<WolfGuard>().SetExpired(1); 
        } 
        else if (target.GetComponent<BearGuard>() != null) 
        { 
            // Gets 2 when damage equals the avatar damage. With a base damage of 20 and an avatar
            // damage of 40, an OrgePowerHit passes 2 and an OrgeHit passes 1.
            target.GetComponent<BearGuard>().SetExpired(damage != aiOrgeAvatar.GetAvatarAttackDamage() ? 1 : 2); 
        } 
    } 
 
    /// <summary>
    /// Holds isTargetLocked while the spot is inside the attack radius of the current form; the
    /// poll cancels itself once the spot leaves it or the behaviour leaves Attack.
    /// </summary>
    private void CheckLock() 
    { 
        // Only the avatar form changes the lock radius.
        float radius = aiOrgeAvatar.CheckAvataring() ? aiOrgeAvatar.GetAvatarAttackRadius() : attackRadius; 
        // Compares squared lengths, height included: with radius 3 the bound is 9, so a target 2.5
        // away (6.25) is locked.
        isTargetLocked = aiMotion.GetAIBehavior() == AIBehavior.Attack && (playerSpot.transform.position - transform.position).sqrMagnitude < radius * radius; 
        if (!isTargetLocked) 
        { 
            // Once the target is out of reach, the poll stops; the next SetAttack starts it again.
            CancelInvoke("CheckLock"); 
        } 
    } 
 
    /// <summary>
    /// True for summons that have expired or belong to this orge.
    /// </summary>
    private bool CheckSummonsIgnore() 
    { 
        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>(); 
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>(); 
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>(); 
        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>(); 
        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>(); 
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>(); 
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>(); 
 
        // Only the first matching component decides; ownership is compared by object name.
        if (quakeTotem != null) 
        { 
            return quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name; 
        } 
        else if (fireTotem != null) 
        { 
            return fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name; 
        } 
        else if (shockTotem != null) 
        { 
            return shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name; 
        } 
        else if (jokerDuplication != null) 
        { 
            return jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name; 
        } 
        else if (plantGuard != null) 
        { 
            return plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name; 
        } 
        else if (wolfGuard != null) 
        { 
            return wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name; 
        } 
        else if (bearGuard != null) 
        { 
            return bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name; 
        } 
 
        // A monster that is none of these summons is never ignored.
        return false; 
    } 
} 
