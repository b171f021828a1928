/*
 * Tracks timed status effects on an AI-controlled unit as networked flags: stun, tremble, venom,
 * freeze, cramp, curse and bleed. Each Set method restarts a named Invoke timer, and when that
 * timer fires its End method clears the flag. SyncVar hooks copy each flag on clients, and for
 * stun and freeze they also pass it on to AIMotion. Callers pull venom damage by reporting
 * distance moved to CheckVenomous, while a repeating Bleeding invoke pushes bleed damage into
 * AIHealth. ClearEffects cancels every pending timer and resets all effect flags.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIEffect : NetworkBehaviour {
	private AIMotion aiMotion;
	private bool isDead;

	[SyncVar (hook = "OnStunned")] private bool isStunning;

	[SyncVar (hook = "OnTrembled")] private bool isTrembling;

	[SyncVar (hook = "OnVenomous")] private bool isVenomous;
	[SyncVar] private string venomousOwner;
	[SyncVar] private float venomousTriggerDistance;
	[SyncVar] private int venomousTriggerDamage;
	private float venomousDistance;

	[SyncVar (hook = "OnFrozen")] private bool isFrozen;
	[SyncVar] private float frozenBasicMoveRate;

	[SyncVar (hook = "OnCramp")] private bool isCramp;

	[SyncVar (hook = "OnCursed")] private bool isCursed;

	[SyncVar (hook = "OnBleeding")] private bool isBleeding;
	private string bleedingOwner;
	private int bleedingDamage;
	private AIHealth aiHealth;

	/// <summary>
	/// Caches AIMotion and AIHealth and resets the flags before the object starts on a client.
	/// SetDead, the stun and freeze hooks, and Bleeding all use these cached components.
	/// </summary>
	public override void PreStartClient()
	{
		aiMotion = GetComponent<AIMotion> ();
		isDead = false;
		isStunning = false;
		isTrembling = false;
		isVenomous = false;
		isFrozen = false;
		isCramp = false;
		isCursed = false;
		isBleeding = false;
		venomousDistance = 0f;
		aiHealth = GetComponent<AIHealth> ();
	}

	/// <summary>
	/// Disables AIMotion while dead so it stops updating. Only SetStun checks this flag, so the
	/// other effects can still be applied to a dead unit.
	/// </summary>
	public void SetDead(bool die)
	{
		isDead = die;
		aiMotion.SetMotionDead (die);
		aiMotion.enabled = !die;
	}

	public bool CheckDead()
	{
		return isDead;
	}

	public void SetStun(float stunDuration)
	{
		if (CheckDead ()) {
			return;
		}

		// Cancelling first makes a new stun replace the remaining time rather than stack: a 3 s
		// stun applied 1 s into a 5 s stun ends 3 s later.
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

	/// <summary>
	/// With a hook set, the synced value is not assigned automatically, so the hook must store it
	/// itself. On the server, the start of a stun also interrupts lightning or frost casting.
	/// </summary>
	void OnStunned(bool isStunned)
	{
		isStunning = isStunned;
		aiMotion.SetMotionStun (isStunned);

		if (isStunned && isServer) {
			if (GetComponent<AIMageLightning> () != null) {
				GetComponent<AIMageLightning> ().ClearLighting ();
			}
			if (GetComponent<AIMageFrost> () != null) {
				GetComponent<AIMageFrost> ().ClearFrosting ();
			}
		}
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

	/// <summary>
	/// Owner and trigger values are SyncVars, so clients see the same venom parameters.
	/// </summary>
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
	/// Sums the distance moved while venomous. With a trigger distance of 5, three moves of 2
	/// return 0, 0 and then the damage, and the total resets to 0, dropping the extra 1. Outside
	/// venom the total is reset, so a new venom starts counting from zero.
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

	public void SetFrozen(float duration, float moveRate)
	{
		if (IsInvoking ("EndFrozen")) {
			CancelInvoke ("EndFrozen");
		}

		Invoke ("EndFrozen", duration);
		frozenBasicMoveRate = moveRate;

		isFrozen = true;
	}

	void EndFrozen()
	{
		isFrozen = false;
	}

	/// <summary>
	/// Passes the synced move rate to AIMotion together with the flag.
	/// </summary>
	void OnFrozen(bool isFrozened)
	{
		isFrozen = isFrozened;
		aiMotion.SetMotionFrozen (isFrozened, frozenBasicMoveRate);
	}

	public void SetCramp(float duration)
	{
		if (IsInvoking ("EndCramp")) {
			CancelInvoke ("EndCramp");
		}

		Invoke ("EndCramp", duration);
		isCramp = true;
	}

	void EndCramp()
	{
		isCramp = false;
	}

	public bool CheckCramp()
	{
		return isCramp;
	}

	void OnCramp(bool isCramped)
	{
		isCramp = isCramped;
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

	/// <summary>
	/// The first tick comes after rate seconds and repeats every rate seconds until the duration
	/// ends, giving roughly duration / rate ticks. For example, duration 5 and rate 1 give about
	/// five ticks. Owner and damage are kept only on this side, not synced.
	/// </summary>
	public void SetBleeding(string owner, float duration, float rate, int damage)
	{
		if (IsInvoking ("EndBleeding")) {
			CancelInvoke ("EndBleeding");
		}
		Invoke ("EndBleeding", duration);

		if (IsInvoking ("Bleeding")) {
			CancelInvoke ("Bleeding");
		}
		InvokeRepeating ("Bleeding", rate, rate);

		bleedingOwner = owner;
		bleedingDamage = damage;
		isBleeding = true;
	}

	/// <summary>
	/// Also stops the repeating ticks, not just the flag.
	/// </summary>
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
	/// Applies one bleed tick to AIHealth, and stops repeating if the target is already dead.
	/// </summary>
	void Bleeding()
	{
		if (aiHealth.CheckDead () && IsInvoking("Bleeding")) {
			CancelInvoke ("Bleeding");
		}

		// A true result credits the bleed's owner, if still here, with a kill and stops further ticks.
		if (aiHealth.TakeDamage (bleedingDamage)) {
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

	/// <summary>
	/// CancelInvoke with no arguments drops every pending timer on this behaviour. The End calls
	/// then set the flags to false, which syncs the reset to clients.
	/// </summary>
	public void ClearEffects()
	{
		CancelInvoke ();
		EndStun ();
		EndTremble ();
		EndVenomous ();
		EndFrozen ();
		EndCramp ();
		EndCurse ();
		EndBleeding ();
	}
}
