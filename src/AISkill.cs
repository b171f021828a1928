/*
 * Holds the AI's skill slot as a value synced from the server and shows the matching arcane circle
 * particle. ChangeSkill steps the slot, and the hook then swaps which circle plays on each
 * instance and, on the server, clears mage lightning and frost. Other skill components read the
 * slot through GetSkillSlot.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AISkill : NetworkBehaviour
{
    public ParticleSystem[] arcaneCircleEffects;
    public int skillMaxSlot;

    /// <summary>
    /// Index into arcaneCircleEffects, kept in 0 to skillMaxSlot - 1 by ChangeSkill, so the array
    /// needs at least skillMaxSlot entries.
    /// </summary>
    [SyncVar(hook = "OnSkillChanged")]
    int skillSlot;

    public override void PreStartClient()
    {
        // A client joining a running match keeps the synced slot and shows its circle.
        if (isServer)
        {
            skillSlot = 0;
        }
        if (arcaneCircleEffects[skillSlot].isStopped)
        {
            arcaneCircleEffects[skillSlot].Play();
        }
    }

    public void ChangeSkill()
    {
        int newSkillSlot = skillSlot;
        newSkillSlot += 1;
        // Wraps around: with skillMaxSlot 3, slot 2 becomes 3 % 3 = 0.
        skillSlot = newSkillSlot % skillMaxSlot;
    }

    void OnSkillChanged(int slot)
    {
        // With a hook set, UNET does not assign the synced value on clients itself, so the hook
        // stores it.
        skillSlot = slot;

        // Plays the new slot's circle and stops and clears any other circle that is playing.
        for (byte arcaneIndex = 0; arcaneIndex < arcaneCircleEffects.Length; arcaneIndex++)
        {
            if (arcaneIndex == slot && arcaneCircleEffects[arcaneIndex].isStopped)
            {
                arcaneCircleEffects[arcaneIndex].Play();
            }
            else if (arcaneCircleEffects[arcaneIndex].isPlaying)
            {
                arcaneCircleEffects[arcaneIndex].Stop();
                arcaneCircleEffects[arcaneIndex].Clear();
            }
        }

        if (isServer)
        {
            if (GetComponent<AIMageLightning>() != null)
            {
                GetComponent<AIMageLightning>().ClearLighting();
            }

            if (GetComponent<AIMageFrost>() != null)
            {
                GetComponent<AIMageFrost>().ClearFrosting();
            }
        }

		if (GetComponent<AIAssassinCloak>() != null)
		{
			GetComponent<AIAssassinCloak>().CheckCloakHideArcane();
		}
	}

    public int GetSkillSlot()
    {
        return skillSlot;
    }

    public void SetArcaneCircleColor(Color color)
    {
        for (byte arcaneIndex = 0; arcaneIndex < arcaneCircleEffects.Length; arcaneIndex++)
        {
            // Circle 1 is drawn at half alpha, the others fully opaque.
            if (arcaneIndex == 1)
            {
                color.a = 0.5f;
            }
            else
            {
                color.a = 1f;
            }

            arcaneCircleEffects[arcaneIndex].startColor = color;
            // Playing circles restart so the new start color shows at once, not only on particles
            // emitted later.
            if (arcaneCircleEffects[arcaneIndex].isPlaying)
            {
                arcaneCircleEffects[arcaneIndex].Stop();
                arcaneCircleEffects[arcaneIndex].Clear();
                arcaneCircleEffects[arcaneIndex].Play();
            }
        }
    }

    /// <summary>
    /// Affects only the current slot's circle.
    /// </summary>
    public void HideArcane(bool isHide)
    {
        if (isHide)
        {
            if (arcaneCircleEffects[skillSlot].isPlaying)
            {
                arcaneCircleEffects[skillSlot].Stop();
                arcaneCircleEffects[skillSlot].Clear();
            }
        }
        else
        {
            if (arcaneCircleEffects[skillSlot].isStopped)
            {
                arcaneCircleEffects[skillSlot].Play();
            }
        }
    }
}
