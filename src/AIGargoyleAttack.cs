using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// Server-side melee for the gargoyle. It chases the spot in Attack, swings when the detect trigger
/// reports it, and hands player spots to the skill of its slot: dive attack, cure or evolve.
/// </summary>
public class AIGargoyleAttack : NetworkBehaviour
{
    public AudioClip gargoyleAttackSound;
    public int attackDamage;
    public float attackRadius;
    public float attackAngle;
    public float lockCheckInterval;
    public int monsterSpotProbability;
    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    NavMeshAgent navMeshAgent;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;
    AIGargoyleDiveAttack aiGargoyleDiveAttack;
    AIGargoyleCure aiGargoyleCure;
    AIGargoyleEvolve aiGargoyleEvolve;
    bool isTargetLocked;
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
        aiGargoyleDiveAttack = GetComponent<AIGargoyleDiveAttack>();
        aiGargoyleCure = GetComponent<AIGargoyleCure>();
        aiGargoyleEvolve = GetComponent<AIGargoyleEvolve>();
        isTargetLocked = false;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // The agent stands still while locked in melee range and while casting.
        if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast)
            aiMotion.StopNavMeshAgent();
        else
            aiMotion.ResumeNavMeshAgent();

        // Any lost target drops to Patrol, the only state in which SetSpot accepts a new spot. In
        // flight the behaviour is Cast, so the disabled agent is not touched.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee)
            return;

        if (aiEffect.CheckDead())
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        else if (playerSpotEffect != null && playerSpotEffect.CheckDead())
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        else if (playerSpot == null || (playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        else if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        // It flees while its hardening is weak against the target's class, and fights again after.
        else if (aiMotion.GetAIBehavior() == AIBehavior.Flee)
        {
            if (!aiGargoyleEvolve.CheckEvolveFlee())
                aiMotion.SetAIBehavior(AIBehavior.Attack);
        }
        else if (aiGargoyleEvolve.CheckEvolveFlee())
            aiMotion.SetMotionFlee();
        else
            navMeshAgent.SetDestination(playerSpot.transform.position);
    }

    void OnTriggerStay(Collider other)
    {
    }

    public void SetSpot(GameObject spotGO)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
            return ;

        // Components are cached only when the spot changes.
        if (playerSpot != spotGO)
        {
            playerSpot = spotGO;
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
            assassinCloak = spotGO.GetComponent<AssassinCloak>();
            aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
        }

        if (playerSpotEffect != null && playerSpotEffect.CheckDead())
            return ;
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
            return ;

        // A monster is taken with probability monsterSpotProbability out of 10.
        if (playerSpot.CompareTag("Monster") && (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore()))
            return ;

        if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
            return ;

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // Skills are cast only at players; each Check call starts its own poll, which stops itself
        // once the slot changes.
        if (playerSpot.CompareTag("Player"))
        {
            int skillSlot = aiSkill.GetSkillSlot();
            if (skillSlot == SkillSlot.DiveAttack)
                aiGargoyleDiveAttack.CheckCastDiveAttack(playerSpot);
            else if (skillSlot == SkillSlot.Cure)
                aiGargoyleCure.CheckCastCure();
            else if (skillSlot == SkillSlot.Evolve)
                aiGargoyleEvolve.CheckCastEvolve(playerSpot);
        }
    }

    public void SetAttack(GameObject attackGO)
    {
        // Only the current spot can start a swing, and only from Idle or Move.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack || attackGO != playerSpot)
            return ;

        if (!IsInvoking("CheckLock"))
            InvokeRepeating("CheckLock", 0, lockCheckInterval);

        if ((CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) && !aiEffect.CheckStun())
        {
            // While cramped, the gargoyle keeps its facing and swings in place.
            if (!aiEffect.CheckCramp())
                transform.rotation = Quaternion.LookRotation(playerSpot.transform.position - transform.position);
            networkAnimator.SetTrigger("IsAttacking");
            aiMotion.SetMotionAttack(true);
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// Animation event. The sound plays on every instance; hits are resolved only on the server.
    /// </summary>
    void GargoyleHit()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");

        if (aiEffect.CheckDead())
            return ;

        audioSource.clip = gargoyleAttackSound;
        audioSource.Play();

        if (!isServer)
            return ;

        Collider[] cols = Physics.OverlapSphere(transform.position, attackRadius);
        for (int i = 0; i < cols.Length; ++i)
        {
            if (cols[i].gameObject == gameObject)
                continue;
            // Cone test: attackAngle is the full width, so 90 hits within 45 degrees of forward.
            if (Vector3.Angle(transform.forward, cols[i].transform.position - transform.position) >= attackAngle / 2.0f)
                continue;
            if (cols[i].CompareTag("Player"))
                GargoyleHitDamage(cols[i].gameObject);
            else if (cols[i].CompareTag("Monster"))
                CheckSummons(cols[i].gameObject);
        }
    }

    void GargoyleHitDamage(GameObject takeDamagePlayer)
    {
        GargoyleCure takePlayerCure = takeDamagePlayer.GetComponent<GargoyleCure>();
        AIGargoyleCure takeAICure = takeDamagePlayer.GetComponent<AIGargoyleCure>();
        // A curing target ignores the hit.
        if ((takePlayerCure != null && takePlayerCure.CheckCure()) || (takeAICure != null && takeAICure.CheckCure()))
            return ;

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
        int damage = attackDamage;
        GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve targetEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();
        if (gargoyleEvolve != null)
            damage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        else if (targetEvolve != null)
            damage = targetEvolve.CheckGetEvolveDamage(true, attackDamage);

        if (playerHealth != null && playerHealth.TakeDamage(damage))
            GetComponent<AIScore>().AddKill();
        else if (aiHealth != null && aiHealth.TakeDamage(damage))
            GetComponent<AIScore>().AddKill();

        // Clients find the target by name.
        RpcGargoyleHit(takeDamagePlayer.name);
    }

    [ClientRpc]
    void RpcGargoyleHit(string name)
    {
        GameObject takeDamagePlayer = GameObject.Find(name);
        if (takeDamagePlayer == null)
            return ;

        if (takeDamagePlayer.GetComponent<PlayerHealth>() != null)
            takeDamagePlayer.GetComponent<PlayerHealth>().PlayHitSound();
        else if (takeDamagePlayer.GetComponent<AIHealth>() != null)
            takeDamagePlayer.GetComponent<AIHealth>().PlayHitSound();
    }

    /// <summary>
    /// Monsters take no damage; summoned totems, copies and guards are expired instead.
    /// </summary>
    void CheckSummons(GameObject checkObj)
    {
        if (checkObj.GetComponent<QuakeTotem>() != null)
            checkObj.GetComponent<QuakeTotem>().SetExpired();
        else if (checkObj.GetComponent<FireTotem>() != null)
            checkObj.GetComponent<FireTotem>().SetExpired();
        else if (checkObj.GetComponent<ShockTotem>() != null)
            checkObj.GetComponent<ShockTotem>().SetExpired();
        else if (checkObj.GetComponent<JokerDuplication>() != null)
            checkObj.GetComponent<JokerDuplication>().SetExpired();
        else if (checkObj.GetComponent<PlantGuard>() != null)
            checkObj.GetComponent<PlantGuard>().SetExpired(1);
        else if (checkObj.GetComponent<WolfGuard>() != null)
            checkObj.GetComponent<WolfGuard>().SetExpired(1);
        else if (checkObj.GetComponent<BearGuard>() != null)
            checkObj.GetComponent<BearGuard>().SetExpired(1);
    }

    /// <summary>
    /// Holds isTargetLocked while the spot is inside attackRadius; the poll cancels itself once the
    /// spot leaves it or the behaviour leaves Attack.
    /// </summary>
    void CheckLock()
    {
        isTargetLocked = aiMotion.GetAIBehavior() == AIBehavior.Attack &&
                (playerSpot.transform.position - transform.position).sqrMagnitude < attackRadius * attackRadius;
        if (!isTargetLocked)
            CancelInvoke("CheckLock");
    }

    /// <summary>
    /// True for summons that have expired or belong to this gargoyle.
    /// </summary>
    bool CheckSummonsIgnore()
    {
        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();

        if (quakeTotem != null)
            return quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name;
        else if (fireTotem != null)
            return fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name;
        else if (shockTotem != null)
            return shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name;
        else if (jokerDuplication != null)
            return jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name;
        else if (plantGuard != null)
            return plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name;
        else if (wolfGuard != null)
            return wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name;
        else if (bearGuard != null)
            return bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name;

        return false;
    }
}
