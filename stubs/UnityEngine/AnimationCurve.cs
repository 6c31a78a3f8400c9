// Stand-in for the Unity engine: not the engine. A curve set in the editor; the game only holds one.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
    }
}
