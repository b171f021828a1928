using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Kill count of a computer-controlled fighter, the AI twin of PlayerScore's kills.
/// </summary>
public class AIScore : NetworkBehaviour
{
    [SyncVar]
    int kill;

    public override void PreStartClient()
    {
        // A client joining a running match keeps the synced count.
        if (isServer)
        {
            kill = 0;
        }
    }

    public void AddKill()
    {
        kill = kill + 1;
    }
}
