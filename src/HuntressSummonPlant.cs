/*
 * Works like the bear summon but for a plant guard. An exactly zero timer starts the animation.
 * SummonPlant clears the summon and attack triggers and plays the sound, then the local player's
 * command has the server build, own, spawn and name the guard.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HuntressSummonPlant : NetworkBehaviour
{
	public AudioClip huntressSummonSound;

	public GameObject plantInstance;

	private AudioSource audioSource;

	private NetworkAnimator networkAnimator;

	/// <summary>
	/// Per-character count, so each plant guard from one character gets a distinct name such as
	/// P1PlantGuard0, P1PlantGuard1.
	/// </summary>
	private int order;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		order = 0;
	}

	public void SetSummonPlant(float summonPlantTm)
	{
		if (summonPlantTm == 0f)
		{
			Animating();
		}
	}

	private void Animating()
	{
		networkAnimator.SetTrigger("IsPlantSummoning");
	}

	private void SummonPlant()
	{
		networkAnimator.animator.ResetTrigger("IsPlantSummoning");
		networkAnimator.animator.ResetTrigger("IsAttacking");
		audioSource.clip = huntressSummonSound;
		audioSource.Play();
		if (isLocalPlayer)
		{
			CmdSetSummonPlant();
		}
	}

	[Command]
	private void CmdSetSummonPlant()
	{
		GameObject plantGuard = Instantiate(plantInstance, transform.position, transform.rotation) as GameObject;
		plantGuard.GetComponent<PlantGuard>().SetOwner(transform.name);
		NetworkServer.Spawn(plantGuard);
		// This follows Spawn because the name reaches clients by ClientRpc.
		plantGuard.GetComponent<PlantGuard>().SetUniqueName(transform.name + "PlantGuard" + order.ToString());
		order++;
	}
}
