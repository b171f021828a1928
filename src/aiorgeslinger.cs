/*
 * Drives the ogre's slinger form, which is tied to skill slot 1. CheckCastSlinger starts a
 * repeating check that sets a synchronized flag after passing the cooldown, status effects and a
 * random roll. While the flag is on, every instance eases localScale toward slingerScale, and
 * AIHealth receives slingerHealthFactor through the same call the enlarged form uses. The hook
 * plays the form's sound, lets the server schedule LoseSlinger after slingerDuration, and shows
 * the sling mesh again when the flag turns off. The getters expose the sling object, shoot point,
 * force and sound for attack code.
 */
using UnityEngine; 
using UnityEngine.Networking; 
 
public class AIOrgeSlinger : NetworkBehaviour 
{ 
    public AudioClip orgeSlingerSound; 
    public AudioClip orgeSlingSound; 
    private AudioSource audioSource; 
     
    private AIMotion aiMotion; 
    private AIEffect aiEffect; 
    private AISkill aiSkill; 
    private AIOrgeAvatar aiOrgeAvatar; 
    private AIOrgeMidget aiOrgeMidget; 
 
    public GameObject slingInstance; 
    public Transform shootPoint; 
    public MeshRenderer slingMeshRenderer; 
 
    public Vector3 slingerScale; 
    public float slingerDuration; 
    public float slingerSmoothTime; 
 
    public float slingerHealthFactor; 
 
    public float slingAttackForce; 
     
    public float checkSkillInterval;     
    public float slingerInterval; 
    private float skillTimer; 
    public int castSkillProbability; 
     
    [SyncVar(hook = "OnHookSlinger")] 
    private bool isSlingering = false; 
 
    // Common 
 
    public override void PreStartClient() 
    { 
        audioSource = GetComponent<AudioSource>(); 
         
        aiMotion = GetComponent<AIMotion>(); 
        aiEffect = GetComponent<AIEffect>(); 
        aiSkill = GetComponent<AISkill>(); 
        aiOrgeAvatar = GetComponent<AIOrgeAvatar>(); 
        aiOrgeMidget = GetComponent<AIOrgeMidget>(); 
 
        // The timer starts full, so the first check is not held back by the cooldown.
        skillTimer = slingerInterval; 
    } 
 
    private void Update() 
    { 
        skillTimer += Time.deltaTime; 
 
        // Easing back to normal size runs only while slot 1 is selected and the other forms are
        // off.
        if (isSlingering || (aiSkill.GetSkillSlot() == 1 && !aiOrgeAvatar.CheckAvataring() && !aiOrgeMidget.CheckMidgeting())) 
        { 
            Slingering(); 
        } 
    } 
 
    private void Slingering() 
    { 
        Vector3 velocity = Vector3.zero; 
 
        transform.localScale = Vector3.SmoothDamp(transform.localScale, isSlingering ? slingerScale : Vector3.one, ref velocity, slingerSmoothTime); 
    } 
 
    // Init skill from AISKill when ready 
 
    public void CheckCastSlinger() 
    { 
        if (!IsInvoking("CheckSlinger")) 
        { 
            // The IsInvoking guard keeps repeated calls from running several checks at once; both
            // the delay and the period are checkSkillInterval.
            InvokeRepeating("CheckSlinger", checkSkillInterval, checkSkillInterval); 
        } 
    } 
 
    private void CheckSlinger() 
    { 
        // Death, a different slot or patrolling ends the repeating check until CheckCastSlinger is
        // called again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 1 || aiMotion.GetAIBehavior() == AIBehavior.Patrol) 
        { 
            if (IsInvoking("CheckSlinger")) 
            { 
                CancelInvoke("CheckSlinger"); 
            } 
 
            return; 
        } 
 
        // The roll is 0 to 9 against castSkillProbability: a value of 5 lets about half the checks
        // through, and 0 or less lets none through.
        if (skillTimer < slingerInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability) 
        { 
            return; 
        } 
 
        skillTimer = 0.0f; 
         
        aiMotion.StopNavMeshAgent(); 
 
        SetSlinger(true); 
    } 
 
    // Stick, slinger 
 
    private void SetSlinger(bool isSlinger) 
    { 
        isSlingering = isSlinger; 
        // Health is scaled on and off through the same AIHealth call, so the flag and the health
        // change always move together.
        GetComponent<AIHealth>().SetOrgeAvatarHealth(isSlinger, slingerHealthFactor); 
    } 
 
    private void OnHookSlinger(bool isSlinger) 
    { 
        // The hook must store the synced value itself, because Unity's networking skips the
        // automatic write when a hook is set.
        isSlingering = isSlinger; 
 
        if (isSlinger) 
        { 
            audioSource.clip = orgeSlingerSound; 
            audioSource.Play(); 
 
            if (!isServer) 
            { 
                return; 
            } 
 
            if (IsInvoking("LoseSlinger")) 
            { 
                CancelInvoke("LoseSlinger"); 
            } 
 
            Invoke("LoseSlinger", slingerDuration); 
        } 
        else 
        { 
            // Only the turning-off path touches the mesh, so any earlier SetSlingVisible(false) is
            // undone here on each client.
            SetSlingVisible(true); 
        } 
    } 
 
    public void LoseSlinger() 
    { 
        // The check makes a second call harmless and avoids rewriting health when the form has
        // already ended.
        if (isSlingering) 
        { 
            SetSlinger(false); 
        } 
    } 
 
    public bool CheckSlingering() 
    { 
        return isSlingering; 
    } 
 
    public float GetSlingAttackForce() 
    { 
        return slingAttackForce; 
    } 
 
    public GameObject GetSlingInstance() 
    { 
        return slingInstance; 
    } 
 
    public Transform GetShootPoint() 
    { 
        return shootPoint; 
    } 
 
    public AudioClip GetOrgeSlingSound() 
    { 
        return orgeSlingSound; 
    } 
 
    public void SetSlingVisible(bool isVisible) 
    { 
        slingMeshRenderer.enabled = isVisible; 
    } 
} 
