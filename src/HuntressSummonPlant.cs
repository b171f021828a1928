using UnityEngine;
using UnityEngine.Networking;

public class HuntressSummonPlant : NetworkBehaviour
{
	public AudioClip huntressSummonSound;

	public GameObject plantInstance;

	private AudioSource audioSource;

	private NetworkAnimator networkAnimator;

	private int order;

	public override void PreStartClient()
	{
		this.audioSource = base.GetComponent<AudioSource>();
		this.networkAnimator = base.GetComponent<NetworkAnimator>();
		this.order = 0;
	}

	public void SetSummonPlant(float summonPlantTm)
	{
		// Only a timer value of exactly zero starts the summon animation; any other value is
		// ignored.
		if (summonPlantTm == 0f)
		{
			this.Animating();
		}
	}

	private void Animating()
	{
		this.networkAnimator.SetTrigger("IsPlantSummoning");
	}

	/// <summary>
	/// Runs on every client that plays the animation, but only the local player's copy asks the
	/// server to spawn, so each cast yields one plant.
	/// </summary>
	private void SummonPlant()
	{
		this.networkAnimator.animator.ResetTrigger("IsPlantSummoning");
		this.networkAnimator.animator.ResetTrigger("IsAttacking");
		this.audioSource.clip = this.huntressSummonSound;
		this.audioSource.Play();
		if (base.isLocalPlayer)
		{
			this.CmdSetSummonPlant();
		}
	}

	[Command]
	private void CmdSetSummonPlant()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(this.plantInstance, base.transform.position, base.transform.rotation) as GameObject;
		// The owner is set before Spawn so the server instance knows it from the start.
		gameObject.GetComponent<PlantGuard>().SetOwner(base.transform.name);
		NetworkServer.Spawn(gameObject);
		// This sends a ClientRpc, so it must come after Spawn. The counter keeps names distinct,
		// e.g. "HeroPlantGuard0", then "HeroPlantGuard1".
		gameObject.GetComponent<PlantGuard>().SetUniqueName(base.transform.name + "PlantGuard" + this.order.ToString());
		this.order++;
	}
}
