using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The player twin of AIEffect: stun, tremble, curse, bleeding and venom, synced so the owning
/// client sees them. Death is the health's own state.
/// </summary>
public class PlayerEffect : NetworkBehaviour {
	private PlayerHealth playerHealth;

	/// <summary>
	/// With a hook set, UNet does not assign the value on clients, so every hook stores the new
	/// value itself.
	/// </summary>
	[SyncVar (hook = "OnStunned")] private bool isStunning;

	[SyncVar (hook = "OnTrembled")] private bool isTrembling;

	[SyncVar (hook = "OnVenomous")] private bool isVenomous;
	private string venomousOwner;
	private float venomousTriggerDistance;
	private int venomousTriggerDamage;
	private float venomousDistance;

	[SyncVar (hook = "OnCursed")] private bool isCursed;

	[SyncVar (hook = "OnBleeding")] private bool isBleeding;
	private string bleedingOwner;
	private int bleedingDamage;

	public override void PreStartClient()
	{
		playerHealth = GetComponent<PlayerHealth> ();
		isStunning = false;
		isTrembling = false;
		isVenomous = false;
		isCursed = false;
		isBleeding = false;
		venomousDistance = 0f;
	}

	public bool CheckDead()
	{
		return playerHealth.CheckDead ();
	}

	public void SetStun(float stunDuration)
	{
		if (CheckDead ()) {
			return;
		}

		// Reapplying restarts the timer instead of stacking.
		if (IsInvoking ("EndStun")) {
			CancelInvoke ("EndStun");
		}

		Invoke ("EndStun", stunDuration);

		isStunning = true;
	}

	void EndStun()
	{
		isStunning = false;
	}

	public bool CheckStun()
	{
		return isStunning;
	}

	void OnStunned(bool isStunned)
	{
		isStunning = isStunned;
	}

	public void SetTremble(float trembleDuration)
	{
		if (IsInvoking ("EndTremble")) {
			CancelInvoke ("EndTremble");
		}

		Invoke ("EndTremble", trembleDuration);

		isTrembling = true;
	}

	void EndTremble()
	{
		isTrembling = false;
	}

	public bool CheckTremble()
	{
		return isTrembling;
	}

	void OnTrembled(bool isTrembled)
	{
		isTrembling = isTrembled;
	}

	public void SetVenomous(string owner, float venomousDuration, 
		float triggerDistance, int triggerDamage)
	{
		if (IsInvoking ("EndVenomous")) {
			CancelInvoke ("EndVenomous");
		}

		Invoke ("EndVenomous", venomousDuration);
		venomousTriggerDistance = triggerDistance;
		venomousTriggerDamage = triggerDamage;
		venomousOwner = owner;

		isVenomous = true;
	}

	void EndVenomous()
	{
		isVenomous = false;
	}

	/// <summary>
	/// Damage comes from distance moved, as in AIEffect: every triggerDistance moved returns the
	/// trigger damage once.
	/// </summary>
	public int CheckVenomous(float distance)
	{
		if (isVenomous) {
			venomousDistance += distance;
			if (venomousDistance >= venomousTriggerDistance) {
				venomousDistance = 0f;
				return venomousTriggerDamage;
			}
		} else {
			venomousDistance = 0f;
		}

		return 0;
	}

	public string GetVenomousOwner() {
		return venomousOwner;
	}

	void OnVenomous(bool isVenomoused)
	{
		isVenomous = isVenomoused;
	}

	public void SetCurse(float duration)
	{
		if (IsInvoking ("EndCurse")) {
			CancelInvoke ("EndCurse");
		}

		Invoke ("EndCurse", duration);
		isCursed = true;
	}

	void EndCurse()
	{
		isCursed = false;
	}

	public bool CheckCurse()
	{
		return isCursed;
	}

	void OnCursed(bool isCursedex)
	{
		isCursed = isCursedex;
	}

	public void SetBleeding(string owner, float duration, float rate, int damage)
	{
		if (IsInvoking ("EndBleeding")) {
			CancelInvoke ("EndBleeding");
		}
		Invoke ("EndBleeding", duration);

		if (IsInvoking ("Bleeding")) {
			CancelInvoke ("Bleeding");
		}
		// The first tick comes after one rate interval, and reapplying restarts the schedule.
		InvokeRepeating ("Bleeding", rate, rate);

		bleedingOwner = owner;
		bleedingDamage = damage;
		isBleeding = true;
	}

	void EndBleeding()
	{
		isBleeding = false;

		if (IsInvoking ("Bleeding")) {
			CancelInvoke ("Bleeding");
		}
	}

	public bool CheckBleeding()
	{
		return isBleeding;
	}

	void OnBleeding(bool isBled)
	{
		isBleeding = isBled;
	}

	/// <summary>
	/// The killing tick credits the bleed's owner and stops the ticks; a dead player takes none.
	/// </summary>
	void Bleeding()
	{
		if (playerHealth.TakeDamage (bleedingDamage)) {
			GameObject ownerPlayer = GameObject.Find(bleedingOwner);
			if (ownerPlayer != null) {
				PlayerScore playerScore = ownerPlayer.GetComponent<PlayerScore> ();
				AIScore aiScore = ownerPlayer.GetComponent<AIScore> ();

				if (playerScore != null) {
					playerScore.AddKill ();
				} else {
					aiScore.AddKill ();
				}
			}

			if (IsInvoking("Bleeding")) {
				CancelInvoke ("Bleeding");
			}
		}
	}
}
