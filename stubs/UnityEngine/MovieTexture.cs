// Stand-in for the Unity engine: not the engine. A movie texture shows no film: Play and Stop do nothing.
namespace UnityEngine
{
    public sealed class MovieTexture : Texture
    {
        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
