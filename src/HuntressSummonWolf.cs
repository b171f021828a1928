/*
 * Summons a wolf guard. A zero timer plays the summoning trigger, and SummonWolf then plays the
 * sound and sends a command from the local player. With that command the server instantiates the
 * prefab at the character's pose, records the owner, spawns it and names it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HuntressSummonWolf : NetworkBehaviour
{
	public AudioClip huntressSummonSound;

	public GameObject wolfInstance;

	private AudioSource audioSource;

	private NetworkAnimator networkAnimator;

	/// <summary>
	/// Increments only on the server, giving names P1WolfGuard0, P1WolfGuard1 and so on.
	/// </summary>
	private int order;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		order = 0;
	}

	public void SetSummonWolf(float summonWolfTm)
	{
		if (summonWolfTm == 0f)
		{
			Animating();
		}
	}

	private void Animating()
	{
		networkAnimator.SetTrigger("IsWolfSummoning");
	}

	private void SummonWolf()
	{
		networkAnimator.animator.ResetTrigger("IsWolfSummoning");
		networkAnimator.animator.ResetTrigger("IsAttacking");
		audioSource.clip = huntressSummonSound;
		audioSource.Play();
		if (isLocalPlayer)
		{
			CmdSetSummonWolf();
		}
	}

	[Command]
	private void CmdSetSummonWolf()
	{
		GameObject wolfGuard = Instantiate(wolfInstance, transform.position, transform.rotation) as GameObject;
		wolfGuard.GetComponent<WolfGuard>().SetOwner(transform.name);
		// The owner is assigned before Spawn. Naming waits until after Spawn because its ClientRpc
		// needs a network identity.
		NetworkServer.Spawn(wolfGuard);
		wolfGuard.GetComponent<WolfGuard>().SetUniqueName(transform.name + "WolfGuard" + order.ToString());
		order++;
	}
}
