/*
 * Lets a cultist character place a shock totem. SetShockTotem starts a networked animation
 * trigger, and ShockTotem resets the triggers and plays the cast sound. Only the local player's
 * copy then commands the server to spawn the totem.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CultistShockTotem : NetworkBehaviour
{
    public AudioClip cultistTotemSound;
    public GameObject shockTotemInstance;
    public Transform totemPoint;
    public float shockTotemHeight;
    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private int order;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        order = 0;
    }

    public void SetShockTotem(float shockTotemTm)
    {
        // The cast starts only when the value is exactly zero; any other value, such as 0.2f, is
        // ignored.
        if (shockTotemTm == 0.0f)
            Animating();
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsShockToteming");
    }

    void ShockTotem()
    {
        //Stop ShockToteming and Attacking
        networkAnimator.animator.ResetTrigger("IsShockToteming");
        networkAnimator.animator.ResetTrigger("IsAttacking");

        //Play Sound
        audioSource.clip = cultistTotemSound;
        audioSource.Play();

        //Set Shock Totem
        if (isLocalPlayer)
            CmdSetShockTotem();
    }

    [Command]
    void CmdSetShockTotem()
    {
        // The totem keeps the caster's x and z, sits at the fixed shockTotemHeight and faces along
        // totemPoint's up axis.
        GameObject shockTotem = (GameObject)Instantiate(shockTotemInstance, new Vector3(transform.position.x, shockTotemHeight, transform.position.z), Quaternion.LookRotation(totemPoint.up));
        shockTotem.GetComponent<ShockTotem>().SetOwner(transform.name);
        NetworkServer.Spawn(shockTotem);
        // Post-increment numbers this caster's totems from zero, e.g. Player1ShockTotem0 and then
        // Player1ShockTotem1.
        shockTotem.GetComponent<ShockTotem>().SetUniqueName(transform.name + "ShockTotem" + order++.ToString());
    }
}
