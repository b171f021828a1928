/*
 * A networked totem that locks onto the nearest living player or AI around it and shocks it
 * repeatedly until the target dies, leaves range, or the totem expires. On the server, TotemShock
 * picks a target into shockTargetServer and starts the repeating TakeShockDamage. Through
 * RpcShockTarget, TotemShock, TakeShockDamage and ClearShock tell clients by name which object the
 * beam should follow. Every instance runs Shocking each frame from Update to aim, size, play or
 * stop the beam based on shockTargetClient.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ShockTotem : NetworkBehaviour
{
    public ParticleSystem shockTotemEffect;
    public float lifeTime;
    public float destroyDelay;
    public float initDelay;
    public float activateInterval;
    public float totemRadius;
    public float shockDamageRate;
    public float shockInitialDelay;
    public float shockBaseLength;
    public int shockDamage;

    GameObject shockTargetClient;
    GameObject shockTargetServer;

    AudioSource audioSource;
    AudioSource audioSourceShock;
    Rigidbody rigbody;
    string owner;

    bool isExpired;


    /// <summary>
    /// The repeat starts on every client, but TotemShock returns early unless on the server; the
    /// lifeTime destroy applies even if the totem never expires.
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        audioSourceShock = shockTotemEffect.GetComponent<AudioSource>();
            rigbody = GetComponent<Rigidbody>();

        isExpired = false;
        InvokeRepeating("TotemShock", initDelay, activateInterval);
        Destroy(gameObject, lifeTime);
    }

    private void Update()
    {
        Shocking();
    }

    public void SetOwner(string name)
    {
        owner = name;
    }

    public string GetOwner()
    {
        return owner;
    }

    public void SetExpired()
    {
        if (isExpired)
        {
            //already done setexpired
            return;
        }
        // ClearShock runs before the expiry RPC so the damage repeat stops and clients drop the
        // beam target.
        isExpired = true;
        ClearShock();
        RpcShockTotemExpired();
    }

    public bool GetExpired()
    {
        return isExpired;
    }

    [ClientRpc]
    void RpcShockTotemExpired()
    {
        // Plays whatever clip is already assigned to the main AudioSource.
        audioSource.Play();
        if (IsInvoking("TotemShock"))
        {
            CancelInvoke("TotemShock");
        }
        rigbody.isKinematic = false;
        rigbody.useGravity = true;
        Destroy(gameObject, destroyDelay);
    }
    
    void TotemShock()
    {
        if (!isServer)
        {
            return;
        }

        // While a shock is running no new target is picked, so the totem keeps one target until
        // that repeat is cancelled.
        if (IsInvoking("TakeShockDamage"))
        {
            return;
        }

        GameObject target = null;
        // Zero means no candidate yet; after that, only a smaller squared distance replaces the
        // current best.
        float minSqrDistance = 0f;

        Collider[] cols = Physics.OverlapSphere(transform.position, totemRadius);

        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i].name == owner)
            {
                continue;
            }

            PlayerHealth pHealth = cols[i].GetComponent<PlayerHealth>();
            AIHealth aiHealth = cols[i].GetComponent<AIHealth>();

            if ((pHealth != null && !pHealth.CheckDead()) || (aiHealth != null && !aiHealth.CheckDead()))
            {
                Vector3 delta = cols[i].transform.position - transform.position;
                // Height is ignored, so range is a flat circle: with radius 5, a target 3 and 4
                // units away horizontally has sqrMagnitude 25, which fails the strict test against
                // 25.
                delta.y = 0;
                if(delta.sqrMagnitude < totemRadius * totemRadius)
                {
                    float sqrDistance = delta.sqrMagnitude;
                    if (minSqrDistance == 0 || sqrDistance < minSqrDistance)
                    {
                        minSqrDistance = sqrDistance;
                        target = cols[i].gameObject;
                    }
                }
            }
        }

        // attack
        if(target != null)
        {
            // The repeat is started only once; shockInitialDelay is the wait before the first hit
            // and shockDamageRate the gap between hits.
            shockTargetServer = target;
            if (shockTargetServer != null && !IsInvoking("TakeShockDamage"))
            {
                InvokeRepeating("TakeShockDamage", shockInitialDelay, shockDamageRate);
            }
            RpcShockTarget(target.name);
        }

    }

    /// <summary>
    /// Cursed targets take double the evolve-adjusted damage, so 10 becomes 20. A kill credits the
    /// owner, clears the beam and stops the repeat. A target that is already dead or gone only
    /// stops it.
    /// </summary>
    void TakeShockDamage()
    {
        if (shockTargetServer == null)
        {
            ClearShock();
            return;
        }

        PlayerHealth pHealth = shockTargetServer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = shockTargetServer.GetComponent<AIHealth>();

        int damage = shockDamage;

        GargoyleEvolve gargoyleEvolve = shockTargetServer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = shockTargetServer.GetComponent<AIGargoyleEvolve>();
        if (gargoyleEvolve != null)
        {
            damage = gargoyleEvolve.CheckGetEvolveDamage(false, shockDamage);
        }
        else if (aiGargoyleEvolve != null)
        {
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, shockDamage);
        }

        if (pHealth != null)
        {
            if (!pHealth.CheckDead())
            {
                PlayerEffect pEffect = shockTargetServer.GetComponent<PlayerEffect>();
                if (pHealth.TakeDamage(pEffect != null && pEffect.CheckCurse() ? damage * 2 : damage))
                {
                    // The owner is looked up by name at the moment of the kill; if it no longer
                    // exists, no kill is credited but the shock still ends.
                    GameObject ownerObj = GameObject.Find(owner);
                    if (ownerObj != null)
                    {
                        PlayerScore playerScore = ownerObj.GetComponent<PlayerScore>();
                        AIScore aiScore = ownerObj.GetComponent<AIScore>();
                        if (playerScore != null)
                        {
                            playerScore.AddKill();
                        }
                        else
                        {
                            aiScore.AddKill();
                        }
                    }
                    RpcShockTarget(string.Empty);
                    if (IsInvoking("TakeShockDamage"))
                    {
                        CancelInvoke("TakeShockDamage");
                    }
                }
            }
            else
            {
                RpcShockTarget(string.Empty);
                if (IsInvoking("TakeShockDamage"))
                {
                    CancelInvoke("TakeShockDamage");
                }
            }
        }
        else
        {
            // Reached when the target has no PlayerHealth; TotemShock only picks targets with
            // PlayerHealth or AIHealth, so AIHealth is expected here.
            if (!aiHealth.CheckDead())
            {
                AIEffect aiEffect = shockTargetServer.GetComponent<AIEffect>();
                if (aiHealth.TakeDamage(aiEffect != null && aiEffect.CheckCurse() ? damage * 2 : damage))
                {
                    GameObject ownerObj = GameObject.Find(owner);
                    if (ownerObj != null)
                    {
                        PlayerScore playerScore = ownerObj.GetComponent<PlayerScore>();
                        AIScore aiScore = ownerObj.GetComponent<AIScore>();
                        if (playerScore != null)
                        {
                            playerScore.AddKill();
                        }
                        else
                        {
                            aiScore.AddKill();
                        }
                    }
                    RpcShockTarget(string.Empty);
                    if (IsInvoking("TakeShockDamage"))
                    {
                        CancelInvoke("TakeShockDamage");
                    }
                }
            }
            else
            {
                RpcShockTarget(string.Empty);
                if (IsInvoking("TakeShockDamage"))
                {
                    CancelInvoke("TakeShockDamage");
                }
            }
        }
    }

    [ClientRpc]
    void RpcShockTarget(string targetName)
    {
        // An empty name clears the target; any other name is resolved locally, and a failed lookup
        // gives null, which Shocking treats as no target.
        shockTargetClient = (targetName == string.Empty) ? null : GameObject.Find(targetName);
    }

    void Shocking()
    {
        // stop to play shock effect and sound.
        if(shockTargetClient == null)
        {
            // With no target, the beam particles and their sound are stopped and nothing else
            // happens this frame.
            if (shockTotemEffect.isPlaying)
            {
                shockTotemEffect.Stop();
            }
            if (audioSourceShock.isPlaying)
            {
                audioSourceShock.Stop();
            }
            return;
        }

        Vector3 delta = shockTargetClient.transform.position - transform.position;
        delta.y = 0;
        // The same flat range test as TotemShock runs every frame, so a target that moves out of
        // range is dropped.
        if (delta.sqrMagnitude < totemRadius * totemRadius)
        {
            Quaternion rot = Quaternion.LookRotation(delta);
            shockTotemEffect.transform.rotation = rot;
            shockTotemEffect.startSize = CalcStartSize(delta.sqrMagnitude);
            // Starting only from a stopped state keeps the particle system from restarting every
            // frame.
            if (shockTotemEffect.isStopped)
            {
                if(!audioSourceShock.isPlaying)
                {
                    audioSourceShock.Play();
                }
                shockTotemEffect.Play();
            }
        }
        else
        {
            if (shockTotemEffect.isPlaying)
            {
                // clear if target escaped
                if(isServer)
                {
                    // Only the server can cancel the damage repeat; the RPC inside ClearShock then
                    // clears shockTargetClient on clients.
                    ClearShock();
                }
                shockTotemEffect.Stop();
                if (audioSourceShock.isPlaying)
                {
                    audioSourceShock.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Returns (n + 1) / shockBaseLength, where n is the largest integer below totemRadius with n*n
    /// &lt;= sqrDistance. With totemRadius 5, shockBaseLength 2 and sqrDistance 10, i = 0..3 pass
    /// and i = 4 fails (16 &gt; 10), giving 4 / 2 = 2. A totemRadius of 0 or less returns 0.
    /// </summary>
    float CalcStartSize(float sqrDistance)
    {
        float distance = 0f;
        for (int i = 0; i < totemRadius; i++)
        {
            if (sqrDistance >= i * i)
            {
                distance = (i + 1) / shockBaseLength;
            }
            else
            {
                break;
            }
        }
        return distance;
    }

    void ClearShock()
    {
        // When no shock is running the cancel is skipped, but the empty-name RPC still clears the
        // client target.
        if (IsInvoking("TakeShockDamage"))
        {
            CancelInvoke("TakeShockDamage");
        }
        RpcShockTarget(string.Empty);
    }

    public void SetUniqueName(string name)
    {
        RpcSetUniqueName(name);
    }

    [ClientRpc]
    void RpcSetUniqueName(string name)
    {
        transform.name = name;
    }
}
