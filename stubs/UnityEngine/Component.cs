// Stand-in for the Unity engine: not the engine. Component: a part attached to a game object.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject attachedGameObject;

        public GameObject gameObject
        {
            get { return attachedGameObject; }
        }

        public Transform transform
        {
            get { return attachedGameObject == null ? null : attachedGameObject.transform; }
        }

        internal override string GetName()
        {
            return attachedGameObject == null ? base.GetName() : attachedGameObject.name;
        }

        internal override void SetName(string value)
        {
            if (attachedGameObject == null)
                base.SetName(value);
            else
                attachedGameObject.name = value;
        }

        public string tag
        {
            get { return attachedGameObject.tag; }
            set { attachedGameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return attachedGameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return attachedGameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return attachedGameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return attachedGameObject.GetComponentsInChildren<T>(includeInactive);
        }

        // The old shortcuts to a component of the same game object (null when it has none).
        public Renderer renderer
        {
            get { return attachedGameObject.GetComponent<Renderer>(); }
        }

        public Collider collider
        {
            get { return attachedGameObject.GetComponent<Collider>(); }
        }

        public Camera camera
        {
            get { return attachedGameObject.GetComponent<Camera>(); }
        }

        public Rigidbody rigidbody
        {
            get { return attachedGameObject.GetComponent<Rigidbody>(); }
        }
    }
}
