/*
 * Turns the local player's mouse input each frame into movement, basic attacks and one of three
 * slot skills. A press near the caster while the slot's cooldown has elapsed enters a pre-skill
 * state: slot 0 fires by holding, slots 1 and 2 by dragging past preSkillDragLength and releasing,
 * with a guide effect shown meanwhile. A skill fires when skillTimer is set to exactly 0, which is
 * passed to the slot's component at the end of the frame. Stun or death cancels pending state and
 * hides the guides.
 */
using UnityEngine;
using UnityEngine.Networking;

public class JokerController : NetworkBehaviour
{
    public ParticleSystem dirGuideParticleSystem;
    public ParticleSystem locGuideParticleSystem;
    public float rayLength;
    public float targetTouchRadius;
    public float preSkillWithinRadius;
    public float preSkillHoldInterval;
    public float preSkillDragLength;
    public float duplicateInterval;
    public float teleportInterval;
    public float bombingInterval;

    Animator animator;
    PlayerMotion playerMotion;
    PlayerSkill playerSkill;
    PlayerEffect playerEffect;
    JokerAttack jokerAttack;
    JokerDuplicate jokerDuplicate;
    JokerTeleport jokerTeleport;
    JokerBombing jokerBombing;

    /// <summary>
    /// Seconds since the last skill use, shared by all three slots; compared with the active slot's
    /// interval for readiness and set to exactly 0 to fire.
    /// </summary>
    float skillTimer;
    /// <summary>
    /// How long a pre-skill press has been held; it accumulates only for slot 0.
    /// </summary>
    float holdTimer;
    int groundMask;
    /// <summary>
    /// Set by a press near the caster with the skill ready; cleared on release or when slot 0
    /// fires.
    /// </summary>
    bool isPreSkill;
    /// <summary>
    /// Whether the press landed near a Player or Monster, which blocks movement while held and
    /// allows an attack on release.
    /// </summary>
    bool isTargetTouch;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        jokerAttack = GetComponent<JokerAttack>();
        jokerDuplicate = GetComponent<JokerDuplicate>();
        jokerTeleport = GetComponent<JokerTeleport>();
        jokerBombing = GetComponent<JokerBombing>();

