/*
 * Runs an AI gargoyle's dive-attack skill: a flight toward a target's remembered position, then a
 * landing that hits what is in front. CheckCastDiveAttack stores the target and starts a repeating
 * CheckDiveAttack poll. When a cast passes, the poll records hitPosition and fires the IsFlying
 * trigger. While the animator is in Fly, Update raises the body toward flyHeight and swaps
 * collision and navigation off, and FixedUpdate on the server pushes the rigidbody horizontally
 * toward hitPosition. Within diveStartDistance the landing triggers fire. DiveAttack then damages
 * players in a forward cone or close radius and expires monster summons, with cures and evolves
 * able to cancel or scale the damage.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AIGargoyleDiveAttack : NetworkBehaviour
{
    public AudioClip diveAttackSound;
    public AudioClip flySound;
    public float flyHeight;
    public float attackRadius;
    public float attackAngle;
    public float diveStartDistance;
    public float smoothRate;
    public float flySpeed;
    public int diveAttackDamage;
    public float checkSkillInterval;
    public float diveAttackMinDistance;
    public float diveAttackInterval;
    public int castSkillProbability;
    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    CapsuleCollider capsuleCollider;
    NavMeshAgent navMeshAgent;
    Rigidbody rigBody;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;
    Vector3 hitPosition;
    Vector3 playerToHit;
    float skillTimer;
    bool isFlying;
    GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        capsuleCollider = GetComponent<CapsuleCollider>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        rigBody = GetComponent<Rigidbody>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        hitPosition = Vector3.zero;
        playerToHit = Vector3.zero;
        // Starting at the interval lets the first poll cast without waiting.
        skillTimer = diveAttackInterval;
        isFlying = false;
    }

    void Update()
    {
        skillTimer += Time.deltaTime;
        // isFlying follows the animator on every peer, so the height, collider and navigation
        // changes below run on clients as well as the server.
        isFlying = CheckCurrentAnimatorState("Fly");
        Vector3 targetPosition = transform.position;
        // Velocity is reset to zero every frame, so SmoothDamp carries no speed between frames.
        // Its smooth time is smoothRate scaled by deltaTime.
        float currentVelocity = 0.0f;
        targetPosition.y = Mathf.SmoothDamp(targetPosition.y, 
                isFlying ? flyHeight : 0.0f, 
                ref currentVelocity, smoothRate * Time.deltaTime);
        transform.position = targetPosition;

        // For the flight the collider becomes a trigger and NavMeshAgent and AIMotion are switched
        // off. All three are restored once the animator leaves Fly.
        if (isFlying && !capsuleCollider.isTrigger)
        {
            capsuleCollider.isTrigger = true;
            navMeshAgent.enabled = false;
            aiMotion.enabled = false;
        }
        else if (!isFlying && capsuleCollider.isTrigger)
        {
            capsuleCollider.isTrigger = false;
            navMeshAgent.enabled = true;
            aiMotion.enabled = true;
        }

        // Vector3.zero stands for no pending dive target here and in FixedUpdate.
        if (isFlying && hitPosition != Vector3.zero)
        {
            Vector3 toHit = hitPosition - transform.position;
            // Dropping y keeps the heading horizontal, so the height is governed only by the
            // SmoothDamp above.
            toHit.y = 0.0f;
            playerToHit = toHit;
            if (audioSource.clip != flySound)
                audioSource.clip = flySound;

            if (!audioSource.isPlaying)
                audioSource.Play();

            // Squared lengths are compared to avoid a square root. For example, diveStartDistance
            // 3 starts the landing once the horizontal distance is under 3, a squared length under
            // 9.
            if (playerToHit.sqrMagnitude < diveStartDistance * diveStartDistance)
            {
                networkAnimator.SetTrigger("IsLanding");
                // Clearing the target ends both this block and the server movement in FixedUpdate.
                hitPosition = Vector3.zero;
                playerToHit = Vector3.zero;
                // With someone in the forward cone the dive attack plays. Otherwise the landing
                // ends and behaviour returns to Attack after 0.5 s; cancelling first restarts that
                // delay instead of queuing a second call.
                if (CheckDiveAttackTarget())
                {
                    networkAnimator.SetTrigger("IsDiveAttacking");
                }
                else
                {
                    networkAnimator.SetTrigger("IsLandingEnd");
                    if (IsInvoking("ResetAttackLandEnd"))
                        CancelInvoke("ResetAttackLandEnd");
                    Invoke("ResetAttackLandEnd", 0.5f);
                }
            }
        }
    }

    void FixedUpdate()
    {
        if (isServer && isFlying && hitPosition != Vector3.zero)
        {
            // The body faces the horizontal direction to the target and advances flySpeed units
            // per second along its new forward.
            rigBody.MoveRotation(Quaternion.LookRotation(playerToHit));
            rigBody.MovePosition(rigBody.position + transform.forward * flySpeed * Time.fixedDeltaTime);
        }
    }

    public void CheckCastDiveAttack(GameObject spotGO)
    {
        // The target is replaced on every call, even when the poll is already running.
        targetSpot = spotGO;
        if (!IsInvoking("CheckDiveAttack"))
            InvokeRepeating("CheckDiveAttack", checkSkillInterval, checkSkillInterval);
    }

    void CheckDiveAttack()
    {
        // Exit path: death, a different skill slot or Patrol behaviour stops the poll.
        if (aiEffect.CheckDead() || 
                aiSkill.GetSkillSlot() != SkillSlot.DiveAttack ||
                aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckDiveAttack"))
                CancelInvoke("CheckDiveAttack");
            return ;
        }

        // Same gate as the other skills: no cast while already casting, before diveAttackInterval
        // has passed, while trembling or stunned, or when the tenths roll fails.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast ||
                skillTimer < diveAttackInterval ||
                aiEffect.CheckTremble() ||
                aiEffect.CheckStun() ||
                Random.Range(0, 10) >= castSkillProbability)
        {
            return ;
        }

        // A dive only starts when the target is at least diveAttackMinDistance away. For example,
        // with a minimum of 5 and a target at 4 nothing happens, and skillTimer is left as is so
        // the next poll can try again.
        if ((targetSpot.transform.position - transform.position).sqrMagnitude >= 
                diveAttackMinDistance * diveAttackMinDistance)
        {
            skillTimer = 0;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);
            hitPosition = targetSpot.transform.position;
            networkAnimator.SetTrigger("IsFlying");
        }
    }

    void PreFly()
    {
        // Clears flight and landing triggers so any left set from an earlier flight cannot fire
        // during this one.
        networkAnimator.animator.ResetTrigger("IsFlying");
        networkAnimator.animator.ResetTrigger("IsLanding");
        networkAnimator.animator.ResetTrigger("IsLandingEnd");
    }

    void DiveAttack()
    {
        // The trigger reset and sound run on every peer, while the hit test and damage below run
        // only on the server.
        networkAnimator.animator.ResetTrigger("IsDiveAttacking");
        audioSource.clip = diveAttackSound;
        audioSource.Play();

        if (!isServer)
            return ;

        Collider[] cols = Physics.OverlapSphere(transform.position, attackRadius);

        for (int i = 0; i < cols.Length; ++i)
        {
            if (cols[i].gameObject != gameObject)
            {
                Vector3 diffVec = cols[i].transform.position - transform.position;
                // A collider is hit when it lies within half of attackAngle of forward, or
                // anywhere within half of attackRadius. For example, attackAngle 90 covers 45° to
                // each side, and attackRadius 4 also hits anything within 2 in any direction.
                if (Vector3.Angle(transform.forward, diffVec) < attackAngle / 2.0f ||
                        diffVec.sqrMagnitude < (attackRadius / 2.0f)*(attackRadius / 2.0f))
                {
                    if (cols[i].CompareTag("Player"))
                    {
                        DiveAttackDamage(cols[i].gameObject);
                    }
                    else if (cols[i].CompareTag("Monster"))
                    {
                        CheckSummons(cols[i].gameObject);
                    }
                }
            }
        }

        // After the sweep the behaviour becomes Attack whether or not anything was hit.
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    void CheckSummons(GameObject checkObj)
    {
        // Only the first matching summon type is expired.
        if (checkObj == null)
            return ;

        if (checkObj.GetComponent<QuakeTotem>() != null)
        {
            checkObj.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<FireTotem>() != null)
        {
            checkObj.GetComponent<FireTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<ShockTotem>() != null)
        {
            checkObj.GetComponent<ShockTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<JokerDuplication>() != null)
        {
            checkObj.GetComponent<JokerDuplication>().SetExpired();
        }
        else if (checkObj.GetComponent<PlantGuard>() != null)
        {
            checkObj.GetComponent<PlantGuard>().SetExpired(1);
        }
        else if (checkObj.GetComponent<WolfGuard>() != null)
        {
            checkObj.GetComponent<WolfGuard>().SetExpired(1);
        }
        else if (checkObj.GetComponent<BearGuard>() != null)
        {
            checkObj.GetComponent<BearGuard>().SetExpired(2);
        }
    }

    void DiveAttackDamage(GameObject takeDamagePlayer)
    {
        GargoyleCure takeDamagePlayerCure = takeDamagePlayer.GetComponent<GargoyleCure>();
        AIGargoyleCure aiTakeDamagePlayerCure = takeDamagePlayer.GetComponent<AIGargoyleCure>();
        // A target that reports an active cure takes no damage at all.
        if ((takeDamagePlayerCure != null && takeDamagePlayerCure.CheckCure()) ||
                (aiTakeDamagePlayerCure != null && aiTakeDamagePlayerCure.CheckCure()))
        {
            return ;
        }

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
        int damage = diveAttackDamage;
        GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();
        // An evolved AI gargoyle target scales the physical hit: Physics halves it and Magic
        // doubles it. For example, 40 becomes 20 or 80, and 25 becomes 12 under integer division.
        if (gargoyleEvolve != null)
            damage = gargoyleEvolve.CheckGetEvolveDamage(true, diveAttackDamage);
        else if (aiGargoyleEvolve != null)
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, diveAttackDamage);
        // A kill is credited when TakeDamage returns true.
        if (playerHealth != null && playerHealth.TakeDamage(damage))
        {
            GetComponent<AIScore>().AddKill();
        }
        else if (aiHealth != null && aiHealth.TakeDamage(damage))
        {
            GetComponent<AIScore>().AddKill();
        }
        // Clients find the target by name, so the hit sound plays on the first object with that
        // name, or nowhere if none is found.
        RpcDiveAttack(takeDamagePlayer.name);
    }

    [ClientRpc]
    void RpcDiveAttack(string name)
    {
        GameObject takeDamagePlayer = GameObject.Find(name);
        if (takeDamagePlayer == null)
            return ;

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
        if (playerHealth != null)
        {
            playerHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// Decides at landing whether a dive attack should play. Unlike DiveAttack it tests only the
    /// forward cone, with heights flattened, and has no close-radius fallback.
    /// </summary>
    bool CheckDiveAttackTarget()
    {
        Vector3 currentPosition = transform.position;
        currentPosition.y = 0.0f;

        // The sphere is centred at ground level below the flying body, not at its height.
        Collider[] cols = Physics.OverlapSphere(currentPosition, attackRadius);

        for (int i = 0; i < cols.Length; ++i)
        {
            if (cols[i].gameObject != gameObject)
            {
                if (cols[i].CompareTag("Player") || cols[i].CompareTag("Monster"))
                {
                    Vector3 diffVec = cols[i].transform.position - transform.position;
                    diffVec.y = 0.0f;
                    if (Vector3.Angle(transform.forward, diffVec) < attackAngle / 2.0f)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    void ResetAttackLandEnd()
    {
        // Ends the cast after a landing with no target by returning to Attack.
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }
}
