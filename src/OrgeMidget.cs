/*
 * Runs a timed shrink form for an ogre player. The owning client asks the server to set the synced
 * flag. Every client's hook then plays the shrink sound, and only the local player schedules the
 * timed revert. Each frame, Update eases the local scale toward midgetScale or back to one.
 * Getters expose the attack damage, speed cap and hit sound.
 */
using UnityEngine;
using UnityEngine.Networking;

public class OrgeMidget : NetworkBehaviour
{
	public AudioClip orgeMidgetSound;
	public AudioClip orgeHitSound;
	public Vector3 midgetScale;
	public float midgetDuration;
	public float midgetSmoothTime;
	public float midgetMaxMoveSpeed;
	public int midgetAttackDamage;

	private AudioSource audioSource;
	private PlayerSkill playerSkill;
	private OrgeSlinger orgeSlinger;
	private OrgeAvatar orgeAvatar;

	/// <summary>
	/// The hook assigns the field itself, because in UNET a SyncVar with a hook does not store the
	/// incoming value on its own.
	/// </summary>
	[SyncVar(hook = "OnHookMidget")]
	private bool isMidgeting = false;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		playerSkill = GetComponent<PlayerSkill>();
		orgeSlinger = GetComponent<OrgeSlinger>();
		orgeAvatar = GetComponent<OrgeAvatar>();
	}

	/// <summary>
	/// Runs while shrunk, or while skill slot 2 is selected and the other forms are off, so the
	/// scale eases back to one after shrinking ends.
	/// </summary>
	private void Update()
	{
		if (isMidgeting || (playerSkill.GetSkillSlot() == 2 && !orgeSlinger.CheckSlinger() && !orgeAvatar.CheckAvatar()))
		{
			Midgeting();
		}
    }

	private void Midgeting()
	{
		Vector3 velocity = Vector3.zero;
		// Eases toward midgetScale while shrunk and toward Vector3.one otherwise, over roughly
		// midgetSmoothTime seconds.
		transform.localScale = Vector3.SmoothDamp(transform.localScale, 
			isMidgeting ? midgetScale : Vector3.one, ref velocity, midgetSmoothTime);
	}

	/// <summary>
	/// Only a timer value of exactly zero starts the form; any other value leaves it unchanged.
	/// </summary>
	public void SetMidget(float midgetTm)
	{
		if (midgetTm == 0)
		{
			CmdSetMidget(true);
		}
	}

	[Command]
	void CmdSetMidget(bool isMidget)
	{
		isMidgeting = isMidget;
	}

	void OnHookMidget(bool isMidget)
	{
		isMidgeting = isMidget;

		if (isMidget)
		{
			audioSource.clip = orgeMidgetSound;
			audioSource.Play();

			if (!isLocalPlayer)
			{
				return;
			}
			// Cancelling first restarts the countdown, so a renewed shrink lasts a full
			// midgetDuration from now rather than ending at the earlier deadline.
			if (IsInvoking("LoseMidget"))
			{
				CancelInvoke("LoseMidget");
			}
			Invoke("LoseMidget", midgetDuration);
		}
	}

	private void LoseMidget()
	{
		// Skips the command if the form already ended, for example after LoseMidgetServer cleared
		// it.
		if (isMidgeting)
		{
			CmdSetMidget(false);
		}
	}

	/// <summary>
	/// Clears the flag directly without a command. The SyncVar change then reaches clients, and
	/// their hooks play no sound for false.
	/// </summary>
	public void LoseMidgetServer()
	{
		isMidgeting = false;
	}

	public bool CheckMidget()
	{
		return isMidgeting;
	}

	public int GetMidgetAttackDamage()
	{
		return midgetAttackDamage;
	}

	public float GetMidgetMaxMoveSpeed()
	{
		return midgetMaxMoveSpeed;
	}

	public AudioClip GetOrgeHitSound()
	{
		return orgeHitSound;
	}
}
