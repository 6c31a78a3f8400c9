// Stand-in for the Unity engine: not the engine. A curve set in the editor; the game only holds one.
namespace UnityEngine
{
    public class AnimationCurve
    {
    }
}
