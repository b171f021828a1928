/*
 * Runs an AI archer's dead-aim skill. CheckCastDeadAim starts a repeating CheckDeadAim poll. After
 * the skillTimer cooldown and a random roll, the poll stops the agent, turns it toward the stored
 * target spot and fires the IsDeadAiming trigger. DeadAim plays sound and particles, and on the
 * server casts a ray from the effect. The ray damages a health holder or expires one of several
 * projectile, totem or guard objects. Update advances skillTimer on the server, and the poll
 * zeroes it when a cast starts.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherDeadAim : NetworkBehaviour
{
    public AudioClip archerDeadAimSound;

    public ParticleSystem deadAimEffect;
    public float deadAimRange;
    public int deadAimDamage;
    public float checkSkillInterval;
    public float deadAimInterval;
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

        // Starting at the full interval lets the first poll pass the cooldown test at once instead
        // of waiting one interval.
        skillTimer = deadAimInterval;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;
    }

    void DeadAim()
    {
        // Sound and particles play on every instance that runs this method, while the ray and
        // damage below run only on the server.
        networkAnimator.animator.ResetTrigger("IsDeadAiming");
        audioSource.clip = archerDeadAimSound;
        audioSource.Play();

        if (deadAimEffect.isStopped)
            deadAimEffect.Play();

        if (!isServer)
            return;

        RaycastHit hit;
        // Only the first collider along the effect's forward axis within deadAimRange is hit; a
        // miss changes nothing but the behavior reset at the end.
        if (Physics.Raycast(new Ray(deadAimEffect.transform.position, deadAimEffect.transform.forward), out hit, deadAimRange))
        {
            GameObject other = hit.collider.gameObject;

            if (other == null)
                return;

            int receiveDamage = deadAimDamage;

            GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve aiGargoyleEvolve = other.GetComponent<AIGargoyleEvolve>();

            // An evolving gargoyle on the target replaces the base damage with whatever
            // CheckGetEvolveDamage returns for deadAimDamage.
            if (gargoyleEvolve != null)
                receiveDamage = gargoyleEvolve.CheckGetEvolveDamage(false, deadAimDamage);
            else if (aiGargoyleEvolve != null)
                receiveDamage = aiGargoyleEvolve.CheckGetEvolveDamage(false, deadAimDamage);

            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            AIHealth aiHealth = other.GetComponent<AIHealth>();

            // Only the first matching branch runs. A kill is credited to this object's AIScore
            // when TakeDamage returns true; when it returns false, the chain goes on to the
            // projectile and summon checks below.
            if (playerHealth != null && playerHealth.TakeDamage(receiveDamage))
                GetComponent<AIScore>().AddKill();
            else if (aiHealth != null && aiHealth.TakeDamage(receiveDamage))
                GetComponent<AIScore>().AddKill();

            else if (other.GetComponent<Arrow>() != null)
                other.GetComponent<Arrow>().SetExpired();
            else if (other.GetComponent<VenomousArrow>() != null)
                other.GetComponent<VenomousArrow>().SetExpired();
            else if (other.GetComponent<Dart>() != null)
                other.GetComponent<Dart>().SetExpired();
            else if (other.GetComponent<Sling>() != null)
                other.GetComponent<Sling>().SetExpired();

            else if (other.GetComponent<QuakeTotem>() != null)
                other.GetComponent<QuakeTotem>().SetExpired();
            else if (other.GetComponent<FireTotem>() != null)
                other.GetComponent<FireTotem>().SetExpired();
            else if (other.GetComponent<ShockTotem>() != null)
                other.GetComponent<ShockTotem>().SetExpired();
            else if (other.GetComponent<JokerDuplication>() != null)
                other.GetComponent<JokerDuplication>().SetExpired();
            else if (other.GetComponent<PlantGuard>() != null)
                other.GetComponent<PlantGuard>().SetExpired(defenseLevel.melee);
            else if (other.GetComponent<WolfGuard>() != null)
                other.GetComponent<WolfGuard>().SetExpired(defenseLevel.melee);
            else if (other.GetComponent<BearGuard>() != null)
                other.GetComponent<BearGuard>().SetExpired(defenseLevel.ranged);
            else if (other.GetComponent<IceSpike>() != null)
                other.GetComponent<IceSpike>().SetExpired();
        }

        // Reached only on the server; the archer goes back to Attack after every cast, hit or
        // miss.
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    public void CheckCastDeadAim(GameObject spotGO)
    {
        targetSpot = spotGO;

        // The guard keeps repeated calls from stacking extra polls, so later calls only replace
        // targetSpot.
        if (!IsInvoking("CheckDeadAim"))
            InvokeRepeating("CheckDeadAim", checkSkillInterval, checkSkillInterval);
    }

    void CheckDeadAim()
    {
        // The poll stops itself on death, a skill slot other than 1, or patrol, and needs another
        // CheckCastDeadAim call to restart.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 1 || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckDeadAim"))
                CancelInvoke("CheckDeadAim");

            return;
        }

        // Random.Range with int bounds returns 0 to 9, so castSkillProbability 3 casts only on
        // rolls 0, 1 or 2, about 30 percent of eligible polls; 10 or more always passes.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee || skillTimer < deadAimInterval ||
                aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
            return;

        if (aiArcherAttack.GetTargetLocked())
        {
            skillTimer = 0f;

            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            Vector3 direction = targetSpot.transform.position - transform.position;

            // A cramped archer keeps its current facing and fires that way.
            if (!aiEffect.CheckCramp())
                transform.rotation = Quaternion.LookRotation(direction);

            networkAnimator.SetTrigger("IsDeadAiming");
        }
    }
}
