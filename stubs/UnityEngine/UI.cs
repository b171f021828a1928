// Stand-in for the Unity engine's UI (UnityEngine.UI), written from how the game calls it; not Unity.
namespace UnityEngine.UI
{
    /// <summary>A UI image: only its colour is kept.</summary>
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
