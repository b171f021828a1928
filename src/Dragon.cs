using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Server-driven dragon. The first player to come near while it has no owner becomes its owner;
/// it turns to other living players it spots and breathes DragonFire at the one in its attack
/// range, with the fire's kills credited to the owner.
/// </summary>
public class Dragon : NetworkBehaviour {
	public AudioClip dragonAttackSound;
	public GameObject dragonFire;
	public Transform shootPoint;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private string owner;
	private GameObject playerSpot;
	private PlayerEffect playerSpotEffect;
	private AIEffect aiSpotEffect;

	public override void PreStartClient ()
	{
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		// An empty owner gives the fire no one to credit.
		owner = string.Empty;
	}

	[ServerCallback]
	void Update ()
	{
		if (NetworkServer.active == false || playerSpot == null) {
			return;
		}

		// A dead spot is dropped; a living one is faced.
		if ((playerSpotEffect != null && playerSpotEffect.CheckDead () == true) || (aiSpotEffect != null && aiSpotEffect.CheckDead () == true)) {
			playerSpot = null;
		} else if (CheckCurrentAnimatorState ("Idle") == true) {
			Vector3 dir = playerSpot.transform.position - transform.position;
			dir.y = 0;
			transform.rotation = Quaternion.LookRotation (dir);
		}
	}

	public void CheckSetOwner (GameObject ownerGO)
	{
		if (owner == string.Empty) {
			owner = ownerGO.name;
			// The owner is no longer held as a spot, so another player can be taken.
			if (playerSpot == ownerGO) {
				playerSpot = null;
			}
		}
	}

	/// <summary>
	/// Takes a living player other than the owner when the dragon has no spot.
	/// </summary>
	public void SetSpot (GameObject spotGO)
	{
		if (spotGO.name == owner || playerSpot != null) {
			return;
		}

		PlayerEffect spotEffect = spotGO.GetComponent<PlayerEffect> ();
		AIEffect aSpotEffect = spotGO.GetComponent<AIEffect> ();
		if ((spotEffect != null && spotEffect.CheckDead () == true) || (aSpotEffect != null && aSpotEffect.CheckDead () == true)) {
			return;
		}

		playerSpot = spotGO;
		playerSpotEffect = spotEffect;
		aiSpotEffect = aSpotEffect;
	}

	/// <summary>
	/// Acts only on the current spot, never on the owner, and only from Idle, so a breath in
	/// progress is not restarted each step.
	/// </summary>
	public void SetAttack (GameObject attackGO)
	{
		if (attackGO.name == owner || attackGO != playerSpot) {
			return;
		}

		if (CheckCurrentAnimatorState ("Idle") == true) {
			Vector3 dir = attackGO.transform.position - transform.position;
			dir.y = 0;
			transform.rotation = Quaternion.LookRotation (dir);
			networkAnimator.SetTrigger ("IsAttacking");
		}
	}

	/// <summary>
	/// Animation event. The sound plays wherever this runs; the fire is spawned only on the server.
	/// </summary>
	void DragonBreath ()
	{
		networkAnimator.animator.ResetTrigger ("IsAttacking");

		audioSource.clip = dragonAttackSound;
		audioSource.Play ();

		if (isServer == false) {
			return;
		}

		GameObject fire = Instantiate (dragonFire, shootPoint.position, shootPoint.rotation) as GameObject;
		// The owner is set before Spawn, while the fire exists only on the server.
		fire.GetComponent<DragonFire> ().SetOwner (owner);
		NetworkServer.Spawn (fire);
	}

	bool CheckCurrentAnimatorState (string name)
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo (0).IsName (name);
	}
}
