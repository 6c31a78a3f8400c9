// Stand-in for the Unity engine: not the engine. A light keeps its settings and lights nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;

        public LightShadows shadows { get; set; } = LightShadows.None;
    }
}
