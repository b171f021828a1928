using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Slot 2 skill of the AI alchemist, thrown as AIAlchemistBomb throws its bomb: the potion prefab
/// carries Bomb, which flies along its forward and deals area damage on contact.
/// </summary>
public class AIAlchemistPotion : NetworkBehaviour
{
    public AudioClip alchemistPotionSound;

    public GameObject potionInstance;
    public Transform shootPoint;
    public MeshRenderer daggerMeshRenderer;
    public float checkSkillInterval;
    public float potionCheckOffset;
    public float potionCheckRange;
    public float potionInterval;
    public int castSkillProbability;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;
    float skillTimer;
    GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // The timer starts full, so the first potion waits for no cooldown.
        skillTimer = potionInterval;
    }

    [ServerCallback]
    void Update()
    {
        skillTimer += Time.deltaTime;
    }

    public void CheckCastPotion(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckPotion"))
        {
            // The first check comes one interval after the call, not at once.
            InvokeRepeating("CheckPotion", checkSkillInterval, checkSkillInterval);
        }
    }

    void CheckPotion()
    {
        // The poll stops when the target is gone, when dead, after the skill slot changes, or
        // when patrolling. SetSpot starts it again.
        if (targetSpot == null || aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 2 || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckPotion"))
            {
                CancelInvoke("CheckPotion");
            }
            return;
        }

        // Passing states skip only this tick. Throw chance is castSkillProbability/10, so 4 gives
        // 40%.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < potionInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0,10) >= castSkillProbability)
        {
            return;
        }

        Vector3 direction = targetSpot.transform.position - transform.position;
        // The ray starts potionCheckOffset ahead toward the target. A potion is thrown only if the
        // first thing hit is the target.
        Vector3 castOffset = direction.normalized * potionCheckOffset;
        Vector3 castPosition = transform.position + castOffset;

        RaycastHit hit;
        Ray checkRay = new Ray { origin = castPosition, direction = direction };

        if (Physics.Raycast(checkRay, out hit, potionCheckRange))
        {
            if (targetSpot != null && hit.collider.gameObject == targetSpot)
            {
                // The cooldown restarts only for a potion actually thrown.
                skillTimer = 0;
                aiMotion.StopNavMeshAgent();
                aiMotion.SetAIBehavior(AIBehavior.Cast);
                if (!aiEffect.CheckCramp())
                {
                    transform.rotation = Quaternion.LookRotation(direction);
                }
                networkAnimator.SetTrigger("IsPotioning");
                aiMotion.SetMotionOrientation(true);

                if (IsInvoking("SetPotionOver"))
                {
                    CancelInvoke("SetPotionOver");
                }
                // A fallback that clears orientation after 0.5 s even if Potion never runs. Potion
                // clears it earlier.
                Invoke("SetPotionOver", 0.5f);
            }
        }
    }
    
    void Potion()
    {
        networkAnimator.animator.ResetTrigger("IsPotioning");

        audioSource.clip = alchemistPotionSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        PotionDamage();

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        if (IsInvoking("SetPotionOver"))
        {
            CancelInvoke("SetPotionOver");
        }
        SetPotionOver();
    }

    void PotionBegin()
    {
        daggerMeshRenderer.enabled = false;
        if (IsInvoking("PotionEnd"))
        {
            CancelInvoke("PotionEnd");
        }
        // The dagger stays hidden for 1.4 s while the potion is in hand. A new throw restarts this
        // timer.
        Invoke("PotionEnd", 1.4f);
    }

    void PotionEnd()
    {
        daggerMeshRenderer.enabled = true;
      if (IsInvoking("PotionEnd"))
        {
            CancelInvoke("PotionEnd");
        }
    }

    void PotionDamage()
    {
        GameObject potion = Instantiate(potionInstance, shootPoint.position, shootPoint.rotation) as GameObject;
        // The owner is set before Spawn replicates the potion to clients.
        potion.GetComponent<Bomb>().SetOwner(transform.name);
        NetworkServer.Spawn(potion);
    }

    void SetPotionOver()
    {
        aiMotion.SetMotionOrientation(false);
    }
}
