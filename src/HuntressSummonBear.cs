/*
 * Spawns a bear guard for a networked character. An exactly zero timer fires the summoning
 * animation trigger. SummonBear plays the sound, and on the local player only it asks the server
 * to spawn the guard.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HuntressSummonBear : NetworkBehaviour
{
	public AudioClip huntressSummonSound;

	public GameObject bearInstance;

	private AudioSource audioSource;

	private NetworkAnimator networkAnimator;

	/// <summary>
	/// Only the server command advances this counter. For a character named P1 the guards become
	/// P1BearGuard0, then P1BearGuard1.
	/// </summary>
	private int order;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		order = 0;
	}

	public void SetSummonBear(float summonBearTm)
	{
		if (summonBearTm == 0f)
		{
			Animating();
		}
	}

	private void Animating()
	{
		networkAnimator.SetTrigger("IsBearSummoning");
	}

	private void SummonBear()
	{
		networkAnimator.animator.ResetTrigger("IsBearSummoning");
		networkAnimator.animator.ResetTrigger("IsAttacking");
		audioSource.clip = huntressSummonSound;
		audioSource.Play();
		if (isLocalPlayer)
		{
			CmdSetSummonBear();
		}
	}

	[Command]
	private void CmdSetSummonBear()
	{
		GameObject bearGuard = Instantiate(bearInstance, transform.position, transform.rotation) as GameObject;
		bearGuard.GetComponent<BearGuard>().SetOwner(transform.name);
		NetworkServer.Spawn(bearGuard);
		// The name is set after Spawn because SetUniqueName sends a ClientRpc, which needs a
		// spawned object. The owner name, set before Spawn, is kept only on the server copy.
		bearGuard.GetComponent<BearGuard>().SetUniqueName(transform.name + "BearGuard" + order.ToString());
		order++;
	}
}
