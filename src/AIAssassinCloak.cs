using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The AI assassin's cloak as other classes consult it: cloaked while the Cloak animator state
/// plays, and the arcane circle is hidden meanwhile.
/// </summary>
public class AIAssassinCloak : NetworkBehaviour
{
    NetworkAnimator networkAnimator;
    AISkill aiSkill;
    bool isArcaneHidden;

    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        aiSkill = GetComponent<AISkill>();
        isArcaneHidden = false;
    }

    void Update()
    {
        if (CheckCloaking() == isArcaneHidden)
            return ;

        isArcaneHidden = CheckCloaking();
        aiSkill.HideArcane(isArcaneHidden);
    }

    public bool CheckCloaking()
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName("Cloak");
    }

    /// <summary>
    /// A skill change plays the new slot's circle, so a cloaked assassin's circle is hidden again.
    /// </summary>
    public void CheckCloakHideArcane()
    {
        if (CheckCloaking())
            aiSkill.HideArcane(true);
    }
}
