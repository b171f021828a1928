/*
 * Runs a timed enlarged form for an ogre player that also changes health and toggles a sling mesh.
 * The owning client sends CmdSetSlinger, and the server flips the synced flag and hands
 * slingerHealthFactor to PlayerHealth. Every client's hook plays the sound on entry or shows the
 * sling again on exit, and only the local player schedules LoseSlinger after slingerDuration.
 * Update eases the scale toward slingerScale or back to one, and getters expose the sling object,
 * shoot point, force and sound.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class OrgeSlinger : NetworkBehaviour
{
	public AudioClip orgeSlingerSound;
	public AudioClip orgeSlingSound;
	public GameObject slingInstance;
	public Transform shootPoint;
	public MeshRenderer slingMeshRenderer;
	public Vector3 slingerScale;
	public float slingerDuration;
	public float slingerSmoothTime;
	public float slingerHealthFactor;
	public float slingAttackForce;

	private AudioSource audioSource;
	private PlayerSkill playerSkill;
	private OrgeAvatar orgeAvatar;
	private OrgeMidget orgeMidget;

	/// <summary>
	/// The hook assigns the field itself, because UNET does not store the value when a hook is set.
	/// </summary>
	[SyncVar(hook = "OnHookSlinger")]
	private bool isSlingering = false;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		playerSkill = GetComponent<PlayerSkill>();
		orgeAvatar = GetComponent<OrgeAvatar>();
		orgeMidget = GetComponent<OrgeMidget>();
	}

	private void Update()
	{
		// Runs while enlarged, or while skill slot 1 is selected and the other forms are off, so
		// the scale eases back after enlarging ends.
		if (isSlingering || (playerSkill.GetSkillSlot() == 1 && !orgeAvatar.CheckAvatar() && !orgeMidget.CheckMidget()))
		{
			Slingering();
		}
    }

	private void Slingering()
	{
		Vector3 velocity = Vector3.zero;
		transform.localScale = Vector3.SmoothDamp(transform.localScale,
			isSlingering ? slingerScale : Vector3.one, ref velocity, slingerSmoothTime);
	}

	/// <summary>
	/// Only a timer value of exactly zero starts the form; any other value is ignored.
	/// </summary>
	public void SetSlinger(float slingerTm)
	{
		if (slingerTm == 0)
		{
			CmdSetSlinger(true);
		}
	}

	[Command]
	void CmdSetSlinger(bool isSlinger)
	{
		// A repeated command would scale health again, so only a change of form is taken.
		if (isSlingering == isSlinger)
		{
			return;
		}
		isSlingering = isSlinger;
		// Passes the new state together with slingerHealthFactor to PlayerHealth on the server, so
		// health follows each change of form.
		GetComponent<PlayerHealth>().SetOrgeAvatarHealth(isSlinger, slingerHealthFactor);
	}

	void OnHookSlinger(bool isSlinger)
	{
		isSlingering = isSlinger;
		if (isSlinger)
		{
			audioSource.clip = orgeSlingerSound;
			audioSource.Play();

			if (!isLocalPlayer)
			{
				return;
			}
			// Cancelling first restarts the countdown, so a renewed enlargement lasts a full
			// slingerDuration from now.
			if (IsInvoking("LoseSlinger"))
			{
				CancelInvoke("LoseSlinger");
			}
			Invoke("LoseSlinger", slingerDuration);
		}
		else
		{
			// Ending the form re-enables the sling renderer on every client, whatever had hidden
			// it.
			SetSlingVisible(true);
		}
	}

	private void LoseSlinger()
	{
		if (isSlingering)
		{
			CmdSetSlinger(false);
		}
	}

	/// <summary>
	/// This server-side exit bypasses the change check in CmdSetSlinger, so it calls
	/// SetOrgeAvatarHealth with false even if the form was already off.
	/// </summary>
	public void LoseSlingerServer()
	{
		isSlingering = false;
		GetComponent<PlayerHealth>().SetOrgeAvatarHealth(false, slingerHealthFactor);
	}

	public bool CheckSlinger()
	{
		return isSlingering;
	}

	public float GetSlingAttackForce()
	{
		return slingAttackForce;
	}

	public GameObject GetSlingInstance()
	{
		return slingInstance;
	}

	public Transform GetShootPoint()
	{
		return shootPoint;
	}

	public AudioClip GetOrgeSlingSound()
	{
		return orgeSlingSound;
	}

	public void SetSlingVisible(bool isVisible)
	{
		slingMeshRenderer.enabled = isVisible;
	}
}
