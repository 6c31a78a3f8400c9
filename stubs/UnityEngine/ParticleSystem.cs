// Stand-in for the Unity engine: not the engine. A particle system makes no particles: Play, Stop, Clear and Emit do nothing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void Clear()
        {
        }

        public void Emit(int count)
        {
        }
    }
}
