using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Slot 1 skill of the AI alchemist, thrown as AIAlchemistBomb throws its bomb: the molotov prefab
/// carries Bomb, which flies along its forward and deals area damage on contact.
/// </summary>
public class AIAlchemistMolotov : NetworkBehaviour
{
    public AudioClip alchemistMolotovSound;

    public GameObject molotovInstance;
    public Transform shootPoint;
    public MeshRenderer daggerMeshRenderer;
    public float checkSkillInterval;
    public float molotovCheckOffset;
    public float molotovCheckRange;
    public float molotovInterval;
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
        // The timer starts full, so the first molotov waits for no cooldown.
        skillTimer = molotovInterval;
    }

    [ServerCallback]
    void Update()
    {
        skillTimer += Time.deltaTime;
    }

    public void CheckCastMolotov(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckMolotov"))
        {
            // The first check comes one interval after the call, not at once.
            InvokeRepeating("CheckMolotov", checkSkillInterval, checkSkillInterval);
        }
    }

    void CheckMolotov()
    {
        // The poll stops when the target is gone, when dead, after the skill slot changes, or
        // when patrolling. SetSpot starts it again.
        if (targetSpot == null || aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 1 || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckMolotov"))
            {
                CancelInvoke("CheckMolotov");
            }
            return;
        }

        // Passing states skip only this tick. Throw chance is castSkillProbability/10, so 4 gives
        // 40%.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < molotovInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0,10) >= castSkillProbability)
        {
            return;
        }

        Vector3 direction = targetSpot.transform.position - transform.position;
        // The ray starts molotovCheckOffset ahead toward the target. A molotov is thrown only if the
        // first thing hit is the target.
        Vector3 castOffset = direction.normalized * molotovCheckOffset;
        Vector3 castPosition = transform.position + castOffset;

        RaycastHit hit;
        Ray checkRay = new Ray { origin = castPosition, direction = direction };

        if (Physics.Raycast(checkRay, out hit, molotovCheckRange))
        {
            if (targetSpot != null && hit.collider.gameObject == targetSpot)
            {
                // The cooldown restarts only for a molotov actually thrown.
                skillTimer = 0;
                aiMotion.StopNavMeshAgent();
                aiMotion.SetAIBehavior(AIBehavior.Cast);
                if (!aiEffect.CheckCramp())
                {
                    transform.rotation = Quaternion.LookRotation(direction);
                }
                networkAnimator.SetTrigger("IsMolotoving");
                aiMotion.SetMotionOrientation(true);

                if (IsInvoking("SetMolotovOver"))
                {
                    CancelInvoke("SetMolotovOver");
                }
                // A fallback that clears orientation after 0.5 s even if Molotov never runs. Molotov
                // clears it earlier.
                Invoke("SetMolotovOver", 0.5f);
            }
        }
    }
    
    void Molotov()
    {
        networkAnimator.animator.ResetTrigger("IsMolotoving");

        audioSource.clip = alchemistMolotovSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        MolotovDamage();

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        if (IsInvoking("SetMolotovOver"))
        {
            CancelInvoke("SetMolotovOver");
        }
        SetMolotovOver();
    }

    void MolotovBegin()
    {
        daggerMeshRenderer.enabled = false;
        if (IsInvoking("MolotovEnd"))
        {
            CancelInvoke("MolotovEnd");
        }
        // The dagger stays hidden for 1.4 s while the molotov is in hand. A new throw restarts this
        // timer.
        Invoke("MolotovEnd", 1.4f);
    }

    void MolotovEnd()
    {
        daggerMeshRenderer.enabled = true;
      if (IsInvoking("MolotovEnd"))
        {
            CancelInvoke("MolotovEnd");
        }
    }

    void MolotovDamage()
    {
        GameObject molotov = Instantiate(molotovInstance, shootPoint.position, shootPoint.rotation) as GameObject;
        // The owner is set before Spawn replicates the molotov to clients.
        molotov.GetComponent<Bomb>().SetOwner(transform.name);
        NetworkServer.Spawn(molotov);
    }

    void SetMolotovOver()
    {
        aiMotion.SetMotionOrientation(false);
    }
}
