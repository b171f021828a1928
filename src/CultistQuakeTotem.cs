/*
 * Lets a cultist character place a quake totem. SetQuakeTotem starts a networked animation
 * trigger, and QuakeTotem clears the triggers and plays the cast sound. Only the local player's
 * copy then sends the command that has the server spawn the totem.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CultistQuakeTotem : NetworkBehaviour
{
    public AudioClip cultistTotemSound;
    public GameObject quakeTotemInstance;
    public Transform totemPoint;
    public float quakeTotemHeight;
    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private int order;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        order = 0;
    }

    public void SetQuakeTotem(float quakeTotemTm)
    {
        // Only an exact zero starts the cast; for example, 0.5f does nothing.
        if (quakeTotemTm == 0.0f)
            Animating();
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsQuakeToteming");
    }

    void QuakeTotem()
    {
        //Stop QuakeToteming and Attacking
        networkAnimator.animator.ResetTrigger("IsQuakeToteming");
        networkAnimator.animator.ResetTrigger("IsAttacking");

        //Play Sound
        audioSource.clip = cultistTotemSound;
        audioSource.Play();

        //Set Quake Totem
        if (isLocalPlayer)
            CmdSetQuakeTotem();
    }

    [Command]
    void CmdSetQuakeTotem()
    {
        // Keeps the caster's x and z but uses the fixed quakeTotemHeight, and faces the totem
        // along totemPoint's up axis.
        GameObject quakeTotem = (GameObject)Instantiate(quakeTotemInstance, new Vector3(transform.position.x, quakeTotemHeight, transform.position.z), Quaternion.LookRotation(totemPoint.up));
        quakeTotem.GetComponent<QuakeTotem>().SetOwner(transform.name);
        NetworkServer.Spawn(quakeTotem);
        // The post-incremented counter gives each totem from this caster its own suffix, e.g.
        // Player1QuakeTotem0 and then Player1QuakeTotem1.
        quakeTotem.GetComponent<QuakeTotem>().SetUniqueName(transform.name + "QuakeTotem" + order++.ToString());
    }
}
