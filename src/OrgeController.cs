/*
 * Reads mouse or touch input for the local ogre each frame. A press records whether a target was
 * touched and whether the skill is armed: off cooldown and pressed within preSkillWithinRadius of
 * the ogre. A hold either steers toward the point or, if armed, counts up to preSkillHoldInterval
 * and fires the skill by setting skillTimer to 0. A release decides whether to attack. Results go
 * to PlayerMotion, OrgeAttack and the selected slot's skill, which react only when skillTimer is
 * exactly 0.
 */
using UnityEngine;
using UnityEngine.Networking;

public class OrgeController : NetworkBehaviour
{
    public float rayLength;
    public float targetTouchRadius;
    public float preSkillWithinRadius;
    public float preSkillHoldInterval;
    public float avatarInterval;
    public float slingerInterval;
    public float midgetInterval;
    Animator animator;
    PlayerMotion playerMotion;
    PlayerSkill playerSkill;
    PlayerEffect playerEffect;
    OrgeAttack orgeAttack;
    OrgeAvatar orgeAvatar;
    OrgeSlinger orgeSlinger;
    OrgeMidget orgeMidget;

    float skillTimer;
    float holdTimer;
    float holdTargetTouchTime;
    int groundMask;
    bool isPreSkill;
    bool isTargetTouch;

    public override void PreStartClient ()
    {
        animator = GetComponent <Animator> ();
        playerMotion = GetComponent <PlayerMotion> ();
        playerSkill = GetComponent <PlayerSkill> ();
        playerEffect = GetComponent <PlayerEffect> ();
        orgeAttack = GetComponent <OrgeAttack> ();
        orgeAvatar = GetComponent <OrgeAvatar> ();
        orgeSlinger = GetComponent <OrgeSlinger> ();
        orgeMidget = GetComponent <OrgeMidget> ();
        // Starting at avatarInterval makes slot 0 ready at once.
        skillTimer = avatarInterval;
        groundMask = LayerMask.GetMask ("Ground");
    }

    void Update ()
    {
        if (isLocalPlayer) {
            CheckInput ();
        }
    }