        // Starting at the duplicate interval makes slot 0 ready at once; other slots are ready
        // once their own interval is reached.
        skillTimer = duplicateInterval;
        groundMask = LayerMask.GetMask("Ground");
    }

    void Update()
    {
        if (isLocalPlayer)
        {
            CheckInput();
        }
    }

    void CheckInput()
    {
        // Declare and initial
        Vector3 dir = Vector3.zero;
        // Flags start false and dir zero each frame, so a branch that sets nothing sends no move,
        // attack or guide.
        bool setMove = false;
        bool setAttack = false;
        bool setDirGuide = false;
        bool setLocGuide = false;

        // Example: with preSkillWithinRadius 1.5, a press 1 unit from the caster (sqrMagnitude 1 <
        // 2.25) with the slot ready enters pre-skill, while a press 2 units away (4) leads to a
        // move or an attack.
        int skillSlot = playerSkill.GetSkillSlot();
        skillTimer += Time.deltaTime;
        // The cooldown display uses the selected slot's interval, so the same timer shows
        // differently after switching slots.
        playerSkill.SetSkillCoolDownEffect(skillTimer, skillSlot == 0 ? duplicateInterval : skillSlot == 1 ? teleportInterval : bombingInterval);

        // Stun or death clears pre-skill and target state and hides both guides, then returns
        // before any motion or skill call this frame.
        if (playerEffect.CheckStun() || playerEffect.CheckDead())
        {
            isPreSkill = false;
            isTargetTouch = false;

            if (dirGuideParticleSystem.isPlaying)
            {
                dirGuideParticleSystem.Stop();
                dirGuideParticleSystem.Clear();
            }
            if (locGuideParticleSystem.isPlaying)
            {
                locGuideParticleSystem.Stop();
                locGuideParticleSystem.Clear();
            }

            return;
        }

        // If MOUSE BUTTON DOWN
        if (Input.GetMouseButtonDown(0))
        {
            // Get hit point
            Vector3 hitPosition = GetTouchPosition();

            // Check if touch a target
            isTargetTouch = GetPlayerToTouchTarget(hitPosition) != Vector3.zero && true;

            // Check the player is in a pre-skill state
            isPreSkill = ((skillSlot == 0 && skillTimer >= duplicateInterval) || (skillSlot == 1 && skillTimer >= teleportInterval) || (skillSlot == 2 && skillTimer >= bombingInterval)) &&
                         GetPlayerToTouch(hitPosition).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;

            // Init the hold timer
            holdTimer = 0f;
        }
        // If MOUSE BUTTON
        else if (Input.GetMouseButton(0))
        {
            // Get vector
            Vector3 vec = GetPlayerToTouch(GetTouchPosition());

            // Valid the direction
            dir = ((CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ? vec : dir);

            // Set move
            setMove = vec.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius &&
                      !isPreSkill && !isTargetTouch && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));

            // Pre-skill holding timer with an input hold
            // Only Duplicater(Legendary Class)
            holdTimer = (skillSlot == 0 && isPreSkill) ? holdTimer + Time.deltaTime : 0f;

            // Duplicater(Legendary Class), if the hold timer is hitting the pre-skill hold interval
            skillTimer = ((skillSlot == 0) && !playerEffect.CheckTremble() && (holdTimer >= preSkillHoldInterval) && CheckCurrentAnimatorState("Idle")) ? 0f : skillTimer;
            // skillTimer was already advanced this frame, so 0 here means the hold just fired the
            // duplicate; ending pre-skill also stops holdTimer from accumulating.
            isPreSkill = ((skillSlot == 0) && (skillTimer == 0)) ? false : isPreSkill;
            // Movement stays blocked while the button is held during the first 0.3 seconds after a
            // slot 0 cast.
            setMove = ((skillSlot == 0) && (skillTimer < 0.3f)) ? false : setMove;

            // Pre-skill directional skill holding with a push-away drag
            // Only Teleporter(Legendary Class)
            setDirGuide = skillSlot == 1 && !playerEffect.CheckTremble() && isPreSkill &&
                     vec.sqrMagnitude >= preSkillDragLength * preSkillDragLength &&
                     CheckCurrentAnimatorState("Idle");
            // Pre-skill ranged attack skill holding with a push-away drag
            // Only Pet Caster(Legendary Class)
            setLocGuide = skillSlot == 2 && !playerEffect.CheckTremble() && isPreSkill &&
                      vec.sqrMagnitude >= preSkillDragLength * preSkillDragLength &&
                      CheckCurrentAnimatorState("Idle");
        }
        // If MOUSE BUTTON UP
        else if (Input.GetMouseButtonUp(0))
        {
            // Get hit point
            Vector3 ptr = GetTouchPosition();

            // Get vector
            dir = isPreSkill ? dir : GetPlayerToTouchTarget(ptr);

            // Attacking only skill
            // The player is not in a pre-skill state or destroyed
            setAttack = isPreSkill ? setAttack : (isTargetTouch || dir != Vector3.zero) && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));

            // Init pre-skill related variables
            skillTimer = ((skillSlot == 1 || skillSlot == 2) && !playerEffect.CheckTremble() && isPreSkill &&
                GetPlayerToTouch(ptr).sqrMagnitude >= preSkillDragLength * preSkillDragLength &&
                CheckCurrentAnimatorState("Idle")) ? 0f : skillTimer;

            // Init the hold timer
            holdTimer = 0f;
            // A pre-skill release neither moves nor attacks, since dir stays zero and setAttack
            // false; slots 1 and 2 fire only if the release point is past preSkillDragLength,
            // matching the guide condition.
            isPreSkill = false;
            isTargetTouch = false;
        }
        else
        {
            // Init the hold timer
            holdTimer = 0f;
        }

        // Motion setting
        playerMotion.SetMotion(setMove, dir);

        // Attack
        jokerAttack.SetAttack(setAttack);

        // Duplicater(Legendary Class), duplicate skill rotation setting
        jokerDuplicate.CheckTurning(dir);

        // Duplicater(Legendary Class), to delay the duplicate
        jokerDuplicate.CheckAttack(setAttack);

        // The selected slot's component gets the timer every frame; exactly 0 means fire, and
        // slots 1 and 2 get the touch point only then, zero otherwise.
        if (skillSlot == 0)
        {
            // Duplicater(Legendary Class), duplicate skill
            jokerDuplicate.SetDuplicate(skillTimer);
        }
        else if (skillSlot == 1)
        {
            // Teleporter(Legendary Class), teleport skill
            jokerTeleport.SetTeleport(skillTimer, skillTimer == 0 ? GetTouchPosition() : Vector3.zero);
        }
        else if (skillSlot == 2)
        {
            // Pet Caster(Legendary Class), bombing skill
            jokerBombing.SetBombing(skillTimer, skillTimer == 0 ? GetTouchPosition() : Vector3.zero);
        }

        // Directional guider
        if (setDirGuide && dirGuideParticleSystem.isStopped)
        {
            // Plays only from stopped, so the effect is not restarted every frame of the drag.
            dirGuideParticleSystem.Play();
        }
        else if (!setDirGuide && dirGuideParticleSystem.isPlaying)
        {
            // Stop plus Clear removes emitted particles at once instead of letting them fade.
            dirGuideParticleSystem.Stop();
            dirGuideParticleSystem.Clear();
        }
        // Location guider
        if (setLocGuide)
        {
            if (locGuideParticleSystem.isStopped)
                locGuideParticleSystem.Play();
            // The location guide follows the touch point each frame at a fixed height, shifted
            // slightly on x.
            Vector3 ptrV3 = GetTouchPosition();
            ptrV3.y = 0.6f;
            ptrV3.x -= 0.1f;
            locGuideParticleSystem.transform.position = ptrV3;
        }
        else if (locGuideParticleSystem.isPlaying)
        {
            locGuideParticleSystem.Stop();
            locGuideParticleSystem.Clear();
        }
    }

    // Check the current animator state
    bool CheckCurrentAnimatorState(string name)
    {
        // Checks only animator layer 0.
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// Raycasts from the main camera through the mouse position against the Ground layer only,
    /// flattening the hit to y = 0; a miss returns Vector3.zero.
    /// </summary>
    Vector3 GetTouchPosition()
    {
        // Declare ray
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit floorHit;
        Vector3 hitPoint = Vector3.zero;

        // Try shooting a ray
        if (Physics.Raycast(ray, out floorHit, rayLength, groundMask))
        {
            hitPoint = floorHit.point;
            hitPoint.y = 0f;
        }
        return hitPoint;
    }

    /// <summary>
    /// The y component is dropped so height never affects radius or drag checks.
    /// </summary>
    Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        // Calculate vector
        Vector3 vec = hitPoint - transform.position;
        vec.y = 0f;

        return vec;
    }

    /// <summary>
    /// Returns the flattened direction to the first collider around the point, in OverlapSphere's
    /// order, tagged Player or Monster; zero when none is found, which callers read as no target.
    /// </summary>
    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        // Declare and initial
        Collider[] nearColliders = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 dir = Vector3.zero;

        // Find a near target
        for (int i = 0; i < nearColliders.Length; ++i)
        {
            // The caster's own GameObject is skipped, so pressing on yourself does not count as a
            // target.
            if (nearColliders[i].gameObject != gameObject)
            {
                if (nearColliders[i].CompareTag("Player") || nearColliders[i].CompareTag("Monster"))
                {
                    // Calculate vector
                    dir = nearColliders[i].transform.position - transform.position;
                    dir.y = 0f;
                    break;
                }
            }
        }
        return dir;
    }
}
