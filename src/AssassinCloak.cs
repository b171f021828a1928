using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The assassin's cloak as other classes consult it: cloaked while the Cloak animator state plays.
/// Other players' copies hide the cloaked assassin's arcane circle, and show it again after.
/// </summary>
public class AssassinCloak : NetworkBehaviour
{
	private Animator animator;
	private PlayerSkill playerSkill;
	private bool isArcaneHidden;

	public override void PreStartClient()
	{
		animator = GetComponent<Animator>();
		playerSkill = GetComponent<PlayerSkill>();
		isArcaneHidden = false;
	}

	private void Update()
	{
		// Only other players' copies hide the circle, as PlayerSkill re-checks it only there.
		if (isLocalPlayer || CheckCloaking() == isArcaneHidden)
		{
			return;
		}
		isArcaneHidden = CheckCloaking();
		playerSkill.HideArcane(isArcaneHidden);
	}

	public bool CheckCloaking()
	{
		return animator.GetCurrentAnimatorStateInfo(0).IsName("Cloak");
	}

	/// <summary>
	/// A skill change plays the new slot's circle, so a cloaked assassin's circle is hidden again.
	/// </summary>
	public void CheckCloakHideArcane()
	{
		if (CheckCloaking())
		{
			playerSkill.HideArcane(true);
		}
	}
}
