/*
 * Runs the ranged bomb skill for an AI whose AISkill slot is 0. CheckCastBomb stores the target
 * and starts the CheckBomb poll. A tick passes only if the cooldown, the state and a random roll
 * allow it and a ray has a clear line to the target; it then switches AIMotion to Cast and fires
 * the IsBombing trigger. Bomb spawns the projectile on the server and returns to Attack, while
 * BombBegin and BombEnd hide the dagger mesh during the throw.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAlchemistBomb : NetworkBehaviour
{
    public AudioClip alchemistBombSound;

    public GameObject bombInstance;
    public Transform shootPoint;
    public MeshRenderer daggerMeshRenderer;
    /// <summary>
    /// Delay and period of the CheckBomb poll, in seconds.
    /// </summary>
    public float checkSkillInterval;
    public float bombCheckOffset;
    public float bombCheckRange;
    public float bombInterval;
    /// <summary>
    /// Chance out of 10 per poll tick: a cast needs Random.Range(0, 10) below this, so 4 gives 4 in
    /// 10.
    /// </summary>
    public int castSkillProbability;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;
    float skillTimer;
    GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // Starts full, so the first bomb needs no cooldown wait.
        skillTimer = bombInterval;
    }

    [ServerCallback]
    void Update()
    {
        skillTimer += Time.deltaTime;
    }

    public void CheckCastBomb(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckBomb"))
        {
            InvokeRepeating("CheckBomb", checkSkillInterval, checkSkillInterval);
        }
    }

    void CheckBomb()
    {
        // The poll stops when the target is gone, when dead, after the skill slot changes, or
        // when patrolling. SetSpot starts it again.
        if (targetSpot == null || aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 0 || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckBomb"))
            {
                CancelInvoke("CheckBomb");
            }
            return;
        }

        // These conditions only skip this tick; the poll keeps running.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < bombInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0,10) >= castSkillProbability)
        {
            return;
        }

        Vector3 direction = targetSpot.transform.position - transform.position;
        Vector3 castOffset = direction.normalized * bombCheckOffset;
        Vector3 castPosition = transform.position + castOffset;

        RaycastHit hit;
        // The ray starts bombCheckOffset units toward the target and must hit the target first
        // within bombCheckRange, so anything in between blocks the cast.
        Ray checkRay = new Ray { origin = castPosition, direction = direction };

        if (Physics.Raycast(checkRay, out hit, bombCheckRange))
        {
            if (targetSpot != null && hit.collider.gameObject == targetSpot)
            {
                // Resetting the timer starts the bombInterval cooldown.
                skillTimer = 0;
                aiMotion.StopNavMeshAgent();
                aiMotion.SetAIBehavior(AIBehavior.Cast);
                if (!aiEffect.CheckCramp())
                {
                    transform.rotation = Quaternion.LookRotation(direction);
                }
                networkAnimator.SetTrigger("IsBombing");
                aiMotion.SetMotionOrientation(true);

                if (IsInvoking("SetBombOver"))
                {
                    CancelInvoke("SetBombOver");
                }
                // Clears orientation after 0.5 s; if Bomb runs first, it cancels this and clears
                // orientation at once.
                Invoke("SetBombOver", 0.5f);
            }
        }
    }
    
    void Bomb()
    {
        networkAnimator.animator.ResetTrigger("IsBombing");

        audioSource.clip = alchemistBombSound;
        audioSource.Play();

        // The sound plays everywhere; the spawn and the return to Attack happen only on the
        // server.
        if (!isServer)
        {
            return;
        }

        BombDamage();

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        if (IsInvoking("SetBombOver"))
        {
            CancelInvoke("SetBombOver");
        }
        SetBombOver();
    }

    void BombBegin()
    {
        daggerMeshRenderer.enabled = false;
        if (IsInvoking("BombEnd"))
        {
            CancelInvoke("BombEnd");
        }
        // The dagger stays hidden for 1.4 s; another call restarts that time.
        Invoke("BombEnd", 1.4f);
    }

    void BombEnd()
    {
        daggerMeshRenderer.enabled = true;
      if (IsInvoking("BombEnd"))
        {
            CancelInvoke("BombEnd");
        }
    }

    void BombDamage()
    {
        GameObject bomb = Instantiate(bombInstance, shootPoint.position, shootPoint.rotation) as GameObject;
        // The spawned bomb records this object's name as its owner.
        bomb.GetComponent<Bomb>().SetOwner(transform.name);
        NetworkServer.Spawn(bomb);
    }

    void SetBombOver()
    {
        aiMotion.SetMotionOrientation(false);
    }
}
