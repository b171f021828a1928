using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Local touch input: tap to attack, drag to move, and press near the player then hold to cast the
/// skill in the current slot.
/// </summary>
public class HuntressController : NetworkBehaviour
{
    public float rayLength;                     // Ray distance for player and ground
    public float targetTouchRadius;             // Detect for enemy target for player
    public float preSkillWithinRadius;          // Player touch point to skill effect size
    public float preSkillHoldInterval;          // Player touch effect for Pre-Skill
    public float summonPlantInterval;           // Skill cool time
    public float summonWolfInterval;
    public float summonBearInterval;

    private Animator animator;
    private PlayerMotion playerMotion;
    private PlayerSkill playerSkill;
    private PlayerEffect playerEffect;
    private HuntressAttack huntressAttack;
    private HuntressSummonPlant huntressSummonPlant;
    private HuntressSummonWolf huntressSummonWolf;
    private HuntressSummonBear huntressSummonBear;

    private float skillTimer;           // Timer for skill animation change
    private float holdTimer;            // Timer of hold skill event slot
    private int groundMask;             // Environment layer for ray position

    private bool isPreSkill;            // Player touched the skill
    private bool isTargetTouch;         // Check player is touched enemy target


    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        huntressAttack = GetComponent<HuntressAttack>();
        huntressSummonPlant = GetComponent<HuntressSummonPlant>();
        huntressSummonWolf = GetComponent<HuntressSummonWolf>();
        huntressSummonBear = GetComponent<HuntressSummonBear>();
        // Starting at the plant interval makes the first skill ready at once when slot 0 is
        // selected.
        skillTimer = summonPlantInterval;
        groundMask = LayerMask.GetMask("Ground");
    }

    void Update()
    {

        // Local player call input controller method
        if (isLocalPlayer)
        {

            // Setting local player attack direction
            CheckInput();
        }
    }

    void CheckInput()
    {

        // Setting vector value, Track point of player look direction rotation
        Vector3 playerToTouch = Vector3.zero;
        bool isMove = false;        // Player moves toward the touch point
        bool isAttacking = false;   // Player attack to monster
        int slot = playerSkill.GetSkillSlot();

        skillTimer += Time.deltaTime;
        playerSkill.SetSkillCoolDownEffect(skillTimer, 
            slot == 0 ? summonPlantInterval : slot == 1 ? summonWolfInterval : summonBearInterval);

        // While stunned or dead all input is ignored and the press state is cleared, so a hold
        // cannot carry over.
        if (playerEffect.CheckStun() || playerEffect.CheckDead())
        {

            // Initialize when player stun or dead
            isPreSkill = false;
            isTargetTouch = false;
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {

            // Player has click point
            Vector3 point = GetTouchPosition();
            // A press on a player or monster marks a target touch, which blocks moving for this
            // press.
            isTargetTouch = GetPlayerToTouchTarget(point) != Vector3.zero ? true : false;

            // When cool time of skill is better than setting, Player can touch point to setting circle radius
            isPreSkill = 
                (slot == 0 && skillTimer >= summonPlantInterval ||
                slot == 1 && skillTimer >= summonWolfInterval ||
                slot == 2 && skillTimer >= summonBearInterval) &&
                GetPlayerToTouch(point).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius ?
                true : false;

            // Initialize timer
            holdTimer = 0f;
        }
        else if (Input.GetMouseButton(0))
        {

            // Player is touching, So distance is set to ground, then save it
            Vector3 distance = GetPlayerToTouch(GetTouchPosition());
            // The aim vector is only taken in Idle or Move; otherwise it stays zero.
            playerToTouch = CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move") ? distance : playerToTouch;

            // Move and Attack is one for each, so both dont work on same time
            isMove = distance.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius && !isPreSkill && !isTargetTouch &&
                (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));

            // Player hold the Pre-Skill event slot
            holdTimer = isPreSkill ? holdTimer + Time.deltaTime : 0f;

            // When player hold the skill event slot for a few seconds at still state and not tremble state
            skillTimer = !playerEffect.CheckTremble() && holdTimer >= preSkillHoldInterval && CheckCurrentAnimatorState("Idle") ?
                0f : skillTimer;
            // A zero skillTimer means a cast just happened, so the press state is cleared.
            isPreSkill = skillTimer != 0f ? isPreSkill : false;
            isTargetTouch = skillTimer != 0f ? isTargetTouch : false;
            // Movement is held back for the first 0.3 s after a cast.
            isMove = skillTimer < 0.3f ? false : isMove;
        }
        else if (Input.GetMouseButtonUp(0))
        {

            // Player not isPreSkill, Save playerToTouch
            playerToTouch = isPreSkill ? playerToTouch : GetPlayerToTouchTarget(GetTouchPosition());
            // A shot fires only on release, outside a skill press, and from Idle or Move.
            isAttacking = !isPreSkill && (isTargetTouch || playerToTouch != Vector3.zero) &&
                (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ?
                true : false;

            // Timer is initialize
            holdTimer = 0f;
            isPreSkill = false;
            isTargetTouch = false;

        }

        // Animator motion control
        playerMotion.SetMotion(isMove, playerToTouch);
        huntressAttack.SetAttack(isAttacking);

        // Skill animation properties, based local player slot type
        if (slot == 0)
        {

            // Skill animation
            huntressSummonPlant.SetSummonPlant(skillTimer);
        }
        else if (slot == 1)
        {
            huntressSummonWolf.SetSummonWolf(skillTimer);
        }
        else if (slot == 2)
        {
            huntressSummonBear.SetSummonBear(skillTimer);
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// Returns the ground point under the pointer, flattened to y 0, or Vector3.zero when the ray
    /// misses, which callers read as no point.
    /// </summary>
    Vector3 GetTouchPosition()
    {
        Ray cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit groundHit;
        Vector3 hitPoint = Vector3.zero;
        if (Physics.Raycast(cameraRay, out groundHit, rayLength, groundMask))
        {
            hitPoint = groundHit.point;
            hitPoint.y = 0f;
        }
        return hitPoint;
    }

    Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        Vector3 playerToMouse = hitPoint - transform.position;
        playerToMouse.y = 0f;
        return playerToMouse;
    }

    /// <summary>
    /// Returns a flat vector to the first player or monster near the point, skipping this player,
    /// or Vector3.zero when none is found.
    /// </summary>
    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        Collider[] targetColliders = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 playerToTarget = Vector3.zero;
        for (int i = 0; i < targetColliders.Length; i++)
        {
            if (targetColliders[i].gameObject == gameObject)
            {
                continue;
            }
            if (targetColliders[i].CompareTag("Player") || targetColliders[i].CompareTag("Monster"))
            {
                playerToTarget = targetColliders[i].transform.position - transform.position;
                playerToTarget.y = 0f;
                break;
            }
        }
        return playerToTarget;
    }
    
}
