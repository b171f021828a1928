using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Behaviour state of a computer-controlled fighter. Patrol comes first, so a new AI patrols and
/// takes targets through its attack class's SetSpot.
/// </summary>
public enum AIBehavior { Patrol, Attack, Flee, Cast };

/// <summary>
/// Owns the AI's behaviour state and its navigation agent: speed changes for attacking, frozen and
/// midget, standing still while stunned or dead, fleeing, walking to remembered pickups while
/// patrolling, the Idle/Move animation and venom damage from the distance moved.
/// </summary>
public class AIMotion : NetworkBehaviour
{
    public float fleeDistance;              // How far from the threat a flee runs

    private NetworkAnimator networkAnimator;
    private NavMeshAgent navMeshAgent;
    private AIEffect aiEffect;
    private AIHealth aiHealth;
    private AIBehavior aiBehavior;
    private float defaultSpeed;             // Agent speed set in the inspector
    private float midgetMoveSpeed;          // Absolute speed while midget
    private float frozenMoveRate;           // Speed rate while frozen
    private bool isNavMeshAgentStoped;      // Check monster is move or stop
    private bool isAttackMotion;
    private bool isMidget;
    private bool isFrozen;
    private bool isStunned;
    private bool isDead;
    private bool isOrientation;             // A caller holds the facing, so this class does not turn the body
    private Vector3 lastPosition;
    private GameObject skillSpot;
    private GameObject goldSpot;
    private GameObject petSpot;

    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiEffect = GetComponent<AIEffect>();
        aiHealth = GetComponent<AIHealth>();
        defaultSpeed = navMeshAgent.speed;
        aiBehavior = AIBehavior.Patrol;
        isNavMeshAgentStoped = false;
        lastPosition = transform.position;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        // The body faces the way it moves, and the distance moved feeds the venom.
        Vector3 moved = transform.position - lastPosition;
        moved.y = 0;
        lastPosition = transform.position;
        if (moved != Vector3.zero)
        {
            if (!isOrientation)
                transform.rotation = Quaternion.LookRotation(moved);
            CheckVenomous(moved.magnitude);
        }

        // While patrolling, the AI walks to a remembered pickup until it is gone.
        GameObject pickupSpot = skillSpot != null ? skillSpot : goldSpot != null ? goldSpot : petSpot;
        if (aiBehavior == AIBehavior.Patrol && pickupSpot != null)
            navMeshAgent.SetDestination(pickupSpot.transform.position);

        Animating(navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance && !isNavMeshAgentStoped);
    }

    public AIBehavior GetAIBehavior()
    {
        return aiBehavior;
    }

    public void SetAIBehavior(AIBehavior behavior)
    {
        aiBehavior = behavior;
    }

    public void StopNavMeshAgent()
    {
        // The flag keeps Stop/Resume from being called every frame; the agent must be enabled and
        // active to accept the call.
        if (!isNavMeshAgentStoped && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Stop();
            isNavMeshAgentStoped = true;
        }
    }

    /// <summary>
    /// Called every frame by the attack loops, so a stunned or dead AI is not started again here.
    /// </summary>
    public void ResumeNavMeshAgent()
    {
        if (isNavMeshAgentStoped && !isStunned && !isDead && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Resume();
            isNavMeshAgentStoped = false;
        }
    }

    public void SetMotionAttack(bool isAttack)
    {
        isAttackMotion = isAttack;
        SetSpeed();
    }

    /// <summary>
    /// Runs from the threat the AI has just turned to face: it turns its back on it and heads
    /// fleeDistance away. The last step is forgotten, so Update does not turn it back along it.
    /// </summary>
    public void SetMotionFlee()
    {
        aiBehavior = AIBehavior.Flee;
        transform.rotation = Quaternion.LookRotation(-transform.forward);
        lastPosition = transform.position;
        navMeshAgent.SetDestination(transform.position + transform.forward * fleeDistance);
    }

    public void SetMotionOrientation(bool isOrientation)
    {
        this.isOrientation = isOrientation;
    }

    public void SetMotionMidget(bool isMidget, float maxMoveSpeed)
    {
        this.isMidget = isMidget;
        midgetMoveSpeed = maxMoveSpeed;
        SetSpeed();
    }

    public void SetMotionDead(bool isDead)
    {
        if (isDead)
        {
            StopNavMeshAgent();
            Animating(false);
        }
        this.isDead = isDead;
        navMeshAgent.enabled = !isDead;
    }

    public void SetMotionStun(bool isStunned)
    {
        this.isStunned = isStunned;
        if (isStunned)
            StopNavMeshAgent();
    }

    public void SetMotionFrozen(bool isFrozen, float moveRate)
    {
        this.isFrozen = isFrozen;
        frozenMoveRate = moveRate;
        SetSpeed();
    }

    public void SetSkillSpot(GameObject skillGO)
    {
        skillSpot = skillGO;
    }

    public void SetGoldSpot(GameObject goldGO)
    {
        goldSpot = goldGO;
    }

    public void SetPetSpot(GameObject petGO)
    {
        petSpot = petGO;
    }

    /// <summary>
    /// Attacking slows to 1 and midget sets its own speed; frozen then scales either by its rate.
    /// </summary>
    void SetSpeed()
    {
        float speed = isAttackMotion ? 1f : isMidget ? midgetMoveSpeed : defaultSpeed;
        navMeshAgent.speed = isFrozen ? speed * frozenMoveRate : speed;
    }

    /// <summary>
    /// Venom damage goes through AIHealth; a kill is credited to the venom's owner.
    /// </summary>
    void CheckVenomous(float distance)
    {
        int damage = aiEffect.CheckVenomous(distance);
        if (damage > 0 && aiHealth.TakeDamage(damage))
        {
            GameObject owner = GameObject.Find(aiEffect.GetVenomousOwner());
            if (owner == null)
                return;
            if (owner.GetComponent<PlayerScore>() != null)
                owner.GetComponent<PlayerScore>().AddKill();
            else
                owner.GetComponent<AIScore>().AddKill();
        }
    }

    void Animating(bool isMove)
    {
        networkAnimator.animator.SetBool("IsMoving", isMove);
    }
}
