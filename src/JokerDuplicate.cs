/*
 * Drives a player's duplicate ability: an exact-zero timer value starts a networked animation
 * trigger, and Duplicate plays a sound and, on the local player only, asks the server to spawn a
 * JokerDuplication at the player's position and rotation. The server keeps one reference per
 * player, replaces any earlier copy, and gives each new copy the player's color and a numbered
 * name. CheckTurning stores the latest nonzero facing offset. CheckAttack sends that offset to the
 * server, which turns the copy toward the same point and makes it attack, but only while the copy
 * is within connectDistance on the horizontal plane.
 */
using UnityEngine;
using UnityEngine.Networking;

public class JokerDuplicate : NetworkBehaviour {
    public AudioClip duplicateSound;
    public GameObject duplicateInstance;
    public float connectDistance;
    public float sendTurnInterval;
    public float rayLength;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;

    /// <summary>
    /// Server-side reference to the newest copy; it compares equal to null before the first spawn
    /// and after Unity destroys the object.
    /// </summary>
    private GameObject jokerDuplication;
    private Vector3 playerToTurn;

    /// <summary>
    /// Suffix for copy names; it goes up by one on the server after each spawn.
    /// </summary>
    private int order;
    private bool isConnected;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        playerToTurn = Vector3.zero;
        order = 0;
        isConnected = false;
    }

    public void SetDuplicate(float duplicateTm)
    {
        // Only an exact zero starts the animation; any other value does nothing.
        if(duplicateTm == 0)
        {
            Animating();
        }
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsDuplicating");
    }

    void Duplicate()
    {
        networkAnimator.animator.ResetTrigger("IsDuplicating");
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = duplicateSound;
        audioSource.Play();

        // Every instance plays the sound, but only the owning client sends the command, so each
        // trigger makes one copy.
        if (isLocalPlayer)
            CmdSetDuplicate();
    }

    [Command]
    void CmdSetDuplicate()
    {
        // Destroying the earlier copy leaves at most one copy referenced per player.
        if(jokerDuplication != null)
        {
            Destroy(jokerDuplication);
        }

        jokerDuplication = 
            Instantiate(duplicateInstance, transform.position, transform.rotation) as GameObject;
        jokerDuplication.GetComponent<JokerDuplication>().SetOwner(transform.name);

        // Spawn comes before the color and name calls because both forward to ClientRpc calls, and
        // those reach clients only for spawned objects.
        NetworkServer.Spawn(jokerDuplication);

        // 분신의 색을 플레이어의 색으로 변경 시켜주고 유니크한 이름 붙여주기
        jokerDuplication.GetComponent<JokerDuplication>()
            .SetDuplicateColor(GetComponent<PlayerSetup>().GetPlayerColor());
        jokerDuplication.GetComponent<JokerDuplication>()
            .SetUniqueName(transform.name + "JokerDuplication" + order);
        // With a transform named A, copies are named AJokerDuplication0, then AJokerDuplication1,
        // and so on.
        order++;
    }

    public void CheckAttack(bool isAttacking)
    {
        if(isAttacking)
        {
            CmdCheckDuplicateAttack(playerToTurn);
        }
    }

    [Command]
    void CmdCheckDuplicateAttack(Vector3 playerToTurning)
    {
        if (jokerDuplication == null)
        {
            isConnected = false;
            return;
        }

        CheckConnect();

        if (isConnected)
        {
            // 몬스터 감지 및 턴
            Vector3 anotherEnemyPosition = transform.position + playerToTurning;
            Vector3 anotherEnemyDirection =
                anotherEnemyPosition - jokerDuplication.transform.position;
            anotherEnemyDirection.y = 0;

            jokerDuplication.GetComponent<JokerDuplication>().SetTurning(anotherEnemyDirection);
            jokerDuplication.GetComponent<JokerDuplication>().SetAttack();
        }
    }

    public void CheckTurning(Vector3 playerToTurning)
    {
        // A zero input keeps the last direction, so (1,0,0) followed by zero still leaves (1,0,0)
        // to aim with.
        playerToTurn = (playerToTurning != Vector3.zero) ? playerToTurning : playerToTurn;
    }

    void CheckConnect()
    {
        Vector3 directionToJoker = jokerDuplication.transform.position - transform.position;
        directionToJoker.y = 0;

        // Squared lengths avoid a square root; with connectDistance 4, an offset of (3,_,2) gives
        // 13 < 16, so the copy is connected. At exactly 4 it is not.
        isConnected = directionToJoker.sqrMagnitude < connectDistance * connectDistance;
    }
}
