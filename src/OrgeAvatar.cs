/*
 * Runs the avatar form, a timed enlarged state. Its health is scaled by avatarHealthFactor, and it
 * has its own attack radius and damage. SetAvatar sends a Command, and the server sets the synced
 * flag and health. The hook then plays the sound everywhere and, on the owner, schedules
 * LoseAvatar after avatarDuration, which sends the Command back with false. Update eases the scale
 * toward avatarScale or back to one.
 */
using UnityEngine;
using UnityEngine.Networking;

public class OrgeAvatar : NetworkBehaviour
{
    public AudioClip orgeAvatarSound;
    public AudioClip orgeClobberSound;
    public Vector3 avatarScale;
    public float avatarDuration;
    public float avatarSmoothTime;
    public float avatarAttackRadius;
    public float avatarHealthFactor;
    public int avatarAttackDamage;
    AudioSource audioSource;
    PlayerSkill playerSkill;
    OrgeMidget orgeMidget;
    OrgeSlinger orgeSlinger;

    [SyncVar (hook = "OnHookAvatar")]
    bool isAvataring;

    public override void PreStartClient ()
    {
        audioSource = GetComponent <AudioSource> ();
        playerSkill = GetComponent <PlayerSkill> ();
        orgeMidget = GetComponent <OrgeMidget> ();
        orgeSlinger = GetComponent <OrgeSlinger> ();
    }

    void Update ()
    {
        // Also runs while slot 0 is selected and no other form is active, so the scale shrinks
        // back to one after the form ends.
        if (isAvataring || (playerSkill.GetSkillSlot () == 0 && !orgeMidget.CheckMidget () && !orgeSlinger.CheckSlinger ())) {
            Avataring ();
        }
    }

    void Avataring ()
    {
        // Velocity starts at zero every frame, so SmoothDamp carries no momentum between frames.
        Vector3 velocity = Vector3.zero;
        transform.localScale = Vector3.SmoothDamp (transform.localScale, isAvataring ? avatarScale : Vector3.one, ref velocity, avatarSmoothTime);
    }

    /// <summary>
    /// The controller passes skillTimer, which is exactly 0 only on the frame a skill hold
    /// completes.
    /// </summary>
    public void SetAvatar (float avatarTm)
    {
        if (avatarTm == 0) {
            CmdSetAvatar (true);
        }
    }

    [Command]
    void CmdSetAvatar (bool isAvatar)
    {
        // A repeated command would scale health again, so only a change of form is taken.
        if (isAvataring == isAvatar) {
            return;
        }
        isAvataring = isAvatar;
        GetComponent <PlayerHealth> ().SetOrgeAvatarHealth (isAvatar, avatarHealthFactor);
    }

    /// <summary>
    /// A UNet SyncVar hook replaces the automatic assignment, so the field has to be set here.
    /// </summary>
    void OnHookAvatar (bool isAvatar)
    {
        isAvataring = isAvatar;
        if (isAvatar) {
            audioSource.clip = orgeAvatarSound;
            audioSource.Play ();
            if (!isLocalPlayer) {
                return;
            }
            // Cancelling first makes a new activation restart the full duration instead of ending
            // early.
            if (IsInvoking ("LoseAvatar")) {
                CancelInvoke ("LoseAvatar");
            }
            Invoke ("LoseAvatar", avatarDuration);
        }
    }

    void LoseAvatar ()
    {
        if (isAvataring) {
            CmdSetAvatar (false);
        }
    }

    /// <summary>
    /// Server-side reset that skips CmdSetAvatar's changed-state check.
    /// </summary>
    public void LoseAvatarServer ()
    {
        isAvataring = false;
        GetComponent <PlayerHealth> ().SetOrgeAvatarHealth (false, avatarHealthFactor);
    }

    public bool CheckAvatar ()
    {
        return isAvataring;
    }

    public int GetAvatarAttackDamage ()
    {
        return avatarAttackDamage;
    }

    public float GetAvatarAttackRadius ()
    {
        return avatarAttackRadius;
    }

    public AudioClip GetOrgeClobberSound ()
    {
        return orgeClobberSound;
    }
}
