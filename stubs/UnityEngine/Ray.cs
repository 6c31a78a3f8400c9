// Stand-in for the Unity engine: not the engine. Ray: an origin and a unit direction.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 rayOrigin;
        private Vector3 rayDirection;

        public Ray(Vector3 origin, Vector3 direction)
        {
            rayOrigin = origin;
            rayDirection = direction.normalized;
        }

        internal Vector3 origin
        {
            get { return rayOrigin; }
            set { rayOrigin = value; }
        }

        public Vector3 direction
        {
            get { return rayDirection; }
            set { rayDirection = value.normalized; }
        }

        public override string ToString()
        {
            return "Origin: " + rayOrigin + ", Dir: " + rayDirection;
        }
    }
}
