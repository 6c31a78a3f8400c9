// Stand-in for the Unity engine: not the engine. Object: the base of everything the engine owns.
// As in the engine, a destroyed object compares equal to null and converts to false.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool isDestroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        public HideFlags hideFlags { get; set; }

        // Removes the object at the end of the frame (a game object with its children and components).
        public static void Destroy(Object obj)
        {
            EngineLoop.ScheduleDestroy(obj);
        }

        // Removes the object now.
        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.DestroyNow(obj);
        }

        // A copy of the object. For a game object or a component, the whole game object with its
        // children and components is copied, and references inside it point at the copies.
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)ObjectCopier.Copy(original);
        }

        // The game objects and components of the type on active game objects.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject gameObject in EngineLoop.AllGameObjects())
            {
                if (!gameObject.activeInHierarchy)
                    continue;
                if (gameObject is T asT)
                    found.Add(asT);
                foreach (Component component in gameObject.components)
                {
                    if (component is T componentAsT && !component.isDestroyed)
                        found.Add(componentAsT);
                }
            }
            return found.ToArray();
        }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists.isDestroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xMissing = !x;
            bool yMissing = !y;
            if (xMissing || yMissing)
                return xMissing && yMissing;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if (ReferenceEquals(otherObject, null) && other != null)
                return false;
            return this == otherObject;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }
}
