/*
 * A server-spawned copy that faces a direction, fires bounce balls on its owner's behalf and later
 * expires. The server sets its owner, color and name after creating it, and color and name reach
 * every client through ClientRpc calls. SetTurning stores a direction, and FixedUpdate applies it
 * as the rigidbody's rotation on the server only. SetAttack fires a networked trigger, and its
 * BounceAttack step spawns a ball on the server that carries the owner's name.
 */
using UnityEngine;
using UnityEngine.Networking;

public class JokerDuplication : NetworkBehaviour {
    public GameObject bounceBall;
    public Transform shootPoint;
    public AudioClip jokerAttackSound;
    public AudioClip duplicationExpiredSound;
    public ParticleSystem arcaneCircleEffect;
    public float lifeTime;
    public float destroyDelay;
    public float turnLerpTime;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private Rigidbody rigbody;

    private Vector3 turnPosition;
    private string owner;
    private bool isExpired;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        rigbody = GetComponent<Rigidbody>();
        isExpired = false;
        // Each instance removes itself lifeTime seconds after starting, even if it is never
        // expired.
        Destroy(gameObject, lifeTime);
    }

    void FixedUpdate()
    {
        if (!isServer)
            return;

        // Skipped while no direction has been set, since LookRotation needs a nonzero vector.
        if(turnPosition != Vector3.zero)
        {
            rigbody.MoveRotation(CalcTurning());
        }
    }

    public void SetOwner(string name)
    {
        owner = name;
    }

    public void SetDuplicateColor(Color color)
    {
        // 소환진 색상 조절
        RpcSetDuplicateColor(color);
    }

    [ClientRpc]
    void RpcSetDuplicateColor(Color color)
    {
        // Alpha is forced to 1, so a translucent player color still gives an opaque circle.
        color.a = 1.0f;
        arcaneCircleEffect.startColor = color;

        if (arcaneCircleEffect.isPlaying)
            arcaneCircleEffect.Stop();

        // Stopping, clearing and replaying drops any particles already emitted in the old color.
        arcaneCircleEffect.Clear();
        arcaneCircleEffect.Play();
    }

    public string GetOwner()
    {
        return owner;
    }

    public void SetExpired()
    {
        // Repeated calls return here, so the expiry sound and delayed destroy are sent only once.
        if (isExpired)
            return;

        isExpired = true;
        RpcJokerDuplicationExpired();
    }

    public bool GetExpired()
    {
        return isExpired;
    }

    [ClientRpc]
    void RpcJokerDuplicationExpired()
    {
        audioSource.clip = duplicationExpiredSound;
        audioSource.Play();
        
        // Waiting destroyDelay seconds keeps the AudioSource alive while the expiry clip plays.
        Destroy(gameObject, destroyDelay);
    }

    void BounceAttack()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = jokerAttackSound;
        audioSource.Play();

        // Every client hears the attack, but only the server creates the ball, so each attack
        // spawns one ball.
        if (isServer)
        {
            GameObject spawnBounceBall =
                Instantiate(bounceBall, shootPoint.position, shootPoint.rotation) as GameObject;

            BounceBall bindScript = spawnBounceBall.GetComponent<BounceBall>();
            // The owner is set on the ball before it is spawned.
            bindScript.SetBounceBallOwner(owner);

            NetworkServer.Spawn(spawnBounceBall);
        }
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    public void SetAttack()
    {
        Animating();
    }

    public void SetTurning(Vector3 playerToTurning)
    {
        turnPosition = playerToTurning;
    }

    Quaternion CalcTurning()
    {
        return Quaternion.LookRotation(turnPosition);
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
