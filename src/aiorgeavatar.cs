/*
 * Drives the ogre's enlarged form, which is tied to skill slot 0. CheckCastAvatar starts a
 * repeating check that rolls for a cast; a synchronized flag then carries the result to every
 * client. Each frame, the transform's scale eases toward avatarScale while the flag is on and back
 * to one when it is off. A cast resets the cooldown timer, stops the navigation agent and scales
 * health through AIHealth. The flag's hook plays the sound and, on the server, schedules
 * LoseAvatar after avatarDuration; the getters hand damage, radius and the clobber sound to attack
 * code.
 */
using UnityEngine; 
using UnityEngine.Networking; 
 
public class AIOrgeAvatar : NetworkBehaviour 
{ 
    public AudioClip orgeAvatarSound; 
    public AudioClip orgeClobberSound; 
    private AudioSource audioSource; 
     
    private AIMotion aiMotion; 
    private AIEffect aiEffect; 
    private AISkill aiSkill; 
    private AIOrgeMidget aiOrgeMidget; 
    private AIOrgeSlinger aiOrgeSlinger; 
 
    public Vector3 avatarScale; 
    public float avatarDuration; 
    public float avatarSmoothTime; 
    public float avatarAttackRadius; 
 
    public float avatarHealthFactor; 
    public int avatarAttackDamage; 
 
    public float checkSkillInterval;     
    public float avatarInterval; 
    private float skillTimer; 
    public int castSkillProbability; 
 
    [SyncVar(hook = "OnHookAvatar")] 
    private bool isAvataring = false; 
 
    // Common 
 
    public override void PreStartClient() 
    { 
        audioSource = GetComponent<AudioSource>(); 
         
        aiMotion = GetComponent<AIMotion>(); 
        aiEffect = GetComponent<AIEffect>(); 
        aiSkill = GetComponent<AISkill>(); 
        aiOrgeMidget = GetComponent<AIOrgeMidget>(); 
        aiOrgeSlinger = GetComponent<AIOrgeSlinger>(); 
 
        // The timer starts full, so the first check is not held back by the cooldown.
        skillTimer = avatarInterval; 
    } 
 
    private void Update() 
    { 
        skillTimer += Time.deltaTime; 
 
        // Easing back to normal size runs only while slot 0 is selected and the other forms are
        // off, so this component does not override their scale.
        if (isAvataring || (aiSkill.GetSkillSlot() == 0 && !aiOrgeMidget.CheckMidgeting() && !aiOrgeSlinger.CheckSlingering())) 
        { 
            Avataring(); 
        } 
    } 
 
    private void Avataring() 
    { 
        Vector3 velocity = Vector3.zero; 
 
        // The target scale depends only on the flag, so ending the form needs no separate shrink
        // step.
        transform.localScale = Vector3.SmoothDamp(transform.localScale, isAvataring ? avatarScale : Vector3.one, ref velocity, avatarSmoothTime); 
    } 
 
    // Init skill from AISKill when ready 
 
    public void CheckCastAvatar() 
    { 
        if (!IsInvoking("CheckAvatar")) 
        { 
            // The IsInvoking guard stops repeated calls from stacking several repeating checks;
            // both the first delay and the period are checkSkillInterval.
            InvokeRepeating("CheckAvatar", checkSkillInterval, checkSkillInterval); 
        } 
    } 
 
    private void CheckAvatar() 
    { 
        // Death, a different slot or patrolling cancels the repeating check, and only another
        // CheckCastAvatar call restarts it.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 0 || aiMotion.GetAIBehavior() == AIBehavior.Patrol) 
        { 
            if (IsInvoking("CheckAvatar")) 
            { 
                CancelInvoke("CheckAvatar"); 
            } 
 
            return; 
        } 
 
        // Random.Range on ints excludes 10 and yields 0 to 9, so castSkillProbability 3 passes on
        // 0, 1 and 2, about 30% of checks.
        if (skillTimer < avatarInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability) 
        { 
            return; 
        } 
 
        skillTimer = 0.0f;         
 
        aiMotion.StopNavMeshAgent(); 
 
        SetAvatar(true); 
    } 
 
    // Stick, avatar 
 
    private void SetAvatar(bool isAvatar) 
    { 
        isAvataring = isAvatar;  
        GetComponent<AIHealth>().SetOrgeAvatarHealth(isAvatar, avatarHealthFactor); 
    } 
 
    private void OnHookAvatar(bool isAvatar) 
    { 
        // Unity's networking does not store a hooked SyncVar by itself, so the hook assigns it.
        isAvataring = isAvatar; 
 
        if (isAvatar) 
        { 
            audioSource.clip = orgeAvatarSound; 
            audioSource.Play(); 
 
            // Only the server owns the timer that reverts the flag; plain clients just play the
            // sound.
            if (!isServer) 
            { 
                return; 
            } 
 
            if (IsInvoking("LoseAvatar")) 
            { 
                CancelInvoke("LoseAvatar"); 
            } 
 
            Invoke("LoseAvatar", avatarDuration); 
        } 
    } 
 
    public void LoseAvatar() 
    { 
        // The check makes a late or repeated call harmless and avoids resetting health when the
        // form has already ended.
        if (isAvataring) 
        { 
            SetAvatar(false); 
        } 
    } 
     
    public bool CheckAvataring() 
    { 
        return isAvataring; 
    } 
 
    public int GetAvatarAttackDamage() 
    { 
        return avatarAttackDamage; 
    } 
 
    public float GetAvatarAttackRadius() 
    { 
        return avatarAttackRadius; 
    } 
 
    public AudioClip GetOrgeClobberSound() 
    { 
        return orgeClobberSound; 
    } 
} 
