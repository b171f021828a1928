using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Arrow of the archers and the huntress. It is a Sling that flies straight (its prefab's
/// gravityDelay outlasts its lifeTime): the first contact damages a player or AI and credits the
/// kill to the owner, breaks totems and guards, and SetExpired ends its effect and lets it fall.
/// </summary>
public class Arrow : Sling
{
}
