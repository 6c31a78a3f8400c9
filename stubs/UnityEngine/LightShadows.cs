// Stand-in for the Unity engine: not the engine. Kinds of shadow a light may cast.
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }
}
