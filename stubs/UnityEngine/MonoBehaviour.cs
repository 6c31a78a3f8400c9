// Stand-in for the Unity engine: not the engine. MonoBehaviour: a script component. The loop sends it
// the messages it declares (Awake, OnEnable, Start, Update, ...) and runs its coroutines and invokes.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awakeCalled;
        internal bool onEnableCalled;
        internal bool startCalled;

        // Awake on first activation, then OnEnable when enabled.
        internal void Activate()
        {
            if (isDestroyed)
                return;
            if (!awakeCalled)
            {
                awakeCalled = true;
                EngineLoop.SendMessage(this, "Awake");
            }
            if (enabled && attachedGameObject.activeInHierarchy)
                CallOnEnable();
        }

        // OnDisable when enabled, and the end of its coroutines: its game object went inactive.
        internal void Deactivate()
        {
            CallOnDisable();
            EngineLoop.StopCoroutines(this);
        }

        internal void CallOnEnable()
        {
            if (onEnableCalled || isDestroyed)
                return;
            onEnableCalled = true;
            EngineLoop.SendMessage(this, "OnEnable");
        }

        internal void CallOnDisable()
        {
            if (!onEnableCalled)
                return;
            onEnableCalled = false;
            EngineLoop.SendMessage(this, "OnDisable");
        }

        internal override void EnabledChanged()
        {
            if (isDestroyed || !awakeCalled || attachedGameObject == null || !attachedGameObject.activeInHierarchy)
                return;
            if (enabled)
                CallOnEnable();
            else
                CallOnDisable();
        }

        // Runs the routine up to its first yield now, then on from frame to frame. Null (with an
        // error logged) when the game object is inactive.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine was given no routine.");
                return null;
            }
            if (isDestroyed || attachedGameObject == null || !attachedGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        // The engine stops by name only the coroutines that were started by name
        // (StartCoroutine(string)). The game starts none that way, so there is none to stop.
        public void StopCoroutine(string methodName)
        {
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this);
        }

        // Calls the method of that name (with no parameters) after time seconds of game time.
        public void Invoke(string methodName, float time)
        {
            EngineLoop.AddInvoke(this, methodName, time, -1f);
        }

        // Calls the method after time seconds, then every repeatRate seconds.
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f)
            {
                Debug.LogError("Invoke repeat rate has to be larger than 0.00001.");
                return;
            }
            EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke(string methodName)
        {
            EngineLoop.CancelInvokes(this, methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return EngineLoop.IsInvoking(this, methodName);
        }
    }
}
