// Stand-in for the Unity engine: not the engine. A rigid body keeps its settings; nothing moves it.
namespace UnityEngine
{
    public sealed class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }
    }
}
