// Stand-in for the Unity engine: not the engine. An audio clip holds only its name and length; it has no samples.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>Length of the clip in seconds.</summary>
        public float length { get; internal set; }
    }
}
