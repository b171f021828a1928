/*
 * A networked totem that periodically pushes back everything around it, damages only cursed
 * players and AI, and then expires. PreStartClient schedules TotemQuake on each instance, but only
 * the server runs its body. The server scans a sphere, sends each pushed object's name through
 * RpcAddExplosionForce, and fires RpcTotemQuake for the effect and sound. Clients resolve objects
 * by name, so SetUniqueName and SetOwner must give names GameObject.Find can match. SetExpired
 * sends RpcQuakeTotemExpired once, stopping the pulses and dropping the totem before it is
 * destroyed.
 */
using UnityEngine;
using UnityEngine.Networking;

public class QuakeTotem : NetworkBehaviour
{
    public ParticleSystem quakeTotemEffect;
    public AudioClip totemQuakeSound;
    public AudioClip totemExpiredSound;
    public float lifeTime;
    public float destroyDelay;
    public float initDelay;
    public float activateInterval;
    public float totemRadius;
    public float quakeTotemForce;
    public int quakeTotemDamage;

    AudioSource audioSource;
    Rigidbody rigbody;
    string owner;

    bool isExpired;


    /// <summary>
    /// Runs on clients, including a host; the lifeTime destroy is scheduled here whether or not
    /// SetExpired is ever called.
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
            rigbody = GetComponent<Rigidbody>();

        isExpired = false;
        InvokeRepeating("TotemQuake", initDelay, activateInterval);
        Destroy(gameObject, lifeTime);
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
        // Setting the flag before the RPC makes later calls return early, so the expiry is sent
        // only once.
        isExpired = true;
        RpcQuakeTotemExpired();
    }

    public bool GetExpired()
    {
        return isExpired;
    }

    [ClientRpc]
    void RpcQuakeTotemExpired()
    {  
        audioSource.clip = totemExpiredSound;
        audioSource.Play();
        if (IsInvoking("TotemQuake"))
        {
            CancelInvoke("TotemQuake");
        }
        // Disabling kinematic mode and enabling gravity lets the expired totem fall, and
        // destroyDelay gives the expiry sound and the fall time before removal.
        rigbody.isKinematic = false;
        rigbody.useGravity = true;
        Destroy(gameObject, destroyDelay);
    }

    void TotemQuake()
    {
        if (!isServer)
        {
            return;
        }

        // Set only by a living player or AI, so when only guards are in range they get pushed
        // without the quake effect and sound.
        bool firstHit = false;

        Collider[] cols = Physics.OverlapSphere(transform.position, totemRadius);

        for (int i = 0; i < cols.Length; i++)
        {
            // The owner is matched by object name and is never pushed or damaged by its own totem.
            if (cols[i].name == owner)
            {
                continue;
            }

            PlayerHealth pHealth = cols[i].GetComponent<PlayerHealth>();
            AIHealth aiHealth = cols[i].GetComponent<AIHealth>();

            PlayerEffect pEffect = cols[i].GetComponent<PlayerEffect>();
            AIEffect aiEffect = cols[i].GetComponent<AIEffect>();

            // A gargoyle component on the target may replace the base damage; GargoyleEvolve is
            // checked before AIGargoyleEvolve.
            int damage = quakeTotemDamage;

            GargoyleEvolve gargoyleEvolve = cols[i].GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve aiGargoyleEvolve = cols[i].GetComponent<AIGargoyleEvolve>();
            if (gargoyleEvolve != null)
            {
                damage = gargoyleEvolve.CheckGetEvolveDamage(false, quakeTotemDamage);
            }
            else if (aiGargoyleEvolve != null)
            {
                damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, quakeTotemDamage);
            }


            if (pHealth != null && !pHealth.CheckDead())
            {
                firstHit = true;
                RpcAddExplosionForce(cols[i].name);
                // Every living player is pushed, but damage is dealt only while PlayerEffect
                // reports a curse; TakeDamage returning true counts as a kill.
                if (pEffect != null && pEffect.CheckCurse())
                {
                    if(pHealth.TakeDamage(damage))
                    {
                        CheckAddKill();
                    }
                }
            }
            else if (aiHealth != null && !aiHealth.CheckDead())
            {
                firstHit = true;
                RpcAddExplosionForce(cols[i].name);
                if (aiEffect != null && aiEffect.CheckCurse())
                {
                    if (aiHealth.TakeDamage(damage))
                    {
                        CheckAddKill();
                    }
                }
            }
            else if (cols[i].GetComponent<PlantGuard>() != null)
            {
                RpcAddExplosionForce(cols[i].name);
            }
            else if (cols[i].GetComponent<WolfGuard>() != null)
            {
                RpcAddExplosionForce(cols[i].name);
            }
            else if (cols[i].GetComponent<BearGuard>() != null)
            {
                RpcAddExplosionForce(cols[i].name);
            }
        }

        //if something hit
        if(firstHit)
        {
            RpcTotemQuake();
        }
    }

    [ClientRpc]
    void RpcAddExplosionForce(string name)
    {
        // Each client looks the target up by name, so the name must be unique for the right object
        // to be pushed.
        GameObject target = GameObject.Find(name);
        if(target == null)
        {
            return; 
        }
        Rigidbody targetRigbody = target.GetComponent<Rigidbody>();
        if(targetRigbody != null)
        {
            // Objects with a NavMeshAgent get half the force, so 800 becomes 400, applied from the
            // totem's position with falloff over totemRadius.
            targetRigbody.AddExplosionForce(target.GetComponent<NavMeshAgent>() == null ? quakeTotemForce : quakeTotemForce/2, transform.position, totemRadius);
        }
    }

    [ClientRpc]
    void RpcTotemQuake()
    {
        if (quakeTotemEffect.isStopped)
        {
            quakeTotemEffect.Play();
        }

        audioSource.clip = totemQuakeSound;
        audioSource.Play();
    }

    private void CheckAddKill()
    {
        // An empty owner earns no credit; a PlayerScore on the owner is credited first, otherwise
        // its AIScore.
        if(owner != string.Empty)
        {
            GameObject ownerObj = GameObject.Find(owner);
            if (ownerObj == null)
            {
                return;
            }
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
    }
    public void SetUniqueName(string name)
    {
        RpcSetUniqueName(name);
    }

    [ClientRpc]
    void RpcSetUniqueName(string name)
    {
        // Renaming on every client keeps the name-based lookups in the RPCs consistent with the
        // server.
        transform.name = name;
    }
}
