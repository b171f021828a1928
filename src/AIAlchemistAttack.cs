/*
 * Runs the alchemist AI's melee fighting and its choice of target, mostly on the server. SetSpot
 * picks up a sighted object while patrolling and switches to Attack. It then starts the CheckFlee
 * poll and, for players, hands the target to the bomb, molotov or potion component chosen by
 * AISkill's slot. The child detector calls SetAttack while a body touches it; that starts the
 * CheckLock poll and fires the attack trigger, and AlchemistHit then damages players in a cone and
 * expires summons. Update chases the target, pauses the agent while locked or casting, and drops
 * back to Patrol when either side dies, hides or becomes ignorable. playerSpot and its cached
 * components are shared by all these steps.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAlchemistAttack : NetworkBehaviour
{
    public AudioClip alchemistAttackSound;

    /// <summary>
    /// Damage per hit before the target's GargoyleEvolve or AIGargoyleEvolve may replace it.
    /// </summary>
    public int attackDamage;
    /// <summary>
    /// Used both as the hit sphere radius in AlchemistHit and as the lock distance in CheckLock.
    /// </summary>
    public float attackRadius;
    /// <summary>
    /// Full width of the hit cone in degrees; AlchemistHit halves it, so 90 accepts targets within
    /// 45 degrees of forward.
    /// </summary>
    public float attackAngle;
    public float bleedingDuration;
    public float bleedingDamageRate;
    public int bleedingDamage;
    /// <summary>
    /// Repeat period, in seconds, of both the CheckLock and CheckFlee polls.
    /// </summary>
    public float lockCheckInterval;
    /// <summary>
    /// Chance out of 10 of accepting a Monster as target: SetSpot rejects when Random.Range(0, 10)
    /// returns this value or more, so 3 accepts rolls 0 to 2, that is 3 in 10.
    /// </summary>
    public int monsterSpotProbability;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    NavMeshAgent navMeshAgent;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;
    AIAlchemistBomb aiAlchemistBomb;
    AIAlchemistMolotov aiAlchemistMolotov;
    AIAlchemistPotion aiAlchemistPotion;

    /// <summary>
    /// Set by CheckLock while the target is inside attackRadius; Update keeps the agent stopped
    /// while it is true.
    /// </summary>
    bool isTargetLocked;

    /// <summary>
    /// Current target; the four fields below are its components, looked up in SetSpot whenever the
    /// target changes.
    /// </summary>
    GameObject playerSpot;
    PlayerEffect playerSpotEffect;
    AIEffect aiSpotEffect;
	AssassinCloak assassinCloak;
	AIAssassinCloak aiAssassinCloak;

	public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiAlchemistBomb = GetComponent<AIAlchemistBomb>();
        aiAlchemistMolotov = GetComponent<AIAlchemistMolotov>(); 
        aiAlchemistPotion = GetComponent<AIAlchemistPotion>();  

        isTargetLocked = false;
    }

    [ServerCallback]
    void Update()
    {
        // Mirrors into AIMotion every frame whether animator layer 0 is in the Attack state.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // The agent stands still while locked on in melee range or while a cast animation plays,
        // and resumes once none of these holds.
        if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast || CheckCurrentAnimatorState("Bomb") || CheckCurrentAnimatorState("Molotov") || CheckCurrentAnimatorState("Potion"))
        {
            aiMotion.StopNavMeshAgent();
        }
        else
        {
            aiMotion.ResumeNavMeshAgent();
        }

        // Only Attack and Flee need the target checks below; other behaviours return here.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee)
        {
            return;
        }
        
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
        else if (playerSpot == null || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
		else if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else
        {
            // In Flee no destination is set here; only Attack chases the target's current
            // position.
            if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
            {
                navMeshAgent.SetDestination(playerSpot.transform.position);
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
    }
    
    public void SetSpot(GameObject spotGO)
    {
        // Targets are taken only while patrolling, so an ongoing fight is not switched to a newly
        // seen object.
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
        {
            return;
        }

        // Component lookups run only when the target changes; repeated calls for the same object
        // reuse the cached ones.
        if (playerSpot != spotGO)
        {
            playerSpot = spotGO;
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
			assassinCloak = spotGO.GetComponent<AssassinCloak>();
			aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
		}

        // Dead targets, ignored summons, failed Monster rolls and cloaked targets all return here
        // and leave the behaviour unchanged.
        if (playerSpotEffect != null && playerSpotEffect.CheckDead())
        {
            return;
        }
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
        {
            return;
        }
        else if (playerSpot != null && playerSpot.CompareTag("Monster"))
        {
            if (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore())
            {
                return;
            }
        }

		if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
		{
			return;
		}

		aiMotion.SetAIBehavior(AIBehavior.Attack);
        
        // The IsInvoking check keeps repeated SetSpot calls from stacking several flee schedules.
        if (!IsInvoking("CheckFlee"))
        {
            InvokeRepeating("CheckFlee", 0, lockCheckInterval);
        }

        // Skills are aimed only at Player-tagged targets; each Check call arms that skill's own
        // poll, and the bomb poll stops itself once the slot changes.
        if (playerSpot.CompareTag("Player"))
        {
            int skillSlot = aiSkill.GetSkillSlot();
            if (skillSlot == 0) // Bomb
            {
                aiAlchemistBomb.CheckCastBomb(playerSpot);
            }
            else if (skillSlot == 1) // Molotov
            {
                aiAlchemistMolotov.CheckCastMolotov(playerSpot);
            }
            else if (skillSlot == 2) // Potion
            {
                aiAlchemistPotion.CheckCastPotion(playerSpot);
            }
        }
    }

    public void SetAttack(GameObject attackGO)
    {
        // Called from the child detector's trigger; only the current target starts lock and swing.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            return;
        }

        if (attackGO == playerSpot)
        {
            // Starts the lock poll with no delay, once per run of the poll.
            if (!IsInvoking("CheckLock"))
            {
                InvokeRepeating("CheckLock", 0, lockCheckInterval);
            }

            // A swing starts only from Idle or Move, so continued contact during an attack does
            // not refire the trigger; a stunned AI does not swing and a cramped one swings without
            // turning.
            if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
            {
                if (!aiEffect.CheckStun())
                {
                    Vector3 direction = playerSpot.transform.position - transform.position;
                    if (!aiEffect.CheckCramp())
                    {
                        transform.rotation = Quaternion.LookRotation(direction);
                    }
                    Animating();
                    aiMotion.SetMotionAttack(true);
                }
            }
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    void AlchemistHit()
    {
        // The trigger is cleared before the dead check, so a dead AI does not keep a pending
        // swing.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        if (aiEffect.CheckDead())
        {
            return;
        }

        audioSource.clip = alchemistAttackSound;
        audioSource.Play();

        // The sound plays on every instance; hit detection and damage run only on the server.
        if (!isServer)
        {
            return;
        }

        bool isGetSpot = false;
        // Hits are colliders in the sphere whose position lies within half of attackAngle of
        // forward; only Player and Monster tags are acted on.
        Collider[] colliders = Physics.OverlapSphere(transform.position, attackRadius);
        for (byte col = 0; col < colliders.Length; col++)
        {
            if (colliders[col].gameObject != gameObject)
            {
                Vector3 spotDir = colliders[col].transform.position - transform.position;
                if (Vector3.Angle(transform.forward, spotDir) < attackAngle / 2)
                {
                    if (colliders[col].CompareTag("Player"))
                    {
                        AlchemistHitDamage(colliders[col].gameObject);
                        isGetSpot = true;
                    }
                    else if (colliders[col].CompareTag("Monster"))
                    {
                        // Monsters in the cone take no damage; summons among them are expired by
                        // CheckSummons.
                        CheckSummons(colliders[col].gameObject);
                    }
                }
            }
        }

        // 타격 범위 내에 오브젝트가 있을 때
        if (isGetSpot)
        {
            // A landed hit restarts both polls with zero delay so flee and lock state are
            // re-evaluated right away; the trigger is also cleared on clients.
            if (IsInvoking("CheckFlee"))
            {
                CancelInvoke("CheckFlee");
            }

            InvokeRepeating("CheckFlee", 0, lockCheckInterval);

            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }

            InvokeRepeating("CheckLock", 0, lockCheckInterval);

            RpcResetAttackTrigger();
        }
    }

    void CheckSummons(GameObject checkObj)
    {
        if (checkObj == null)
        {
            return;
        }

        // Only the first matching summon component is expired; objects with none are left
        // untouched.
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
            checkObj.GetComponent<BearGuard>().SetExpired(1);
        }
    }

    void AlchemistHitDamage(GameObject takeDamagePlayer)
    {
        GargoyleCure takePlayerCure = takeDamagePlayer.GetComponent<GargoyleCure>();
        AIGargoyleCure takeAICure = takeDamagePlayer.GetComponent<AIGargoyleCure>();

        // A target with an active cure takes neither damage nor bleeding.
        if ((takePlayerCure != null && takePlayerCure.CheckCure()) || (takeAICure != null && takeAICure.CheckCure()))
        {
            return;
        }

        PlayerHealth takePlayerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth takeAIHealth = takeDamagePlayer.GetComponent<AIHealth>();
        PlayerEffect takePlayerEffect = takeDamagePlayer.GetComponent<PlayerEffect>();
        AIEffect takeAIEffect = takeDamagePlayer.GetComponent<AIEffect>();

        // When both evolve components exist, the player one decides the damage.
        int damage = attackDamage;
        GargoyleEvolve gevolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aigevolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();
        if (gevolve != null)
        {
            damage = gevolve.CheckGetEvolveDamage(true, attackDamage);
        }
        else if (aigevolve != null)
        {
            damage = aigevolve.CheckGetEvolveDamage(true, attackDamage);
        }
          
        // When TakeDamage returns true the kill is credited to this AI's AIScore and no bleeding
        // is applied; otherwise bleeding goes to the PlayerEffect, or else to the AIEffect.
        if (takePlayerHealth != null && takePlayerHealth.TakeDamage(damage))
        {
            GetComponent<AIScore>().AddKill();
        }
        else if (takeAIHealth != null && takeAIHealth.TakeDamage(damage))
        {
            GetComponent<AIScore>().AddKill();
        }
        else if (takePlayerEffect != null)
        {
            takePlayerEffect.SetBleeding(gameObject.name, bleedingDuration, bleedingDamageRate, bleedingDamage);
        }
        else
        {
            takeAIEffect.SetBleeding(gameObject.name, bleedingDuration, bleedingDamageRate, bleedingDamage);
        }

        // Clients look the target up by name, so the hit sound depends on that name finding the
        // right object.
        RpcAlchemistHit(takeDamagePlayer.name);
    }

    [ClientRpc]
    void RpcAlchemistHit(string name)
    {
        // GameObject.Find returns the first active object with that name, or null, in which case
        // no sound plays.
        GameObject checkObj = GameObject.Find(name);
        if (checkObj == null)
        {
            return;
        }

        PlayerHealth takePlayerHealth = checkObj.GetComponent<PlayerHealth>();
        AIHealth takeAIHealth = checkObj.GetComponent<AIHealth>();

        if (takePlayerHealth != null)
        {
            takePlayerHealth.PlayHitSound();
        }
        else if (takeAIHealth != null)
        {
            takeAIHealth.PlayHitSound();
        }
    }

    /// <summary>
    /// Repeats every lockCheckInterval until it cancels itself on leaving Attack or when the target
    /// is out of range.
    /// </summary>
    void CheckLock()
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            isTargetLocked = false;
            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }
            return;
        }

        // Squared distances avoid a square root: with attackRadius 2, a target 1.5 away gives 2.25
        // < 4 and stays locked.
        float sqrDistance = (playerSpot.transform.position - transform.position).sqrMagnitude;

        if (sqrDistance < (attackRadius * attackRadius))
        {
            isTargetLocked = true;
        }
        else
        {
            isTargetLocked = false;
            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }
        }

    }

    void CheckFlee()
    {
        // The flee poll stops on Patrol and skips its tick without change while casting.
        if (aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckFlee"))
            {
                CancelInvoke("CheckFlee");
            }
            return;
        }
        else if (aiMotion.GetAIBehavior() == AIBehavior.Cast)
        {
            return;
        }

        PlayerEffect spotPlayerEffect = playerSpot.GetComponent<PlayerEffect>();
        AIEffect spotAIEffect = playerSpot.GetComponent<AIEffect>();

        // The AI retreats while its target bleeds and returns to Attack once the bleeding ends, so
        // the bleed from AlchemistHit produces a hit-and-retreat pattern.
        if ((spotPlayerEffect != null && spotPlayerEffect.CheckBleeding()) || (spotAIEffect != null && spotAIEffect.CheckBleeding()))
        {
            if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
            {
                aiMotion.SetMotionFlee();
            }
        }
        else
        {
            if (aiMotion.GetAIBehavior() == AIBehavior.Flee)
            {
                aiMotion.SetAIBehavior(AIBehavior.Attack);
            }
        }

    }

    [ClientRpc]
    void RpcResetAttackTrigger()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");
    }

    bool CheckSummonsIgnore()
    {
        // Stays false for objects with no summon component, so ordinary monsters are never ignored
        // here.
        bool isIgnore = false;

        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();

        if (quakeTotem != null)
        {
            // Ownership is matched by GameObject name, so the AI ignores its own summons and any
            // expired one.
            isIgnore = quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name;
        }
        else if (fireTotem != null)
        {
            isIgnore = fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name;
        }
        else if (shockTotem != null)
        {
            isIgnore = shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name;
        }
        else if (jokerDuplication != null)
        {
            isIgnore = jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name;
        }
        else if (plantGuard != null)
        {
            isIgnore = plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name;
        }
        else if (wolfGuard != null)
        {
            isIgnore = wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name;
        }
        else if (bearGuard != null)
        {
            isIgnore = bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name;
        }

        return isIgnore;
    }
}
