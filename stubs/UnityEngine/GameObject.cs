// Stand-in for the Unity engine: not the engine. GameObject: a named thing in the scene holding a
// transform and other components; it can be switched on and off with its children.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly Transform ownTransform;
        private bool selfActive = true;
        private string ownTag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.attachedGameObject = this;
            components.Add(ownTransform);
            EngineLoop.Register(this);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return ownTag; }
            set { ownTag = value; }
        }

        public int layer { get; set; }

        public bool isStatic { get; set; }

        public bool activeSelf
        {
            get { return selfActive; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = ownTransform; t != null; t = t.parent)
                {
                    if (!t.gameObject.selfActive)
                        return false;
                }
                return !isDestroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value || isDestroyed)
                return;
            bool wasActive = activeInHierarchy;
            selfActive = value;
            if (activeInHierarchy != wasActive)
                ActiveInHierarchyChanged();
        }

        // Sets activeSelf without any message (used while copying).
        internal void SetActiveQuietly(bool value)
        {
            selfActive = value;
        }

        // Sends the behaviours of this object and of the children that follow it their
        // Awake/OnEnable or OnDisable, after activeInHierarchy changed here.
        internal void ActiveInHierarchyChanged()
        {
            bool nowActive = activeInHierarchy;
            PropagateActivation(this, nowActive);
        }

        private static void PropagateActivation(GameObject gameObject, bool nowActive)
        {
            // A message may have switched it again: then the newer change has done the work.
            if (gameObject.isDestroyed || gameObject.activeInHierarchy != nowActive)
                return;
            foreach (Component component in gameObject.components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour == null)
                    continue;
                if (nowActive)
                    behaviour.Activate();
                else
                    behaviour.Deactivate();
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.gameObject.selfActive)
                    PropagateActivation(child.gameObject, nowActive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Adds a new component of the type (first the components it requires), and wakes it if
        // the object is active.
        public Component AddComponent(Type componentType)
        {
            if (isDestroyed)
            {
                Debug.LogError("Cannot add a component to the destroyed game object " + name + ".");
                return null;
            }
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract
                || componentType == typeof(Transform))
            {
                Debug.LogError("Cannot add a component of type " + componentType + " to " + name + ".");
                return null;
            }
            foreach (RequireComponent requirement in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { requirement.m_Type0, requirement.m_Type1 })
                {
                    if (required != null && !required.IsAbstract && GetComponent(required) == null)
                        AddComponent(required);
                }
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.attachedGameObject = this;
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                EngineLoop.Register(behaviour);
                if (activeInHierarchy)
                    behaviour.Activate();
            }
            return component;
        }

        // Adds a component made by the copier, without any message.
        internal void AttachQuietly(Component component)
        {
            component.attachedGameObject = this;
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
                EngineLoop.Register(behaviour);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found && !component.isDestroyed)
                    return found;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && !component.isDestroyed)
                    return component;
            }
            return null;
        }

        // The first component of the type on this object or its children, depth first, on
        // active objects only.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default(T);
            T found = GetComponent<T>();
            if (found != null)
                return found;
            foreach (Transform child in ownTransform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        // All components of the type on this object and its children, depth first; those on
        // inactive objects only when includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectComponentsInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectComponentsInChildren<T>(List<T> found, bool includeInactive)
        {
            if (isDestroyed || (!includeInactive && !activeInHierarchy))
                return;
            foreach (Component component in components)
            {
                if (component is T asT && !component.isDestroyed)
                    found.Add(asT);
            }
            foreach (Transform child in ownTransform.children)
                child.gameObject.CollectComponentsInChildren(found, includeInactive);
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        // An active game object by name; a path such as "a/b" goes down through children.
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject candidate in EngineLoop.AllGameObjects())
            {
                if (candidate.name != parts[0] || !candidate.activeInHierarchy)
                    continue;
                if (name.StartsWith("/") && candidate.transform.parent != null)
                    continue;
                if (parts.Length == 1)
                    return candidate;
                Transform found = candidate.transform.Find(parts[1]);
                if (found != null && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject candidate in EngineLoop.AllGameObjects())
            {
                if (candidate.ownTag == tag && candidate.activeInHierarchy)
                    return candidate;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject candidate in EngineLoop.AllGameObjects())
            {
                if (candidate.ownTag == tag && candidate.activeInHierarchy)
                    found.Add(candidate);
            }
            return found.ToArray();
        }
    }
}
