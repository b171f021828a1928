/*
 * Applies the same poll-and-cast cycle as the other AI archer skills to skill slot 0.
 * CheckCastMultiAttack starts a repeating CheckMultiAttack. After the multiAttackInterval cooldown
 * and a random roll, the poll stops the agent, faces targetSpot and fires IsMultiAttacking.
 * MultiShoot plays the sound on every instance and, on the server, spawns one arrow per shoot
 * point.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherMultiAttack : NetworkBehaviour
{
    public AudioClip archerAttackSound;

    public GameObject arrowInstance;
    public Transform[] shootPoints;
    public float multiAttackForce;
    public float checkSkillInterval;
    public float multiAttackInterval;
    public int castSkillProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;

    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIArcherAttack aiArcherAttack;

    private float skillTimer;

    private GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();

        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiArcherAttack = GetComponent<AIArcherAttack>();

        skillTimer = multiAttackInterval;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;
    }

    void MultiShoot()
    {
        networkAnimator.animator.ResetTrigger("IsMultiAttacking");
        audioSource.clip = archerAttackSound;
        audioSource.Play();

        if (!isServer)
            return;

        // An empty shootPoints array plays the sound and resets behavior without firing anything.
        for (int i = 0; i < shootPoints.Length; i++)
        {
            // Each arrow faces the point's right axis but is launched along its forward axis at
            // multiAttackForce, with this object's name as owner.
            GameObject arrow = Instantiate(arrowInstance, shootPoints[i].position, Quaternion.LookRotation(shootPoints[i].right)) as GameObject;
            arrow.GetComponent<Arrow>().SetOwner(transform.name);
            Rigidbody arrowRigidbody = arrow.GetComponent<Rigidbody>();
            arrowRigidbody.velocity = multiAttackForce * shootPoints[i].forward;
            NetworkServer.Spawn(arrow);
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    public void CheckCastMultiAttack(GameObject spotGO)
    {
        targetSpot = spotGO;

        if (!IsInvoking("CheckMultiAttack"))
            InvokeRepeating("CheckMultiAttack", checkSkillInterval, checkSkillInterval);
    }

    void CheckMultiAttack()
    {
        // Slot 0 selects this skill; any other slot, death or patrol ends the poll.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 0 || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckMultiAttack"))
                CancelInvoke("CheckMultiAttack");

            return;
        }

        // Cast, Flee, an unfinished cooldown, tremble, stun or a failed roll skip this poll
        // without stopping it.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee || skillTimer < multiAttackInterval ||
                aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
            return;

        if (aiArcherAttack.GetTargetLocked())
        {
            skillTimer = 0f;

            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            Vector3 direction = targetSpot.transform.position - transform.position;

            if (!aiEffect.CheckCramp())
                transform.rotation = Quaternion.LookRotation(direction);

            networkAnimator.SetTrigger("IsMultiAttacking");
        }
    }
}
