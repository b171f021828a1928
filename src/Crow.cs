using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A pet crow. The AI spot triggers know it by this type and send the AI to it while patrolling.
/// </summary>
public class Crow : NetworkBehaviour
{
}
