/*
 * Turns the local player's mouse or touch input into movement, basic attacks and the slot's skill.
 * Each frame CheckInput advances one cooldown timer shared by the three skills, updates the
 * cooldown display, and reads press, hold and release. A press near the player with the skill
 * ready arms a pre-skill, a drag past preSkillDragLength shows the guide, and release there can
 * reset the timer. Otherwise a release on a nearby Player or Monster sets an attack. The results
 * go to PlayerMotion, ArcherAttack and the slot's skill every frame.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ArcherController : NetworkBehaviour
{
    public ParticleSystem dirGuideParticleSystem;
    public float rayLength;
    public float targetTouchRadius;
    public float preSkillWithinRadius;
    public float preSkillDragLength;
    public float multiAttackInterval;
    public float deadAimInterval;
    public float venomousAttackInterval;

    Animator animator;

    PlayerSkill playerSkill;
    PlayerEffect playerEffect;
    PlayerMotion playerMotion;
    ArcherAttack archerAttack;

    ArcherMultiAttack archerMultiAttack;
    ArcherDeadAim archerDeadAim;
    ArcherVenomousAttack archerVenomousAttack;

    float skillTimer;
    int groundMask;

    bool isPreSkill;
    bool isTargetTouch;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();

        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        playerMotion = GetComponent<PlayerMotion>();
        archerAttack = GetComponent<ArcherAttack>();

        archerMultiAttack = GetComponent<ArcherMultiAttack>();
        archerDeadAim = GetComponent<ArcherDeadAim>();
        archerVenomousAttack = GetComponent<ArcherVenomousAttack>();

        // One timer serves all three skills and starts at the multi-attack interval.
        skillTimer = multiAttackInterval;

        groundMask = LayerMask.GetMask("Ground");
    }

    void Update()
    {
        if (isLocalPlayer)
            CheckInput();
    }

    void CheckInput()
    {
        Vector3 motionDir = Vector3.zero;
        bool isMotion = false;
        bool isAttack = false;
        bool isPreSkillActive = false;

        int skillSlot = playerSkill.GetSkillSlot();

        skillTimer += Time.deltaTime;

        switch (skillSlot)
        {
            case 0:
                playerSkill.SetSkillCoolDownEffect(skillTimer, multiAttackInterval);
                break;
            case 1:
                playerSkill.SetSkillCoolDownEffect(skillTimer, deadAimInterval);
                break;
            // The default branch covers slot 2 and any other value.
            default:
                playerSkill.SetSkillCoolDownEffect(skillTimer, venomousAttackInterval);
                break;
        }

        // Stun or death drops a half-finished gesture so it does not carry into the next press.
        if (playerEffect.CheckStun() || playerEffect.CheckDead())
        {
            isPreSkill = false;
            isTargetTouch = false;

            if (dirGuideParticleSystem.isPlaying)
            {
                dirGuideParticleSystem.Stop();
                dirGuideParticleSystem.Clear();
            }

            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 hitPoint = GetTouchPosition();

            // A press is on a target when a Player or Monster other than this object lies within
            // targetTouchRadius of the ground point.
            isTargetTouch = GetPlayerToTouchTarget(hitPoint) != Vector3.zero;

            // With preSkillWithinRadius 2 and the skill ready, a press 1.5 units away gives 2.25 <
            // 4 and arms the pre-skill; 3 units gives 9 and does not.
            if (((skillSlot == 0 && skillTimer >= multiAttackInterval) || (skillSlot == 1 && skillTimer >= deadAimInterval) ||
                (skillSlot == 2 && skillTimer >= venomousAttackInterval)) && GetPlayerToTouch(hitPoint).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius)
                isPreSkill = true;
            else
                isPreSkill = false;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 vector = GetPlayerToTouch(GetTouchPosition());

            // Facing follows the finger in Idle, Move and DeadAim, but walking needs a point
            // outside the pre-skill radius, no armed skill or target touch, and Idle or Move.
            if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move") || CheckCurrentAnimatorState("DeadAim"))
                motionDir = vector;

            if (vector.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius && !isPreSkill && !isTargetTouch &&
                (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")))
                isMotion = true;

            if (!playerEffect.CheckTremble() && isPreSkill && vector.sqrMagnitude >= preSkillDragLength * preSkillDragLength && CheckCurrentAnimatorState("Idle"))
                isPreSkillActive = true;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Vector3 hitPoint = GetTouchPosition();

            // motionDir is still zero here, so an armed skill sets no attack direction; otherwise
            // it points at the target near the release point, or stays zero.
            motionDir = isPreSkill ? motionDir : GetPlayerToTouchTarget(hitPoint);

            if (!isPreSkill && (isTargetTouch || motionDir != Vector3.zero) && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")))
                isAttack = true;

            // Releasing an armed skill past the drag length zeroes the shared timer, and that zero
            // reaches the slot's skill component below in this same frame.
            if (!playerEffect.CheckTremble() && isPreSkill && GetPlayerToTouch(hitPoint).sqrMagnitude >= preSkillDragLength * preSkillDragLength && CheckCurrentAnimatorState("Idle"))
                skillTimer = 0f;

            isPreSkill = false;
            isTargetTouch = false;
        }

        playerMotion.SetMotion(isMotion, motionDir);
        archerAttack.SetAttack(isAttack);

        switch (skillSlot)
        {
            case 0:
                archerMultiAttack.SetMultiAttack(skillTimer);
                break;
            case 1:
                archerDeadAim.SetDeadAim(skillTimer);
                break;
            case 2:
                archerVenomousAttack.SetVenomousAttack(skillTimer);
                break;
        }

        if (isPreSkillActive && dirGuideParticleSystem.isStopped)
            dirGuideParticleSystem.Play();
        else if (!isPreSkillActive && dirGuideParticleSystem.isPlaying)
        {
            dirGuideParticleSystem.Stop();
            dirGuideParticleSystem.Clear();
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    Vector3 GetTouchPosition()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        Vector3 hitPoint = Vector3.zero;

        // A ray missing ground within rayLength leaves Vector3.zero, which callers treat as the
        // world origin.
        if (Physics.Raycast(ray, out hit, rayLength, groundMask))
        {
            hitPoint = hit.point;
            hitPoint.y = 0f;
        }

        return hitPoint;
    }

    Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        // Height is dropped so distances compare on the ground plane.
        Vector3 vector = hitPoint - transform.position;
        vector.y = 0f;

        return vector;
    }

    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        Collider[] hitColliders = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 touchDir = Vector3.zero;

        for (int i = 0; i < hitColliders.Length; i++)
        {
            // The first collider in returned order that is not this object and is tagged Player or
            // Monster decides the direction; a target exactly at the player's horizontal position
            // gives zero, like no target.
            if (hitColliders[i].gameObject != gameObject)
            {
                if (hitColliders[i].CompareTag("Player") || hitColliders[i].CompareTag("Monster"))
                {
                    touchDir = hitColliders[i].transform.position - transform.position;
                    touchDir.y = 0f;
                    break;
                }
            }
        }

        return touchDir;
    }
}
