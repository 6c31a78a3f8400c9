// Stand-in for the Unity engine: not the engine. A low pass filter keeps its settings and filters nothing.
namespace UnityEngine
{
    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;

        /// <summary>Resonance of the filter (the engine spells the name this way).</summary>
        public float lowpassResonaceQ { get; set; } = 1f;
    }
}
