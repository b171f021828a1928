/*
 * Resolves the archer's dead-aim shot on the server from a client-side animation. SetDeadAim
 * starts the animation, and the animation's DeadAim event plays the sound and effect on each peer.
 * The owning client's command then raycasts once on the server from the effect's transform. A
 * killing hit credits this archer's score; otherwise the first matching projectile, summon or
 * guard component on the hit object is expired. Every method relies on the audio source and
 * network animator that PreStartClient caches.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Player skill, slot 1: a raycast shot that damages the first unit hit or expires the first
/// projectile, totem or guard in its path. The controller's shared skill timer at exactly 0 is the
/// cast.
/// </summary>
public class ArcherDeadAim : NetworkBehaviour
{
    public AudioClip archerDeadAimSound;

    public ParticleSystem deadAimEffect;
    /// <summary>
    /// Raycast length in world units; anything farther away is not hit.
    /// </summary>
    public float deadAimRange;
    public int deadAimDamage;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    public void SetDeadAim(float deadAimTm)
    {
        // Exact float comparison, so a timer value such as 0.01 does not cast.
        if (deadAimTm == 0)
            Animating();
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsDeadAiming");
    }

    /// <summary>
    /// Animation event run on every peer; only the owning client sends the shot to the server.
    /// </summary>
    void DeadAim()
    {
        // Clears the trigger that started this shot so it cannot restart the state after the shot
        // ends.
        networkAnimator.animator.ResetTrigger("IsDeadAiming");
        audioSource.clip = archerDeadAimSound;
        audioSource.Play();

        // The effect is started only when stopped, so a shot during a running effect leaves it
        // playing on.
        if (deadAimEffect.isStopped)
            deadAimEffect.Play();

        if (isLocalPlayer)
            CmdDeadAim();
    }

    [Command]
    void CmdDeadAim()
    {
        RaycastHit hit;
        // Raycast reports only the nearest collider, so nothing behind the first hit is affected;
        // with no hit within range the command does nothing.
        if (!Physics.Raycast(new Ray(deadAimEffect.transform.position, deadAimEffect.transform.forward), out hit, deadAimRange))
            return;

        // Components are read from the collider's own object, not its parents.
        GameObject other = hit.collider.gameObject;
        int receiveDamage = deadAimDamage;

        // The shot counts as magic (false): a damage of 40 becomes 80 against EvolvePhysics and 20
        // against EvolveMagic.
        if (other.GetComponent<GargoyleEvolve>() != null)
            receiveDamage = other.GetComponent<GargoyleEvolve>().CheckGetEvolveDamage(false, deadAimDamage);
        else if (other.GetComponent<AIGargoyleEvolve>() != null)
            receiveDamage = other.GetComponent<AIGargoyleEvolve>().CheckGetEvolveDamage(false, deadAimDamage);

        PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
        AIHealth aiHealth = other.GetComponent<AIHealth>();

        // A hit that damages without killing returns false and lets the chain go on to the expire
        // checks below.
        if (playerHealth != null && playerHealth.TakeDamage(receiveDamage))
            GetComponent<PlayerScore>().AddKill();
        else if (aiHealth != null && aiHealth.TakeDamage(receiveDamage))
            GetComponent<PlayerScore>().AddKill();

        else if (other.GetComponent<Arrow>() != null)
            other.GetComponent<Arrow>().SetExpired();
        else if (other.GetComponent<VenomousArrow>() != null)
            other.GetComponent<VenomousArrow>().SetExpired();
        else if (other.GetComponent<Dart>() != null)
            other.GetComponent<Dart>().SetExpired();
        else if (other.GetComponent<Sling>() != null)
            other.GetComponent<Sling>().SetExpired();

        else if (other.GetComponent<QuakeTotem>() != null)
            other.GetComponent<QuakeTotem>().SetExpired();
        else if (other.GetComponent<FireTotem>() != null)
            other.GetComponent<FireTotem>().SetExpired();
        else if (other.GetComponent<ShockTotem>() != null)
            other.GetComponent<ShockTotem>().SetExpired();
        else if (other.GetComponent<JokerDuplication>() != null)
            other.GetComponent<JokerDuplication>().SetExpired();
        else if (other.GetComponent<PlantGuard>() != null)
            other.GetComponent<PlantGuard>().SetExpired(defenseLevel.melee);
        else if (other.GetComponent<WolfGuard>() != null)
            other.GetComponent<WolfGuard>().SetExpired(defenseLevel.melee);
        else if (other.GetComponent<BearGuard>() != null)
            other.GetComponent<BearGuard>().SetExpired(defenseLevel.ranged);
        else if (other.GetComponent<IceSpike>() != null)
            other.GetComponent<IceSpike>().SetExpired();
    }
}
