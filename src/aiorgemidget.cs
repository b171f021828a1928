/*
 * Drives the ogre's shrunken form, which is tied to skill slot 2. CheckCastMidget stores a target
 * spot and starts a repeating check that rolls for the cast. Once the synchronized flag is set,
 * every instance eases localScale toward midgetScale. Unlike the other forms, this one refuses to
 * cast when the stored spot's animator controller has one of six listed names, and it caps
 * movement speed through AIMotion instead of changing health. The server's hook schedules
 * LoseMidget after midgetDuration, which clears the flag and releases the speed cap.
 */
using UnityEngine; 
using UnityEngine.Networking; 
 
public class AIOrgeMidget : NetworkBehaviour 
{ 
    public AudioClip orgeMidgetSound; 
    public AudioClip orgeHitSound; 
    private AudioSource audioSource; 
     
    private AIMotion aiMotion; 
    private AIEffect aiEffect; 
    private AISkill aiSkill; 
    private AIOrgeSlinger aiOrgeSlinger; 
    private AIOrgeAvatar aiOrgeAvatar; 
 
    public Vector3 midgetScale; 
    public float midgetDuration; 
    public float midgetSmoothTime; 
    public float midgetMaxMoveSpeed; 
 
    public int midgetAttackDamage; 
     
    public float checkSkillInterval;     
    public float midgetInterval; 
    private float skillTimer; 
    public int castSkillProbability; 
 
    [SyncVar(hook = "OnHookMidget")] 
    private bool isMidgeting = false; 
 
    /// <summary>
    /// CheckCastMidget overwrites this on every call, so CheckMidgetTarget always inspects the
    /// latest spot.
    /// </summary>
    private GameObject targetSpot; 
 
    // Common 
 
    public override void PreStartClient() 
    { 
        audioSource = GetComponent<AudioSource>(); 
         
        aiMotion = GetComponent<AIMotion>(); 
        aiEffect = GetComponent<AIEffect>(); 
        aiSkill = GetComponent<AISkill>(); 
        aiOrgeSlinger = GetComponent<AIOrgeSlinger>(); 
        aiOrgeAvatar = GetComponent<AIOrgeAvatar>(); 
 
        // The timer starts at the full interval, so the first check passes the cooldown at once.
        skillTimer = midgetInterval; 
    } 
 
    private void Update() 
    { 
        skillTimer += Time.deltaTime; 
 
        // Easing back to normal size runs only while slot 2 is selected and the other forms are
        // off, so the components do not fight over localScale.
        if (isMidgeting || (aiSkill.GetSkillSlot() == 2 && !aiOrgeSlinger.CheckSlingering() && !aiOrgeAvatar.CheckAvataring())) 
        { 
            Midgeting(); 
        } 
    } 
 
    private void Midgeting() 
    { 
        Vector3 velocity = Vector3.zero; 
 
        transform.localScale = Vector3.SmoothDamp(transform.localScale, isMidgeting ? midgetScale : Vector3.one, ref velocity, midgetSmoothTime); 
    } 
 
    // Init skill from AISKill when ready 
 
    public void CheckCastMidget(GameObject spotGO) 
    { 
        targetSpot = spotGO; 
 
        if (!IsInvoking("CheckMidget")) 
        { 
            InvokeRepeating("CheckMidget", checkSkillInterval, checkSkillInterval); 
        } 
    } 
 
    private void CheckMidget() 
    { 
        // Death, a different slot or patrolling cancels the repeating check, and only another
        // CheckCastMidget call restarts it.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 2 || aiMotion.GetAIBehavior() == AIBehavior.Patrol) 
        { 
            if (IsInvoking("CheckMidget")) 
            { 
                CancelInvoke("CheckMidget"); 
            } 
 
            return; 
        } 
 
        // Random.Range(0, 10) gives 0 to 9, so with castSkillProbability 4 the roll passes on 0 to
        // 3, about 40% of checks; a value of 10 or more always passes.
        if (!CheckMidgetTarget() || skillTimer < midgetInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability) 
        { 
            return; 
        } 
 
        skillTimer = 0.0f; 
         
        aiMotion.StopNavMeshAgent(); 
        // The speed cap goes on together with the flag, and LoseMidget undoes both.
        aiMotion.SetMotionMidget(true, midgetMaxMoveSpeed); 
 
        SetMidget(true); 
    } 
 
    // Stick, midget 
 
    private void SetMidget(bool isMidget) 
    { 
        isMidgeting = isMidget; 
    } 
 
    private void OnHookMidget(bool isMidget) 
    { 
        // A hooked SyncVar is not written automatically in Unity's networking, so the hook sets
        // it.
        isMidgeting = isMidget; 
         
        if (isMidget) 
        { 
            audioSource.clip = orgeMidgetSound; 
            audioSource.Play(); 
 
            if (!isServer) 
            { 
                return; 
            } 
 
            // Cancelling first means a repeated cast restarts the full duration instead of ending
            // at the older timer.
            if (IsInvoking("LoseMidget")) 
            { 
                CancelInvoke("LoseMidget"); 
            } 
 
            Invoke("LoseMidget", midgetDuration); 
        } 
    } 
 
    public void LoseMidget() 
    { 
        // The flag check keeps a second call from touching motion again once the form has ended.
        if (isMidgeting) 
        { 
            SetMidget(false); 
            aiMotion.SetMotionMidget(false, midgetMaxMoveSpeed); 
        } 
    } 
     
    public bool CheckMidgeting() 
    { 
        return isMidgeting; 
    } 
 
    public int GetMidgetAttackDamage() 
    { 
        return midgetAttackDamage; 
    } 
 
    public AudioClip GetOrgeHitSound() 
    { 
        return orgeHitSound; 
    } 
 
    private bool CheckMidgetTarget() 
    { 
        // Requires targetSpot to hold an object with an Animator and a controller. A controller
        // whose name matches any listed entry blocks the cast.
        Animator targetSpotAnimator = targetSpot.GetComponent<Animator>(); 
         
        string controllerName = targetSpotAnimator.runtimeAnimatorController.name; 
             
        if (controllerName == "Warrior" || controllerName == "Orge" || controllerName == "Demon" || controllerName == "Werewolf" || controllerName == "Gargoyle" || controllerName == "Winter") 
        { 
            return false; 
        } 
         
        return true;         
    } 
} 
