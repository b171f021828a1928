using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Server-side attack loop for the AI archer: takes a spot, chases it, shoots arrows once the aim
/// check sees it, flees from players that come close and casts the skill of its slot.
/// </summary>
public class AIArcherAttack : NetworkBehaviour
{
    public AudioClip archerAttackSound;

    public GameObject arrowInstance;
    public Transform shootPoint;
    public float attackForce;
    public float aimCheckRange;
    public float aimCheckInterval;
    public float aimOffset;
    public int monsterSpotProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private NavMeshAgent navMeshAgent;

    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIArcherMultiAttack aiArcherMultiAttack;
    private AIArcherDeadAim aiArcherDeadAim;
    private AIArcherVenomousAttack aiArcherVenomousAttack;

    private bool isTargetLocked;

    private GameObject playerSpot;
    private PlayerEffect playerSpotEffect;
    private AIEffect aiSpotEffect;
    private AssassinCloak assassinCloak;
    private AIAssassinCloak aiAssassinCloak;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();

        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiArcherMultiAttack = GetComponent<AIArcherMultiAttack>();
        aiArcherDeadAim = GetComponent<AIArcherDeadAim>();
        aiArcherVenomousAttack = GetComponent<AIArcherVenomousAttack>();

        isTargetLocked = false;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // The agent halts while aimed, while casting, or while the DeadAim state plays.
        if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast || CheckCurrentAnimatorState("DeadAim"))
            aiMotion.StopNavMeshAgent();
        else
            aiMotion.ResumeNavMeshAgent();

        // Only Attack and Flee follow a target; a lost target drops to Patrol, and only Attack sets
        // a destination.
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
        else if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
            navMeshAgent.SetDestination(playerSpot.transform.position);
    }

    void OnTriggerStay(Collider other)
    {
    }

    public void SetSpot(GameObject spotGO)
    {
        // Targets are taken only while patrolling.
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
            return;

        if (playerSpot != spotGO)
        {
            playerSpot = spotGO;
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
            assassinCloak = spotGO.GetComponent<AssassinCloak>();
            aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
        }

        if (playerSpotEffect != null && playerSpotEffect.CheckDead())
            return;
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
            return;

        // A monster is taken with probability monsterSpotProbability out of 10.
        if (playerSpot.CompareTag("Monster") && (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore()))
            return;

        if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
            return;

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // Skills are cast only at players, and the skill slot picks which one.
        if (playerSpot.CompareTag("Player"))
        {
            int slot = aiSkill.GetSkillSlot();
            if (slot == 0)
                aiArcherMultiAttack.CheckCastMultiAttack(playerSpot);
            else if (slot == 1)
                aiArcherDeadAim.CheckCastDeadAim(playerSpot);
            else if (slot == 2)
                aiArcherVenomousAttack.CheckCastVenomousAttack(playerSpot);
        }
    }

    public void SetAttack(GameObject attackGO)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
            return;

        if (attackGO != playerSpot)
            return;

        if (!IsInvoking("CheckAim"))
            InvokeRepeating("CheckAim", 0, aimCheckInterval);

        // Shoots only after CheckAim confirms line of sight. A stun blocks the shot, a cramp only
        // the turning.
        if (isTargetLocked && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) && !aiEffect.CheckStun())
        {
            if (!aiEffect.CheckCramp())
                transform.rotation = Quaternion.LookRotation(playerSpot.transform.position - transform.position);
            networkAnimator.SetTrigger("IsAttacking");
            aiMotion.SetMotionAttack(true);
        }
    }

    public bool GetTargetLocked()
    {
        return isTargetLocked;
    }

    public void SetFleeBegin(GameObject gameObj)
    {
        // Flee changes only for the current target.
        if (aiMotion.GetAIBehavior() == AIBehavior.Attack && gameObj == playerSpot)
            aiMotion.SetMotionFlee();
    }

    public void SetFleeOver(GameObject gameObj)
    {
        if (aiMotion.GetAIBehavior() == AIBehavior.Flee && gameObj == playerSpot)
            aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// Animation event; sound plays on every peer, the arrow spawns only on the server.
    /// </summary>
    void Shoot()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = archerAttackSound;
        audioSource.Play();

        if (!isServer)
            return;

        GameObject arrow = Instantiate(arrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right)) as GameObject;
        arrow.GetComponent<Arrow>().SetOwner(transform.name);
        Rigidbody arrowRigidbody = arrow.GetComponent<Rigidbody>();
        arrowRigidbody.velocity = attackForce * shootPoint.forward;
        NetworkServer.Spawn(arrow);
    }

    /// <summary>
    /// Cancels itself once the archer leaves Attack. The ray starts aimOffset toward the target at
    /// shoot-point height; the lock holds only when the target is the first thing hit.
    /// </summary>
    void CheckAim()
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            isTargetLocked = false;
            CancelInvoke("CheckAim");
            return;
        }

        Vector3 direction = playerSpot.transform.position - transform.position;
        Vector3 aimPosition = transform.position + direction.normalized * aimOffset;
        aimPosition.y = shootPoint.position.y;
        RaycastHit aimCheckHit;
        isTargetLocked = Physics.Raycast(new Ray(aimPosition, direction), out aimCheckHit, aimCheckRange) &&
            aimCheckHit.collider.gameObject == playerSpot;
    }

    /// <summary>
    /// A summon is ignored when it has expired or belongs to this archer.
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
