// Stand-in for the Unity engine: not the engine. Behaviour: a component that can be switched on and off.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool behaviourEnabled = true;

        public bool enabled
        {
            get
            {
                return behaviourEnabled;
            }
            set
            {
                if (behaviourEnabled == value)
                    return;
                behaviourEnabled = value;
                EnabledChanged();
            }
        }

        // Whether it is enabled and its game object is active in the hierarchy.
        public bool isActiveAndEnabled
        {
            get { return behaviourEnabled && attachedGameObject != null && attachedGameObject.activeInHierarchy; }
        }

        // Sets enabled without any message (used while copying).
        internal void SetEnabledQuietly(bool value)
        {
            behaviourEnabled = value;
        }

        internal virtual void EnabledChanged()
        {
        }
    }
}
