using UnityEngine;
using UnityEngine.Networking;

public class HuntressSummonWolf : NetworkBehaviour
{
	public AudioClip huntressSummonSound;

	public GameObject wolfInstance;

	private AudioSource audioSource;

	private NetworkAnimator networkAnimator;

	private int order;

	public override void PreStartClient()
	{
		this.audioSource = base.GetComponent<AudioSource>();
		this.networkAnimator = base.GetComponent<NetworkAnimator>();
		this.order = 0;
	}

	public void SetSummonWolf(float summonWolfTm)
	{
		// Only a timer value of exactly zero starts the summon animation; any other value is
		// ignored.
		if (summonWolfTm == 0f)
		{
			this.Animating();
		}
	}

	private void Animating()
	{
		this.networkAnimator.SetTrigger("IsWolfSummoning");
	}

	/// <summary>
	/// Runs on every client that plays the animation, but only the local player's copy asks the
	/// server to spawn, so each cast yields one wolf.
	/// </summary>
	private void SummonWolf()
	{
		this.networkAnimator.animator.ResetTrigger("IsWolfSummoning");
		this.networkAnimator.animator.ResetTrigger("IsAttacking");
		this.audioSource.clip = this.huntressSummonSound;
		this.audioSource.Play();
		if (base.isLocalPlayer)
		{
			this.CmdSetSummonWolf();
		}
	}

	[Command]
	private void CmdSetSummonWolf()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(this.wolfInstance, base.transform.position, base.transform.rotation) as GameObject;
		// The owner is set before Spawn so the server instance knows it from the start.
		gameObject.GetComponent<WolfGuard>().SetOwner(base.transform.name);
		NetworkServer.Spawn(gameObject);
		// This sends a ClientRpc, so it must come after Spawn. The counter keeps names distinct,
		// e.g. "HeroWolfGuard0", then "HeroWolfGuard1".
		gameObject.GetComponent<WolfGuard>().SetUniqueName(base.transform.name + "WolfGuard" + this.order.ToString());
		this.order++;
	}
}
