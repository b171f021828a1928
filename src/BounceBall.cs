/*
 * Drives a networked projectile whose visible body is the first particle of its particle system,
 * with the trigger collider moved onto that particle every frame. On the server, OnTriggerEnter
 * resolves contacts with players, AI, totems, summoned guards and duplicates. A hit that consumes
 * the ball marks it expired and calls RpcTriggerEnter, so each client plays the impact sound,
 * clears the effect and destroys the object. While the ball lives, the server repeatedly sends the
 * particle's position and velocity to clients. SetBounceBallOwner has to run on the server before
 * spawning, so hits skip the caster and kills are credited.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BounceBall : NetworkBehaviour
{
    /// <summary>
    /// Base damage per hit; a Gargoyle evolve component on the target may replace it before it is
    /// applied.
    /// </summary>
    public int hitDamage;
    /// <summary>
    /// Distance stepped back along the particle's travel direction to get the point handed to block
    /// checks.
    /// </summary>
    public float collideOffset;
    /// <summary>
    /// Seconds the object lingers after an impact, and extra time added to the particle lifetime
    /// for the fallback destroy.
    /// </summary>
    public float destroyDelay;
    /// <summary>
    /// Seconds between syncs sent from the server, and also the delay before the first one.
    /// </summary>
    public float syncInterval;

    AudioSource audioSource;
    ParticleSystem bounceBallEffect;
    SphereCollider sphereCollider;
    /// <summary>
    /// One-slot buffer for the lead particle; refilled by GetParticles in Update and
    /// OnTriggerEnter, and read by SyncBounceBall.
    /// </summary>
    ParticleSystem.Particle[] bounceBallParticles;
    /// <summary>
    /// Name of the casting GameObject, compared with hit objects' names and looked up to credit
    /// kills; it is a plain field, so it is known only where SetBounceBallOwner ran.
    /// </summary>
    string owner;
    /// <summary>
    /// Set on the server once the ball is consumed, so later contacts do nothing.
    /// </summary>
    bool isExpired;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        bounceBallEffect = GetComponent<ParticleSystem>();
        sphereCollider = GetComponent<SphereCollider>();

        isExpired = false;
        // Fallback removal: the ball is destroyed after its particle lifetime plus destroyDelay,
        // even if it never hits anything.
        Destroy(gameObject, bounceBallEffect.startLifetime + destroyDelay);
    }

    void Start()
    {
        bounceBallParticles = new ParticleSystem.Particle[1];
        // Only the server drives syncing; the IsInvoking check avoids scheduling a second
        // repeating call.
        if (isServer && !IsInvoking("SyncBounceBall"))
        {
            // Call SyncBounceBall() function in every syncInterval
            InvokeRepeating("SyncBounceBall", syncInterval, syncInterval);
        }
    }

    void Update()
    {
        // With no live particle (not yet emitted or already cleared) the collider stays where it
        // was.
        if (bounceBallEffect.GetParticles(bounceBallParticles) == 0)
        {
            return;
        }

        // Particle positions are used as local offsets here, so the collider follows the visible
        // ball.
        sphereCollider.center = bounceBallParticles[0].position;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!isServer)
        {
            return;
        }

        if (other.isTrigger)
        {
            return;
        }

        // Refreshes the buffer so the collide point below uses this frame's particle; with no
        // particle there is nothing to resolve.
        if (bounceBallEffect.GetParticles(bounceBallParticles) == 0)
        {
            return;
        }

        // An expired ball ignores further contacts, so one ball consumed by a hit cannot also
        // damage a second target.
        if (isExpired)
        {
            return;
        }

        PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
        AIHealth aiHealth = other.GetComponent<AIHealth>();
        WarriorBlock damageBlockBefore = other.GetComponent<WarriorBlock>();
        int newHitDamage = hitDamage;

        GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = other.GetComponent<AIGargoyleEvolve>();
        // The player evolve component is checked first; the AI variant is consulted only when it
        // is absent.
        if (gargoyleEvolve != null)
        {
            newHitDamage = gargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
        }
        else if (aiGargoyleEvolve != null)
        {
            newHitDamage = aiGargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
        }

        // Set the first particle(essence) as the collide position
        Vector3 collideVel = bounceBallParticles[0].velocity.normalized * collideOffset;
        // Example: velocity (0,0,5) and collideOffset 0.5 give collideVel (0,0,0.5); a particle at
        // local (0,0,3) yields (0,0,2.5), half a unit back along its path, then converted to world
        // space.
        Vector3 collidePos = transform.TransformPoint(bounceBallParticles[0].position - collideVel);

        if (playerHealth != null)
        {
            // A WarriorBlock that reports blocking at the collide point absorbs the ball: no
            // damage, and the ball stays alive.
            if (damageBlockBefore == null || !damageBlockBefore.CheckBlocking(collidePos))
            {
                // The caster's own collider is matched by name and ignored, so the ball passes
                // through them without expiring.
                if (other.name != owner)
                {
                    // TakeDamage returning true counts as a kill and is credited to the owner.
                    if (playerHealth.TakeDamage(newHitDamage))
                    {
                        CheckAddKill();
                    }
                    // Expiring first stops any further hits on the server; the RPC then ends the
                    // ball on every client.
                    isExpired = true;
                    RpcTriggerEnter();
                }
            }
        }
        else if (aiHealth != null)
        {
            if (damageBlockBefore == null || !damageBlockBefore.CheckBlocking(collidePos))
            {
                if (other.name != owner)
                {
                    if (aiHealth.TakeDamage(newHitDamage))
                    {
                        CheckAddKill();
                    }
                    isExpired = true;
                    RpcTriggerEnter();
                }
            }
        }
        else if (other.GetComponent<QuakeTotem>() != null)
        {
            // Totems are expired but the ball is not, so it keeps going past them.
            other.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (other.GetComponent<FireTotem>() != null)
        {
            other.GetComponent<FireTotem>().SetExpired();
        }
        else if (other.GetComponent<ShockTotem>() != null)
        {
            other.GetComponent<ShockTotem>().SetExpired();
        }
        else if (other.GetComponent<PlantGuard>() != null)
        {
            // Summoned guards end the ball on hit, as a player or AI does.
            other.GetComponent<PlantGuard>().SetExpired(1);
            isExpired = true;
            RpcTriggerEnter();
        }
        else if (other.GetComponent<WolfGuard>() != null)
        {
            other.GetComponent<WolfGuard>().SetExpired(1);
            isExpired = true;
            RpcTriggerEnter();
        }
        else if (other.GetComponent<BearGuard>() != null)
        {
            other.GetComponent<BearGuard>().SetExpired(1);
            isExpired = true;
            RpcTriggerEnter();
        }
        else
        {
            JokerDuplication jokerDup = other.GetComponent<JokerDuplication>();
            // Duplicates belonging to the caster are ignored, so the ball passes through its
            // owner's copies.
            if (jokerDup != null && owner != jokerDup.GetOwner())
            {
                jokerDup.SetExpired();
                isExpired = true;
                RpcTriggerEnter();
            }
        }
    }


    [ClientRpc]
    void RpcTriggerEnter()
    {
        audioSource.Play();
        // Clearing the particles also makes Update and OnTriggerEnter find no particle, so the
        // collider stops following and no more hits are resolved.
        bounceBallEffect.Clear();

        // Without this, RpcSyncBounceBall would keep writing the buffered particle back into the
        // cleared effect.
        if (IsInvoking("SyncBounceBall"))
        {
            CancelInvoke("SyncBounceBall");
        }
        // The short delay gives the impact sound time to play before the object is removed.
        Destroy(gameObject, destroyDelay);
    }

    public void SetBounceBallOwner(string name)
    {
        owner = name;
    }

    void CheckAddKill()
    {
        // An empty owner gives no credit; the owner is found by GameObject name and is expected to
        // carry PlayerScore or AIScore.
        if (owner != string.Empty)
        {
            GameObject obj = GameObject.Find(owner);
            if (obj == null)
            {
                return;
            }
            PlayerScore playerScore = obj.GetComponent<PlayerScore>();
            AIScore aiScore = obj.GetComponent<AIScore>();
            if (playerScore != null)
            {
                playerScore.AddKill();
            }
            else
            {
                aiScore.AddKill();
            }
        }
    }

    /// <summary>
    /// Sends the particle as last read into the buffer by Update or OnTriggerEnter; it does not
    /// query the particle system itself.
    /// </summary>
    void SyncBounceBall()
    {
        if (bounceBallParticles.Length > 0)
        {
            RpcSyncBounceBall(bounceBallParticles[0].position, bounceBallParticles[0].velocity);
        }
    }

    [ClientRpc]
    void RpcSyncBounceBall(Vector3 position, Vector3 velocity)
    {
        // Clients overwrite their lead particle with the server's values and push it back into the
        // effect, correcting drift.
        for (int i = 0; i < bounceBallParticles.Length; i++)
        {
            bounceBallParticles[i].position = position;
            bounceBallParticles[i].velocity = velocity;
        }
        bounceBallEffect.SetParticles(bounceBallParticles, bounceBallParticles.Length);
    }
}
