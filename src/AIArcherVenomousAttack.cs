/*
 * Casts slot 2's venomous shot with the same poll as the other AI archer skills.
 * CheckCastVenomousAttack starts a repeating CheckVenomousAttack. After the venomousAttackInterval
 * cooldown and a random roll, the poll stops the agent, faces targetSpot and fires
 * IsVenomousAttacking. VenomousShoot plays the sound on every instance and, on the server, spawns
 * a single venomous arrow from shootPoint.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherVenomousAttack : NetworkBehaviour
{
    public AudioClip archerAttackSound;

    public GameObject venomousArrowInstance;
    public Transform shootPoint;
    public float venomousAttackForce;
    public float checkSkillInterval;
    public float venomousAttackInterval;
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

        // A full timer at start lets the first eligible poll cast immediately.
        skillTimer = venomousAttackInterval;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;
    }

    void VenomousShoot()
    {
        networkAnimator.animator.ResetTrigger("IsVenomousAttacking");
        audioSource.clip = archerAttackSound;
        audioSource.Play();

        if (!isServer)
            return;

        // The arrow faces shootPoint's right axis but flies along its forward axis at
        // venomousAttackForce, owned by this object's name.
        GameObject arrow = Instantiate(venomousArrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right)) as GameObject;
        arrow.GetComponent<VenomousArrow>().SetOwner(transform.name);
        Rigidbody arrowRigidbody = arrow.GetComponent<Rigidbody>();
        arrowRigidbody.velocity = venomousAttackForce * shootPoint.forward;
        // Spawn makes the server-built arrow appear on the clients too.
        NetworkServer.Spawn(arrow);

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    public void CheckCastVenomousAttack(GameObject spotGO)
    {
        targetSpot = spotGO;

        if (!IsInvoking("CheckVenomousAttack"))
            InvokeRepeating("CheckVenomousAttack", checkSkillInterval, checkSkillInterval);
    }

    void CheckVenomousAttack()
    {
        // Slot 2 selects this skill; any other slot, death or patrol cancels the poll.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 2 || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckVenomousAttack"))
                CancelInvoke("CheckVenomousAttack");

            return;
        }

        // Random.Range(0, 10) yields 0 to 9, so castSkillProbability 5 passes about half of the
        // polls that reach the roll.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee || skillTimer < venomousAttackInterval ||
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

            networkAnimator.SetTrigger("IsVenomousAttacking");
        }
    }
}
