using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// Summoned guard that follows its owner by name, retargets to nearby players, hits in a cone, and
/// dies after lifeTime or after two points of expire damage.
/// </summary>
public class BearGuard : NetworkBehaviour
{
    public AudioClip bearGuardAttackSound;
    public AudioClip bearGuardDieSound;
    public AudioClip bearGuardHurtSound;
    public float lifeTime;
    public float destroyDelay;
    public float lockCheckInterval;
    public float attackCheckInterval;
    public float attackMaxDistance;
    public float attackRadius;
    public float attackAngle;
    public int attackDamage;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private NavMeshAgent navMeshAgent;
    private string owner;                   // Name for player
    private float defaultSpeed;             // Record monster original speed
    private int expireCount;                // Monster Life count
    private bool isNavMeshAgentStoped;      // Check monster is move or stop
    private bool isTargetLocked;            // Monster has locked the enemy target
    private bool isOutOfAttack;             // Check enemy target is too far from monster
    private GameObject playerSpot;          // Detect the current enemy spot
    private PlayerEffect playerSpotEffect;  // Detect PlayerEffect of current enemy spot
    private AIEffect aiSpotEffect;          // Detect AIEffect of current enemy spot


    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        defaultSpeed = navMeshAgent.speed;
        // Two hit points of life: SetExpired(1) twice, or one SetExpired(2) from the life timer,
        // drops it to zero.
        expireCount = 2;
        isNavMeshAgentStoped = false;
        isTargetLocked = false;
        isOutOfAttack = false;
        // Only the server runs the life timer, so expiry is decided once and reaches clients
        // through the RPC.
        if(isServer)
        {
            Invoke("BearGuardLifeOut", lifeTime);
        }
    }

    [ServerCallback]
    void Update()
    {
        // Check Bear Guard is Attack State
        SetMotionAttack(CheckCurrentAnimatorState("Attack") || CheckCurrentAnimatorState("MoveAttack"));

        // Check Bear Guard is locked enemy target
        if (isTargetLocked)
        {
                
            // Monster stop when lock enemy target
            StopNavMeshAgent();
        }
        else
        {

            // Monster moves again when enemy target is not locked
            ResumeNavMeshAgent();
        }

        // Once expired the guard stops retargeting and chasing, but stop/resume above still run.
        if(expireCount <= 0)
        {
            return;
        }

        // When the current target has died, fall back to the owner so the guard follows it again;
        // if the owner object is gone the dead target is kept.
        if (playerSpotEffect != null && playerSpotEffect.CheckDead())
        {

            // Original Player name is Owner, Is it for another player to restore the owner
            if (playerSpot != null && playerSpot.name != owner)
            {
                GameObject target = GameObject.Find(owner);
                if (target != null)
                {
                    // When Owner still exists, keep the owner
                    playerSpot = target;
                    playerSpotEffect = target.GetComponent<PlayerEffect>();
                    aiSpotEffect = target.GetComponent<AIEffect>();
                }
            }
        }
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
        {

            // Original Player name is Owner, Is it for another player to restore the owner
            if (playerSpot != null && playerSpot.name != owner)
            {
                GameObject target = GameObject.Find(owner);
                if (target != null)
                {
                    // When Owner still exists, keep the owner
                    playerSpot = target;
                    playerSpotEffect = target.GetComponent<PlayerEffect>();
                    aiSpotEffect = target.GetComponent<AIEffect>();
                }
            }
        }
        else if (playerSpot != null)
        {

            // Setting monster destination current spot location
            navMeshAgent.SetDestination(playerSpot.transform.position);
        }
        
        // Check monster is approach, because remaining distance less than stopping distance
        bool isMove = navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance && !isNavMeshAgentStoped;
        Animating(isMove);

    }

    void OnTriggerStay(Collider other)
    {
    }

    /// <summary>
    /// Called each physics step while a player stays in the spot trigger; dead players are never
    /// taken as targets.
    /// </summary>
    public void SetSpot(GameObject spotGO)
    {

        PlayerEffect player = spotGO.GetComponent<PlayerEffect>();
        AIEffect ai = spotGO.GetComponent<AIEffect>();
        if (player != null && player.CheckDead())
        {
            return;
        }
        if (ai != null && ai.CheckDead())
        {
            return;
        }
        if (playerSpot != spotGO)
        {
            if (playerSpot == null)
            {

                // Assigning enemy target
                playerSpot = spotGO;
                playerSpotEffect = player;
                aiSpotEffect = ai;
            }
            else if (playerSpot.name == owner && !isOutOfAttack)
            {

                // Change enemy target, From Owner become To other enemy
                playerSpot = spotGO;
                playerSpotEffect = player;
                aiSpotEffect = ai;
                // Starts the leash check that pulls the guard back when the new target strays too
                // far from the owner.
                if (!IsInvoking("CheckBearGuardAttack"))
                {
                    InvokeRepeating("CheckBearGuardAttack", 0f, attackCheckInterval);
                }
            }
        }
    }

    /// <summary>
    /// Called while a player stays in the attack trigger; only the current target starts an attack,
    /// never the owner.
    /// </summary>
    public void SetAttack(GameObject attackGO)
    {
        if (attackGO.name == owner)
        {
            return;
        }
        if (attackGO == playerSpot)
        {
            if (!IsInvoking("CheckLock"))
            {

                // Start to check enemy target is locked
                InvokeRepeating("CheckLock", 0f, lockCheckInterval);
            }
            // Rotating and triggering only from Idle or Move prevents restarting an attack that is
            // already playing.
            if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
            {
                
                // Setting Look Rotation for Bear Guard
                Vector3 direction = attackGO.transform.position - transform.position;
                transform.rotation = Quaternion.LookRotation(direction);
                AnimatingAttack();
                SetMotionAttack(true);
            }
        }
    }

    public void SetOwner(string name)
    {
        owner = name;
    }

    public string GetOwner()
    {
        return owner;
    }

    /// <summary>
    /// Ignored once expired, so a second death or a late life timer cannot replay the death RPC or
    /// animation.
    /// </summary>
    public void SetExpired(int count)
    {
        if(expireCount <= 0)
        {
            return;
        }
        expireCount -= count;
        if(expireCount <= 0)
        {
            RpcBearGuardExpired();
            AnimatingDie();
        }
        else
        {
            RpcBearGuardHurtSound();
        }
    }

    public bool GetExpired()
    {
        return expireCount <= 0;
    }

    /// <summary>
    /// Runs on every client: turns off collision and navigation so the corpse neither blocks nor
    /// moves, then destroys it after destroyDelay.
    /// </summary>
    [ClientRpc]
    void RpcBearGuardExpired()
    {

        // Bear Guard has expired, Initialize it
        GetComponent<CapsuleCollider>().enabled = false;
        GetComponent<Rigidbody>().detectCollisions = false;
        GetComponent<Rigidbody>().isKinematic = true;
        StopNavMeshAgent();
        GetComponent<NavMeshAgent>().enabled = false;
        if(IsInvoking("DieSound"))
        {
            CancelInvoke("DieSound");
        }

        // Start to play Die Sound
        Invoke("DieSound", 0.1f);
        // Cancelling the timer stops a later SetExpired(2) once the guard has died from hits.
        if (IsInvoking("BearGuardLifeOut"))
        {
            CancelInvoke("BearGuardLifeOut");
        }

        // Destroy Bear Guard after destroy delay
        Destroy(gameObject, destroyDelay);
    }

    [ClientRpc]
    void RpcBearGuardHurtSound()
    {
        audioSource.clip = bearGuardHurtSound;
        audioSource.Play();
    }

    void DieSound()
    {
        audioSource.clip = bearGuardDieSound;
        audioSource.Play();
    }

    // Method in Animator Event Editor, Performed when bear guard hit
    void BearGuardHit()
    {

        // When Bear Guard hit, Off trigger for animator
        networkAnimator.animator.ResetTrigger("IsAttacking");

        if(expireCount <= 0)
        {
            return;
        }

        audioSource.clip = bearGuardAttackSound;
        audioSource.Play();

        // Sound plays on every client; damage and kill credit are applied only on the server.
        if(!isServer)
        {
            return;
        }

        Collider[] enemies = Physics.OverlapSphere(transform.position, attackRadius);

        for(int i = 0; i < enemies.Length; i++)
        {
            if(enemies[i].gameObject == gameObject)
            {
                continue;
            }
            if (enemies[i].gameObject.name == owner)
            {
                continue;
            }
            Vector3 enemyDirection = enemies[i].transform.position - transform.position;
            // Cone test: half of attackAngle on each side of forward, so attackAngle 90 hits
            // targets within 45 degrees.
            if (Vector3.Angle(transform.forward, enemyDirection) < attackAngle/2 && enemies[i].CompareTag("Player"))
            {

                // Skip enemy that is curing
                if (enemies[i].GetComponent<GargoyleCure>() != null && enemies[i].GetComponent<GargoyleCure>().CheckCure())
                {
                    continue;
                }
                if (enemies[i].GetComponent<AIGargoyleCure>() != null && enemies[i].GetComponent<AIGargoyleCure>().CheckCure())
                {
                    continue;
                }
                PlayerHealth playerHealth = enemies[i].GetComponent<PlayerHealth>();
                AIHealth aiHealth = enemies[i].GetComponent<AIHealth>();
                // Damage starts at attackDamage and may be rescaled by the target's evolve
                // component.
                int attackValue = attackDamage;
                if (enemies[i].GetComponent<GargoyleEvolve>() != null)
                {

                    // Calculate percentage of gargoyle upgrade
                    attackValue = enemies[i].GetComponent<GargoyleEvolve>().CheckGetEvolveDamage(true, attackDamage);
                }
                else if (enemies[i].GetComponent<AIGargoyleEvolve>() != null)
                {

                    // Calculate percentage of gargoyle upgrade
                    attackValue = enemies[i].GetComponent<AIGargoyleEvolve>().CheckGetEvolveDamage(true, attackDamage);
                }
                // TakeDamage returning true is taken as a killing blow, and the kill goes to the
                // owner.
                if (playerHealth != null && playerHealth.TakeDamage(attackValue))
                {

                    // Increment kill count
                    CheckAddKill();
                }
                else if (aiHealth != null && aiHealth.TakeDamage(attackValue))
                {

                    // Increment kill count
                    CheckAddKill();
                }
                // Clients look the victim up by name, so names must be unique across the scene.
                RpcBearGuardHit(enemies[i].name);
            }
        }
    }

    [ClientRpc]
    void RpcBearGuardHit(string name)
    {
        GameObject enemy = GameObject.Find(name);
        if(enemy == null)
        {
            return;
        }
        PlayerHealth playerHealth = enemy.GetComponent<PlayerHealth>();
        AIHealth aiHealth = enemy.GetComponent<AIHealth>();
        if (playerHealth != null)
        {

            // Run player hit sound method
            playerHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    /// <summary>
    /// Runs repeatedly while the target is within attackRadius, keeping the guard stopped; it stops
    /// itself once the target is lost or out of radius.
    /// </summary>
    void CheckLock()
    {
        if (playerSpot == null)
        {

            // Current enemy target is lost, Monster has no enemy target
            isTargetLocked = false;
            if (IsInvoking("CheckLock"))
            {

                // Stop to check lock method
                CancelInvoke("CheckLock");
            }
            return;
        }
        // Squared distances avoid a square root; radius 3 compares against 9.
        float distance = (playerSpot.transform.position - transform.position).sqrMagnitude;
        if (distance < attackRadius * attackRadius)
        {

            // Monster has locked enemy target
            isTargetLocked = true;
        }
        else
        {

            // Cancel my lock
            isTargetLocked = false;
            if (IsInvoking("CheckLock"))
            {

                // Stop to check lock method
                CancelInvoke("CheckLock");
            }
        }
    }

    /// <summary>
    /// Credits a kill to the owner's PlayerScore, or to its AIScore when it has no PlayerScore.
    /// </summary>
    void CheckAddKill()
    {
        if (owner != string.Empty)
        {
            GameObject target = GameObject.Find(owner);
            if (target == null)
            {
                return;
            }
            PlayerScore playerScore = target.GetComponent<PlayerScore>();
            AIScore aiScore = target.GetComponent<AIScore>();
            if (playerScore != null)
            {

                // Increment kill count
                playerScore.AddKill();
            }
            else
            {

                // Increment AI kill count
                aiScore.AddKill();
            }
        }
    }

    /// <summary>
    /// Server-side entry point: the new name is pushed to all clients, because owner and target
    /// lookups go by name.
    /// </summary>
    public void SetUniqueName(string name)
    {
        RpcSetUniqueName(name);
    }

    [ClientRpc]
    void RpcSetUniqueName(string name)
    {

        // Change the monster's name to be unique different name
        transform.name = name;
    }

    void SetMotionAttack(bool isAttack)
    {
        if (isAttack)
        {
            // Speed 1 also marks attack mode: only the default speed is lowered, and only a speed
            // of exactly 1 is restored.
            if (navMeshAgent.speed == defaultSpeed)
            {

                // Make up for attack motion animator is not playing, Slow running
                navMeshAgent.speed = 1f;
            }
        }
        else
        {
            if (navMeshAgent.speed == 1f)
            {

                // Recovery default speed
                navMeshAgent.speed = defaultSpeed;
            }
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    void StopNavMeshAgent()
    {
        // The flag keeps Stop/Resume from being called every frame; the agent must be enabled and
        // active to accept the call.
        if(!isNavMeshAgentStoped && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Stop();
            isNavMeshAgentStoped = true;
        }
    }

    void ResumeNavMeshAgent()
    {
        if(isNavMeshAgentStoped && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Resume();
            isNavMeshAgentStoped = false;
        }
    }

    void Animating(bool isMove)
    {
        networkAnimator.animator.SetBool("IsMoving", isMove);
    }

    void AnimatingAttack()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    void AnimatingDie()
    {
        networkAnimator.SetTrigger("IsDying");
    }

    /// <summary>
    /// Timer expiry deals the full two points at once, so the guard always dies.
    /// </summary>
    void BearGuardLifeOut()
    {

        // Bear Guard is expired, Destroy it after destroy delay
        SetExpired(2);
    }

    /// <summary>
    /// Leash check: when the target is attackMaxDistance or farther from the owner, the guard
    /// switches back to the owner.
    /// </summary>
    void CheckBearGuardAttack()
    {
        if (playerSpot == null || playerSpot.name == owner)
        {

            // Current enemy target is lost, Monster has no enemy target
            isOutOfAttack = false;
            if (IsInvoking("CheckBearGuardAttack"))
            {

                // Stop to check bear guard attack method
                CancelInvoke("CheckBearGuardAttack");
            }
            return;
        }
        // With no owner object the current target is kept until the next check.
        GameObject target = GameObject.Find(owner);
        if (target == null)
        {
            return;
        }
        float distance = (playerSpot.transform.position - target.transform.position).sqrMagnitude;
        if(distance >= attackMaxDistance * attackMaxDistance)
        {

            // Current enemy target is far from Owner, Lost from Owner
            isOutOfAttack = true;

            // Revitalize the original enemy as an Owner
            playerSpot = target;
            playerSpotEffect = target.GetComponent<PlayerEffect>();
            aiSpotEffect = target.GetComponent<AIEffect>();
        }
    }

}
