using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Health of a computer-controlled fighter. Only the hit that kills returns true, so callers credit
/// one kill; a dead AI takes no more damage. Death reaches every peer through AIEffect.SetDead.
/// </summary>
public class AIHealth : NetworkBehaviour
{
    public AudioClip hitSound;
    public int maxHealth;
    public float cureHealthRate;            // Health restored a second while a gargoyle's Cure state plays

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    AIEffect aiEffect;
    int health;
    float cureHealth;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiEffect = GetComponent<AIEffect>();
        health = maxHealth;
    }

    [ServerCallback]
    void Update()
    {
        if (CheckDead() || !networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName("Cure"))
        {
            return;
        }

        // Whole points are restored as the rate adds them up, never past maxHealth.
        cureHealth += cureHealthRate * Time.deltaTime;
        health = Mathf.Min(health + (int)cureHealth, maxHealth);
        cureHealth -= (int)cureHealth;
    }

    /// <summary>
    /// The damage is taken as given; callers have already applied block, cure, evolve and curse.
    /// </summary>
    public bool TakeDamage(int damage)
    {
        if (CheckDead())
        {
            return false;
        }

        health -= damage;
        if (health > 0)
        {
            return false;
        }

        // A gargoyle's cure and hardening end with it, as a player orge's forms do.
        AIGargoyleCure aiGargoyleCure = GetComponent<AIGargoyleCure>();
        AIGargoyleEvolve aiGargoyleEvolve = GetComponent<AIGargoyleEvolve>();
        if (aiGargoyleCure != null)
        {
            aiGargoyleCure.LoseCure();
        }
        if (aiGargoyleEvolve != null && aiGargoyleEvolve.CheckEvolve())
        {
            aiGargoyleEvolve.LoseEvolveServer();
        }

        aiEffect.ClearEffects();
        RpcDie();
        return true;
    }

    [ClientRpc]
    void RpcDie()
    {
        aiEffect.SetDead(true);
    }

    public bool CheckDead()
    {
        return health <= 0;
    }

    public bool CheckHealthFull()
    {
        return health >= maxHealth;
    }

    /// <summary>
    /// Health and its maximum are scaled by the factor and scaled back with the same factor, so the
    /// avatar and slinger forms can share it.
    /// </summary>
    public void SetOrgeAvatarHealth(bool isAvatar, float healthFactor)
    {
        float factor = isAvatar ? healthFactor : 1f / healthFactor;
        health = Mathf.RoundToInt(health * factor);
        maxHealth = Mathf.RoundToInt(maxHealth * factor);
    }

    public void PlayHitSound()
    {
        audioSource.clip = hitSound;
        audioSource.Play();
    }
}
