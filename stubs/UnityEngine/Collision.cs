// Stand-in for the Unity engine: not the engine. Details of a collision; nothing collides here, so none is ever made.
namespace UnityEngine
{
    public class Collision
    {
    }
}
