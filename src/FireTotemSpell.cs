/*
 * Drives a particle-based projectile whose trigger collider follows its first particle, so hits
 * register where the fireball is drawn. On the server, OnTriggerEnter filters contacts, then takes
 * one of three outcomes. A successful warrior counter reflects the spell and hands ownership to
 * the counterer. A creature hit takes damage and may give kill credit. A totem or guard hit
 * expires the object. Clients are then told to play the impact and destroy the spell.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FireTotemSpell : NetworkBehaviour
{
    public int hitDamage;
    public float collideOffset;
    public float destroyDelay;
    private AudioSource audioSource;
    private ParticleSystem fireTotemEffect;
    private SphereCollider sphereCollider;
    private ParticleSystem.Particle[] fireTotemParticles;
    private string owner;
    private bool isExpired;
    private bool isCountered;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        fireTotemEffect = GetComponent<ParticleSystem>();
        sphereCollider = GetComponent<SphereCollider>();
        isExpired = false;
        isCountered = false;

        // Destroying after the particle lifetime plus destroyDelay removes the spell even if it
        // never hits anything.
        Destroy(gameObject, fireTotemEffect.startLifetime + destroyDelay);
    }

    void Start()
    {
        // One slot is enough because only the first particle's position is read.
        fireTotemParticles = new ParticleSystem.Particle[1];
    }

    void Update()
    {
        if (fireTotemEffect.GetParticles(fireTotemParticles) == 0)
            return;

        // When no particle is alive, the collider keeps its last centre.
        sphereCollider.center = fireTotemParticles[0].position;
    }

    void OnTriggerEnter(Collider other)
    {
        if (isServer == false)
            return;

        // Contacts with trigger colliders are ignored; only solid colliders count.
        if (other.isTrigger == true)
            return;

        if (fireTotemEffect.GetParticles(fireTotemParticles) == 0)
            return;

        // After a hit, later contacts are ignored, but a countered fireball stays live for one more
        // hit.
        if (isExpired == true && isCountered == false)
            return;

        // Totems that share the spell's owner are passed through, including after a counter
        // changes the owner.
        if (other.GetComponent<FireTotem>() != null && other.GetComponent<FireTotem>().GetOwner() == owner)
            return;

        if (other.name == "Arrow(Clone)" || other.name == "VenomousArrow(Clone)" || other.name == "Dart(Clone)" ||
            other.name == "Sling(Clone)" || other.name == "WoodArrow(Clone)" || other.name == "IceSpike(Clone)")
            return;

        // Clearing isCountered here is what limits a reflected spell to a single extra hit; a
        // second counter sets it again.
        isExpired = true;
        isCountered = false;

        Vector3 frontOffset = transform.forward * collideOffset;
        // The particle position is treated as local and converted to world space, then pulled back
        // by collideOffset along the spell's forward, so block and counter checks test a point
        // just behind the particle.
        Vector3 colTriggerPosition = transform.TransformPoint(fireTotemParticles[0].position) - frontOffset;

        WarriorCounter warriorCounter = other.GetComponent<WarriorCounter>();
        AIWarriorCounter aIWarriorCounter = other.GetComponent<AIWarriorCounter>();
        if (warriorCounter != null && warriorCounter.CheckCounter(colTriggerPosition) || aIWarriorCounter != null && aIWarriorCounter.CheckCounter(colTriggerPosition))
        {
            isCountered = true;
            // From here on, kills are credited to the counterer and its own totems are skipped.
            owner = other.name;
            RpcCounter(colTriggerPosition, other.name);
            return;
        }

        PlayerHealth target = other.GetComponent<PlayerHealth>();
        AIHealth aITarget = other.GetComponent<AIHealth>();
        PlayerEffect playerEffect = other.GetComponent<PlayerEffect>();
        AIEffect aIEffect = other.GetComponent<AIEffect>();
        WarriorBlock warriorBlock = other.GetComponent<WarriorBlock>();
        int totalHitDamage = hitDamage;
        GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aIGargoyleEvolve = other.GetComponent<AIGargoyleEvolve>();
        // Evolve components may replace the base damage before the curse doubling below.
        if (gargoyleEvolve != null)
            totalHitDamage = gargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
        else if (aIGargoyleEvolve != null)
            totalHitDamage = aIGargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);

        if (target != null)
        {
            if (warriorBlock == null || warriorBlock.CheckBlocking(colTriggerPosition) == false)
            {
                // A cursed target takes double damage, e.g. 10 becomes 20. A kill is credited only
                // when TakeDamage returns true and the victim is not the spell's owner.
                if (target.TakeDamage(playerEffect != null && playerEffect.CheckCurse() == true ? totalHitDamage * 2 : totalHitDamage) == true && other.name != owner)
                    CheckAddKill();
            }
        }
        else if (aITarget != null)
        {
            if (warriorBlock == null || warriorBlock.CheckBlocking(colTriggerPosition) == false)
            {
                if (aITarget.TakeDamage(aIEffect != null && aIEffect.CheckCurse() == true ? totalHitDamage * 2 : totalHitDamage) == true && other.name != owner)
                    CheckAddKill();
            }
        }
        else if (other.GetComponent<QuakeTotem>() != null)
            other.GetComponent<QuakeTotem>().SetExpired();
        else if (other.GetComponent<FireTotem>() != null)
            other.GetComponent<FireTotem>().SetExpired();
        else if (other.GetComponent<ShockTotem>() != null)
            other.GetComponent<ShockTotem>().SetExpired();
        else if (other.GetComponent<JokerDuplication>() != null)
            other.GetComponent<JokerDuplication>().SetExpired();
        else if (other.GetComponent<PlantGuard>() != null)
            other.GetComponent<PlantGuard>().SetExpired(1);
        else if (other.GetComponent<WolfGuard>() != null)
            other.GetComponent<WolfGuard>().SetExpired(1);
        else if (other.GetComponent<BearGuard>() != null)
            other.GetComponent<BearGuard>().SetExpired(1);

        // Reached for every contact that is neither filtered nor countered, blocked hits included.
        RpcTriggerEnter();
    }

    [ClientRpc]
    void RpcCounter(Vector3 point, string name)
    {
        // While playing, the current particles are cleared and the object is switched off and back
        // on. It is then moved to the contact point, turned around, and its collider is recentred
        // on the object.
        if (fireTotemEffect.isPlaying == true)
        {
            fireTotemEffect.Clear();
            gameObject.SetActive(false);
        }
        transform.position = point;
        transform.rotation = Quaternion.LookRotation(-transform.forward);
        sphereCollider.center = Vector3.zero;
        gameObject.SetActive(true);
    }

    [ClientRpc]
    void RpcTriggerEnter()
    {
        audioSource.Play();
        fireTotemEffect.Clear(false);
        Destroy(gameObject, destroyDelay);
    }

    public void SetOwner(string name)
    {
        owner = name;
    }

    void CheckAddKill()
    {
        if (owner != string.Empty)
        {
            // The owner is looked up by object name, and no kill is counted if that object is
            // gone. PlayerScore is preferred, with AIScore used otherwise.
            GameObject character = GameObject.Find(owner);
            if (character == null)
                return;
            PlayerScore characterScore = character.GetComponent<PlayerScore>();
            AIScore aICharacterScore = character.GetComponent<AIScore>();
            if (characterScore != null)
                characterScore.AddKill();
            else
                aICharacterScore.AddKill();
        }
    }
}
