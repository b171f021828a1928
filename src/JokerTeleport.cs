/*
 * Moves a player instantly toward a chosen ground point and stops short of any obstacle on the
 * way. An exact-zero timer value starts the move, and a horizontal raycast may shorten the target.
 * The server is told the departure point, so every client plays the sound and effect there. The
 * rigidbody stays kinematic while the position is forced again and again, until an unlock timer
 * restores physics.
 */
using UnityEngine;
using UnityEngine.Networking;

public class JokerTeleport : NetworkBehaviour {
    public AudioClip jokerTeleportSound;
    public GameObject teleportEffectInstance;
    public float collideOffset;
    public float rayHeight;
    public float teleportEffectHeight;

    private AudioSource audioSource;
    private Rigidbody rigbody;

    private Vector3 teleportPosition;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        rigbody = GetComponent<Rigidbody>();
        teleportPosition = Vector3.zero;
    }

    public void SetTeleport(float teleportTm, Vector3 teleportPos)
    {
        if (teleportTm == 0)
        {
            teleportPosition = teleportPos;
            Teleport();
        }
    }

    void Teleport()
    {
        Vector3 playerToPointDirection = teleportPosition - transform.position;
        playerToPointDirection.y = 0;

        // 순간이동 가는 길의 벽과 충돌 감지 및 벽 반대 방향으로 피하기
        Ray collisionRay = new Ray();
        RaycastHit collisionHit;
        Vector3 collisionOffset;

        collisionRay.origin = new Vector3(transform.position.x, rayHeight, transform.position.z);
        collisionRay.direction = playerToPointDirection.normalized;

        // Example: from (0,0,0) toward (10,0,0), with a hit at x 6 and collideOffset 1, the target
        // becomes (5,0,0). With no hit, the target keeps the given point, including its height.
        if (Physics.Raycast(collisionRay, out collisionHit, playerToPointDirection.magnitude))
        {
            collisionOffset = collisionRay.direction * collideOffset;
            teleportPosition = collisionHit.point - collisionOffset;
            teleportPosition.y = 0;
        }

        // The position before the move is sent, so the effect appears where the player left.
        CmdTeleport(transform.position);

        // 이동 락
        rigbody.isKinematic = true;

        if (!IsInvoking("SetTeleportPosition"))
        {
            // Reapplies the target at roughly 0, 0.1, 0.2 and 0.3 seconds, before the unlock at
            // 0.32 seconds.
            InvokeRepeating("SetTeleportPosition", 0.0f, 0.1f);
        }

        if (IsInvoking("TeleportUnlock"))
        {
            // Restarting the unlock timer means a second teleport within 0.32 seconds extends the
            // lock from that moment.
            CancelInvoke("TeleportUnlock");
        }

        Invoke("TeleportUnlock", 0.32f);
    }

    [Command]
    void CmdTeleport(Vector3 position)
    {
        RpcTeleport(position);
    }

    [ClientRpc]
    void RpcTeleport(Vector3 position)
    {
        audioSource.clip = jokerTeleportSound;
        audioSource.Play();
        
        GameObject TeleportEffect = Instantiate(teleportEffectInstance,
            new Vector3(position.x, teleportEffectHeight, position.z),
            Quaternion.LookRotation(transform.up)) as GameObject;

        // The effect lasts as long as its particles' start lifetime.
        Destroy(TeleportEffect, TeleportEffect.GetComponent<ParticleSystem>().startLifetime);
    }

    void SetTeleportPosition()
    {
        rigbody.MovePosition(teleportPosition);
        transform.position = teleportPosition;
    }

    void TeleportUnlock()
    {
        if (IsInvoking("SetTeleportPosition"))
        {
            CancelInvoke("SetTeleportPosition");
        }

        rigbody.isKinematic = false;
    }
}
