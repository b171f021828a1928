using UnityEngine;
using UnityEngine.Networking;

public class HuntressSummonBear : NetworkBehaviour
{
	public AudioClip huntressSummonSound;

	public GameObject bearInstance;

	private AudioSource audioSource;

	private NetworkAnimator networkAnimator;

	private int order;

	public override void PreStartClient()
	{
		this.audioSource = base.GetComponent<AudioSource>();
		this.networkAnimator = base.GetComponent<NetworkAnimator>();
		this.order = 0;
	}

	public void SetSummonBear(float summonBearTm)
	{
		// Only a timer value of exactly zero starts the summon animation; any other value is
		// ignored.
		if (summonBearTm == 0f)
		{
			this.Animating();
		}
	}

	private void Animating()
	{
		this.networkAnimator.SetTrigger("IsBearSummoning");
	}

	/// <summary>
	/// Runs on every client that plays the animation, but only the local player's copy asks the
	/// server to spawn, so each cast yields one bear.
	/// </summary>
	private void SummonBear()
	{
		this.networkAnimator.animator.ResetTrigger("IsBearSummoning");
		this.networkAnimator.animator.ResetTrigger("IsAttacking");
		this.audioSource.clip = this.huntressSummonSound;
		this.audioSource.Play();
		if (base.isLocalPlayer)
		{
			this.CmdSetSummonBear();
		}
	}

	[Command]
	private void CmdSetSummonBear()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(this.bearInstance, base.transform.position, base.transform.rotation) as GameObject;
		// The owner is set before Spawn so the server instance knows it from the start.
		gameObject.GetComponent<BearGuard>().SetOwner(base.transform.name);
		NetworkServer.Spawn(gameObject);
		// This sends a ClientRpc, so it must come after Spawn. The counter keeps names distinct,
		// e.g. "HeroBearGuard0", then "HeroBearGuard1".
		gameObject.GetComponent<BearGuard>().SetUniqueName(base.transform.name + "BearGuard" + this.order.ToString());
		this.order++;
	}
}
