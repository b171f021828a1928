using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Name and colour of a computer-controlled fighter, the AI twin of PlayerSetup. Every peer takes
/// the same inspector values, so kills and hits that look owners up by name find the same object.
/// </summary>
public class AISetup : NetworkBehaviour
{
    public string aiName;
    public Color aiColor;

    void Start()
    {
        transform.name = aiName;
        GetComponent<AISkill>().SetArcaneCircleColor(aiColor);
    }

    public Color GetAIColor()
    {
        return aiColor;
    }
}
