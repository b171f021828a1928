using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// What the AI alchemist throws (bomb, molotov and potion prefabs). It is a BallBombing thrown
/// along the bomb's own forward: its particle flies that way and, on its first contact, deals
/// area damage with the thrower skipped and the kill credited to the thrower.
/// </summary>
public class Bomb : BallBombing
{
    public void SetOwner(string name)
    {
        SetOwner(name, transform.forward);
    }
}
