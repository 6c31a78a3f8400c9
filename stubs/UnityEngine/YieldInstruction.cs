// Stand-in for the Unity engine: not the engine. What a coroutine can yield to wait: a time, the end of
// the frame, or another coroutine.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // Waits the given seconds of game time (scaled by Time.timeScale).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Waits until the end of the frame, after every LateUpdate.
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