    void CheckInput ()
    {
        Vector3 targetPositionOffset = Vector3.zero;
        bool isPressed = false;
        bool isAttack = false;
        int skillSlot = playerSkill.GetSkillSlot ();
        
        skillTimer += Time.deltaTime;
        // Slot 0 uses avatarInterval, slot 1 slingerInterval, and any other slot midgetInterval.
        playerSkill.SetSkillCoolDownEffect (skillTimer, skillSlot == 0 ? avatarInterval : skillSlot == 1 ? slingerInterval : midgetInterval);
        // Clears press state and skips all motion, attack and skill calls for this frame.
        if (playerEffect.CheckStun () || playerEffect.CheckDead ()) {
            isPreSkill = false;
            isTargetTouch = false;
            return;
        }

        bool isSlinger = orgeSlinger.CheckSlinger ();
        if (Input.GetMouseButtonDown (0)) {
            Vector3 hitPoint = GetTouchPosition ();
            isTargetTouch = GetPlayerToTouchTarget (hitPoint, isSlinger) != Vector3.zero;
            // With preSkillWithinRadius 2, a press 1.5 units away after the cooldown arms the
            // skill, and a press 2.5 away does not.
            isPreSkill = ((skillSlot == 0 && skillTimer >= avatarInterval) || (skillSlot == 1 && skillTimer >= slingerInterval) || (skillSlot == 2 && skillTimer >= midgetInterval)) && GetPlayerToTouch (hitPoint).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;
            holdTimer = 0;
            holdTargetTouchTime = 0;
        } else if (Input.GetMouseButton (0)) {
            Vector3 playerToHit = GetPlayerToTouch (GetTouchPosition ());
            targetPositionOffset = CheckCurrentAnimatorState ("Idle") || CheckCurrentAnimatorState ("Move") || CheckCurrentAnimatorState ("SlowMove") || CheckCurrentAnimatorState ("FastMove") ? playerToHit : targetPositionOffset;
            // A slinger holding on a target is pinned at 0.1, which fails the "0 or over 0.3"
            // test, so it never walks. A melee hold on a target grows each frame and allows
            // walking after 0.3 seconds.
            holdTargetTouchTime = isSlinger ? isTargetTouch ? 0.1f : 0 : isTargetTouch ? holdTargetTouchTime + Time.deltaTime : 0;
            // Walking needs a point outside the pre-skill radius, no armed skill and a locomotion
            // state.
            isPressed = playerToHit.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius && !isPreSkill && ((holdTargetTouchTime == 0 || holdTargetTouchTime > 0.3f) && (CheckCurrentAnimatorState ("Idle") || CheckCurrentAnimatorState ("Move") || CheckCurrentAnimatorState ("SlowMove") || CheckCurrentAnimatorState ("FastMove")));
            holdTimer = isPreSkill ? holdTimer + Time.deltaTime : 0;
            // Fires the skill once the armed hold lasts long enough in Idle without tremble. A 0
            // both restarts the cooldown and signals the skill setters below.
            skillTimer = !playerEffect.CheckTremble () && holdTimer >= preSkillHoldInterval && CheckCurrentAnimatorState ("Idle") ? 0 : skillTimer;
            // Disarms on the frame the skill fires so it triggers once.
            isPreSkill = skillTimer != 0 ? isPreSkill : false;
        } else if (Input.GetMouseButtonUp (0)) {
            bool canAttack = false;
            Vector3 hitPoint = GetTouchPosition ();
            if (isSlinger) {
                // The slinger attacks if a target was touched at press or one lies under the
                // release point.
                targetPositionOffset = isPreSkill ? targetPositionOffset : GetPlayerToTouchTarget (hitPoint, isSlinger);
                canAttack = isTargetTouch || targetPositionOffset != Vector3.zero;
            } else {
                // Melee attacks only if something is already in the cone, then turns toward a
                // touched target within reach.
                canAttack = orgeAttack.CheckTargetAttack ();
                targetPositionOffset = isPreSkill || !canAttack ? targetPositionOffset : GetPlayerToTouchTarget (hitPoint, isSlinger);
            }
            isAttack = !isPreSkill && canAttack && (CheckCurrentAnimatorState ("Idle") || CheckCurrentAnimatorState ("Move") || CheckCurrentAnimatorState ("SlowMove") || CheckCurrentAnimatorState ("FastMove"));
            holdTimer = 0;
            isPreSkill = false;
            isTargetTouch = false;
        } else {
            // Without mouse activity, any hold count is dropped.
            holdTimer = 0;
        }

        playerMotion.SetMotion (isPressed, targetPositionOffset);
        orgeAttack.SetAttack (isAttack);
        if (skillSlot == 0) {
            orgeAvatar.SetAvatar (skillTimer);
        } else if (skillSlot == 1) {
            orgeSlinger.SetSlinger (skillTimer);
        } else if (skillSlot == 2) {
            orgeMidget.SetMidget (skillTimer);
        }
    }

    bool CheckCurrentAnimatorState (string name)
    {
        return animator.GetCurrentAnimatorStateInfo (0).IsName (name);
    }

    /// <summary>
    /// Returns the zero vector when the ray misses ground, which cannot be told apart from a hit at
    /// the world origin.
    /// </summary>
    Vector3 GetTouchPosition ()
    {
        Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
        RaycastHit hit;
        Vector3 hitPoint = Vector3.zero;
        if (Physics.Raycast (ray, out hit, rayLength, groundMask)) {
            hitPoint = hit.point;
            hitPoint.y = 0;
        }
        return hitPoint;
    }

    Vector3 GetPlayerToTouch (Vector3 hitPoint)
    {
        Vector3 playerToHit = hitPoint - transform.position;
        playerToHit.y = 0;
        return playerToHit;
    }

    /// <summary>
    /// The zero vector means "no target", so a target at the ogre's own flat position reads as
    /// none. A slinger takes the first target at any range. Melee needs it within GetAttackRadius:
    /// with radius 3, a target 4 units away is skipped.
    /// </summary>
    Vector3 GetPlayerToTouchTarget (Vector3 hitPoint, bool isSling)
    {
        Collider[] colliders = Physics.OverlapSphere (hitPoint, targetTouchRadius);
        Vector3 playerToTarget = Vector3.zero;
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders [i].gameObject != gameObject && (colliders [i].CompareTag ("Player") || colliders [i].CompareTag ("Monster"))) {
                if (isSling) {
                    playerToTarget = colliders [i].transform.position - transform.position;
                    playerToTarget.y = 0;
                    break;
                } else {
                    Vector3 targetToPlayer = colliders [i].transform.position - transform.position;
                    targetToPlayer.y = 0;
                    float attackRadius = orgeAttack.GetAttackRadius ();
                    if (targetToPlayer.sqrMagnitude < attackRadius * attackRadius) {
                        playerToTarget = targetToPlayer;
                        break;
                    }
                }
            }
        }
        return playerToTarget;
    }
}
