/*
 * Places a stationary turret that repeatedly fires a spell at one nearby living player or AI other
 * than its owner. PreStartClient schedules TotemFire on a repeat and also schedules a lifetime
 * destroy. On the server, each tick spawns at most one FireTotemSpell carrying the totem's owner,
 * then tells clients to play the fire sound. SetExpired ends the totem early, once: clients stop
 * firing, let it fall under gravity and destroy it after destroyDelay.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FireTotem : NetworkBehaviour
{
    public GameObject fireTotemSpell;
    public AudioClip totemFireSound;
    public AudioClip totemExpiredSound;
    public Transform shootPoint;
    public float lifeTime;
    public float destroyDelay;
    public float initDelay;
    public float activateInterval;
    public float totemRadius;
    private AudioSource audioSource;
    private Rigidbody rigbody;
    private string owner;
    private bool isExpired;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        rigbody = GetComponent<Rigidbody>();
        isExpired = false;

        // With initDelay 1 and activateInterval 2, TotemFire runs at 1, 3 and 5 seconds until it
        // is cancelled or the object is destroyed.
        InvokeRepeating("TotemFire", initDelay, activateInterval);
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
        // Prevents the expiry RPC from being sent twice when several hits arrive.
        if (isExpired == true)
            return;

        isExpired = true;
        RpcFireTotemExpired();
    }

    public bool GetExpired()
    {
        return isExpired;
    }

    [ClientRpc]
    void RpcFireTotemExpired()
    {
        audioSource.clip = totemExpiredSound;
        audioSource.Play();

        if (IsInvoking("TotemFire") == true)
            CancelInvoke("TotemFire");

        rigbody.isKinematic = false;
        rigbody.useGravity = true;
        Destroy(gameObject, destroyDelay);
    }

    void TotemFire()
    {
        // Every instance runs the repeat, but only the server chooses targets and spawns spells.
        if (isServer == false)
            return;

        Collider[] cols = Physics.OverlapSphere(transform.position, totemRadius);
        int i;
        for (i = 0; i < cols.Length; i++)
        {
            // Colliders are matched to the owner by object name, so the caster is never targeted.
            if (cols[i].name == owner)
                continue;

            PlayerHealth target = cols[i].GetComponent<PlayerHealth>();
            AIHealth aITarget = cols[i].GetComponent<AIHealth>();

            // && binds tighter than ||, so either a living player or a living AI qualifies.
            if (target != null && target.CheckDead() == false || aITarget != null && aITarget.CheckDead() == false)
            {
                Vector3 shootPosition = cols[i].transform.position - transform.position;
                // Zeroing y keeps the aim horizontal.
                shootPosition.y = 0.0f;
                GameObject fireTotem = (GameObject)Instantiate(fireTotemSpell, shootPoint.position, Quaternion.LookRotation(shootPosition));
                FireTotemSpell newFireTotemSpell = fireTotem.GetComponent<FireTotemSpell>();
                newFireTotemSpell.SetOwner(owner);
                NetworkServer.Spawn(fireTotem);
                RpcTotemFire();
                // Only the first qualifying collider is shot at on each tick.
                break;
            }
        }
    }

    [ClientRpc]
    void RpcTotemFire()
    {
        audioSource.clip = totemFireSound;
        audioSource.Play();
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
