using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// Player twin of AIGargoyleEvolve's damage rule. The hardening is the animator state on layer 0:
/// "EvolvePhysics" halves physical and doubles magic damage, "EvolveMagic" the other way round.
/// </summary>
public class GargoyleEvolve : NetworkBehaviour 
{
    NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    public int CheckGetEvolveDamage(bool isPhysicalAttack, int originalDamage)
    {
        if (CheckCurrentAnimatorState("EvolvePhysics"))
        {
            // Integer division, so 1 halves to 0.
            return isPhysicalAttack ? originalDamage / 2 : originalDamage * 2;
        }
        else if (CheckCurrentAnimatorState("EvolveMagic"))
        {
            return !isPhysicalAttack ? originalDamage / 2 : originalDamage * 2;
        }

        return originalDamage;
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }
}
