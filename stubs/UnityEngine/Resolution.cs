// Stand-in for the Unity engine: not the engine. Resolution: a screen size in pixels.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString()
        {
            return width + " x " + height;
        }
    }
}
