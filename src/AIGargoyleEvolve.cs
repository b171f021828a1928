/*
 * Runs an AI gargoyle's evolve skill: a timed hardening into Physics or Magic, synced from server
 * to clients, that scales damage taken and recolours the body. CheckCastEvolve starts a repeating
 * CheckEvolving poll. After evolveInterval and a random roll, the poll picks one type at random.
 * The SyncVar hook plays the sound and swaps in the fade-in material, and on the server it
 * schedules LoseEvolve after evolveDuration. Update blends the material each frame toward the
 * target for the current type. Attackers and movement code query CheckEvolve, CheckGetEvolveDamage
 * and CheckEvolveFlee.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AIGargoyleEvolve : NetworkBehaviour 
{
    public AudioClip gargoyleEvolveSound;
    public Material materialFadein;
    public Material physicsMaterialFadeout;
    public Material magicMaterialFadeout;
    public SkinnedMeshRenderer meshRenderer;
    public float evolveDuration;
    public float evolveLerpTime;
    public float evolveResetMaterialDelay;
    public float checkSkillInterval;
    public float evolveInterval;
    public int castSkillProbability;
    AudioSource audioSource;
    Material initialMaterial;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;
    float skillTimer;
    enum GargoyleEvolveType { None, Physics, Magic };
    /// <summary>
    /// Holds a GargoyleEvolveType value: 0 None, 1 Physics, 2 Magic. Changes reach clients through
    /// the OnHookEvolve hook.
    /// </summary>
    [SyncVar (hook = "OnHookEvolve")] int evolveType;
    GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        initialMaterial = meshRenderer.material;
        skillTimer = evolveInterval;
    }

    void Update()
    {
        skillTimer += Time.deltaTime;
        Evolving();
    }

    void Evolving()
    {
        Material targetMaterial = null;
        if (evolveType == (int)GargoyleEvolveType.Physics)
            targetMaterial = physicsMaterialFadeout;
        else if (evolveType == (int)GargoyleEvolveType.Magic)
            targetMaterial = magicMaterialFadeout;
        else
            targetMaterial = materialFadein;

        // Each frame moves the material a fraction evolveLerpTime * deltaTime toward the target,
        // so it eases in gradually. For example, 2 at 60 fps is about 3% per frame. None blends
        // back toward the fade-in material.
        meshRenderer.material.Lerp(meshRenderer.material, 
                targetMaterial, evolveLerpTime * Time.deltaTime);
    }

    public void CheckCastEvolve(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckEvolving"))
            InvokeRepeating("CheckEvolving", checkSkillInterval, checkSkillInterval);
    }

    void CheckEvolving()
    {
        if (aiEffect.CheckDead() || 
                aiSkill.GetSkillSlot() != SkillSlot.Evolve ||
                aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckEvolving"))
                CancelInvoke("CheckEvolving");
            return ;
        }

        // Unlike the other skills, an evolve can start even while the unit is already in Cast
        // behaviour.
        if (skillTimer < evolveInterval ||
                aiEffect.CheckTremble() ||
                aiEffect.CheckStun() ||
                Random.Range(0, 10) >= castSkillProbability)
        {
            return ;
        }

        skillTimer = 0;
        aiMotion.StopNavMeshAgent();
        SetEvolve(true);
    }

    void SetEvolve(bool isEvolve)
    {
        if (isEvolve)
            evolveType = Random.Range(0, 2) + 1;
        else
            evolveType = 0;
    }

    void OnHookEvolve(int evolveTy)
    {
        // With a hook, UNet does not assign the new value on clients itself, so the hook stores
        // it.
        evolveType = evolveTy;
        if (evolveTy == (int)GargoyleEvolveType.Physics ||
                evolveTy == (int)GargoyleEvolveType.Magic)
        {
            // The material starts from the fade-in one and Evolving blends it toward the matching
            // fade-out material; a reset still pending from the last hardening is dropped.
            if (IsInvoking("ResetEvolveMaterial"))
                CancelInvoke("ResetEvolveMaterial");
            meshRenderer.material = materialFadein;
            audioSource.clip = gargoyleEvolveSound;
            audioSource.Play();
        }
        else
        {
            // On returning to None, the original material is restored after
            // evolveResetMaterialDelay, and cancelling first restarts that delay.
            if (IsInvoking("ResetEvolveMaterial"))
                CancelInvoke("ResetEvolveMaterial");
            Invoke("ResetEvolveMaterial", evolveResetMaterialDelay);
        }

        // Only the server schedules expiry; clients see it through the SyncVar change.
        if (isServer)
        {
            if (evolveTy == (int)GargoyleEvolveType.Physics ||
                    evolveTy == (int)GargoyleEvolveType.Magic)
            {
                if (IsInvoking("LoseEvolve"))
                    CancelInvoke("LoseEvolve");
                Invoke("LoseEvolve", evolveDuration);
            }
        }
    }

    void LoseEvolve()
    {
        // The check leaves an already cleared state untouched.
        if (evolveType == (int)GargoyleEvolveType.Physics ||
                evolveType == (int)GargoyleEvolveType.Magic)
        {
            SetEvolve(false);
        }
    }

    public void LoseEvolveServer()
    {
        // Clears the state at once without checking the type; a pending LoseEvolve later finds
        // None and does nothing.
        evolveType = (int)GargoyleEvolveType.None;
    }

    void ResetEvolveMaterial()
    {
        meshRenderer.material = initialMaterial;
    }

    public bool CheckEvolve()
    {
        return evolveType == (int)GargoyleEvolveType.Physics ||
            evolveType == (int)GargoyleEvolveType.Magic;
    }

    public int CheckGetEvolveDamage(bool isPhysicalAttack, int originalDamage)
    {
        // Each hardening halves one kind of attack and doubles the other. For example, against
        // Physics a physical 30 becomes 15 and a magical 30 becomes 60.
        if (evolveType == (int)GargoyleEvolveType.Physics)
        {
            return isPhysicalAttack ? originalDamage / 2 : originalDamage * 2;
        }
        else if (evolveType == (int)GargoyleEvolveType.Magic)
        {
            return !isPhysicalAttack ? originalDamage / 2 : originalDamage * 2;
        }

        return originalDamage;
    }

    /// <summary>
    /// Reports true when the current hardening is weak to the target's attack kind. Physics flees
    /// classes whose animator controller has a magic name, and Magic flees all others.
    /// </summary>
    public bool CheckEvolveFlee()
    {
        if (targetSpot == null)
            return false;

        // The target must carry an Animator with a controller; names are matched exactly.
        Animator animator = targetSpot.GetComponent<Animator>();
        string animName = animator.runtimeAnimatorController.name;
        bool playerIsMagic = (string.Equals(animName, "Mage") || 
                string.Equals(animName, "Necromancer")  || 
                string.Equals(animName, "Joker") ||
                string.Equals(animName, "Wizard"));
        if (evolveType == (int)GargoyleEvolveType.Physics)
        {
            return playerIsMagic ? true : false;
        }
        else if (evolveType == (int)GargoyleEvolveType.Magic)
        {
            return !playerIsMagic ? true : false;
        }

        return false;
    }
}
