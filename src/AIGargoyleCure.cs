/*
 * Runs an AI gargoyle's cure skill on the server through a repeating poll and animator parameters.
 * CheckCastCure starts CheckCuring every checkSkillInterval seconds. The poll stops itself when
 * the unit is dead or its skill slot is no longer Cure, and ends the cure once health is full.
 * Otherwise, once skillTimer has reached cureInterval and a random roll passes, it stops the
 * agent, sets the Cast behaviour and turns IsCuring on. Update grows skillTimer and a cast resets
 * it. CheckCure lets attackers ask whether the unit is currently curing, and LoseCure ends a cure
 * from outside.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AIGargoyleCure : NetworkBehaviour
{
    public AudioClip cureHitSound;
    public float checkSkillInterval;
    public float cureInterval;
    public int castSkillProbability;
    NetworkAnimator networkAnimator;
    AudioSource audioSource;
    AIMotion aiMotion;
    AIHealth aiHealth;
    AIEffect aiEffect;
    AISkill aiSkill;
    float skillTimer;

    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        audioSource = GetComponent<AudioSource>();
        aiMotion = GetComponent<AIMotion>();
        aiHealth = GetComponent<AIHealth>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // Starting the timer at cureInterval means the first poll is not held back by the
        // interval.
        skillTimer = cureInterval;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        // Only the server advances the timer that CheckCuring compares against cureInterval.
        skillTimer += Time.deltaTime;
    }

    public void CheckCastCure()
    {
        // The IsInvoking guard keeps repeated calls from stacking several repeating polls.
        if (!IsInvoking("CheckCuring"))
            InvokeRepeating("CheckCuring", checkSkillInterval, checkSkillInterval);
    }

    void CheckCuring()
    {
        // Exit path: the poll cancels itself and clears the cure parameters, and the unit falls
        // back to Patrol only if the animator is still in the Cure state.
        if (aiEffect.CheckDead() || 
                aiSkill.GetSkillSlot() != SkillSlot.Cure)
        {
            if (IsInvoking("CheckCuring"))
                CancelInvoke("CheckCuring");

            networkAnimator.animator.SetFloat("IdleTime", 0.0f);
            networkAnimator.animator.SetBool("IsCuring", false);
            if (CheckCurrentAnimatorState("Cure"))
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
            return ;
        }

        // A finished cure goes back to Patrol without returning; with health full, the recast
        // check below cannot start a new cure.
        if (CheckCurrentAnimatorState("Cure") &&
                aiHealth.CheckHealthFull())
        {
            networkAnimator.animator.SetFloat("IdleTime", 0.0f);
            networkAnimator.animator.SetBool("IsCuring", false);
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }

        // Random.Range(0, 10) yields 0 to 9, so castSkillProbability acts as tenths: 3 lets rolls
        // 0, 1 and 2 through, a 30% chance. A value of 10 or more always passes, and 0 or less
        // never does.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast ||
                skillTimer < cureInterval ||
                aiEffect.CheckTremble() ||
                aiEffect.CheckStun() ||
                Random.Range(0, 10) >= castSkillProbability)
        {
            return ;
        }

        if (!aiHealth.CheckHealthFull())
        {
            skillTimer = 0;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);
            networkAnimator.animator.SetFloat("IdleTime", cureInterval);
            networkAnimator.animator.SetBool("IsCuring", true);
        }
    }

    public bool CheckCure()
    {
        // A unit in the Cure state that is not stunned plays the cure hit sound on every client
        // and reports true; DiveAttackDamage then skips all damage.
        if (CheckCurrentAnimatorState("Cure") &&
                !aiEffect.CheckStun())
        {
            RpcPlayCureHitSound();
            return true;
        }
        return false;
    }

    bool CheckCurrentAnimatorState(string name)
    {
        // Only animator layer 0 is checked.
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    [ClientRpc]
    void RpcPlayCureHitSound()
    {
        audioSource.clip = cureHitSound;
        audioSource.Play();
    }

    /// <summary>
    /// Clears the same parameters as the exit path but leaves the polling running, so a later poll
    /// can cast again.
    /// </summary>
    public void LoseCure()
    {
        networkAnimator.animator.SetFloat("IdleTime", 0.0f);
        networkAnimator.animator.SetBool("IsCuring", false);
        if (CheckCurrentAnimatorState("Cure"))
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
    }
}
