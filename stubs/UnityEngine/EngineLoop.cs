// Stand-in for the Unity engine: not the engine. EngineLoop: the frame loop. A program or a test calls
// RunFrame once per frame; it sends Start, FixedUpdate, Update and LateUpdate, runs coroutines and
// invokes, and carries out the destroys of the frame at its end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string methodName;
            internal MethodInfo method;
            internal float dueTime;
            internal float repeatRate;
            internal bool cancelled;
        }

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static bool InEndOfFrame { get; private set; }

        // Runs one frame of deltaTime seconds (before Time.timeScale).
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.startCalled && behaviour.awakeCalled && behaviour.isActiveAndEnabled && !behaviour.isDestroyed)
                {
                    behaviour.startCalled = true;
                    SendMessage(behaviour, "Start");
                }
            }

            // Each fixed step only sends FixedUpdate, unlike Unity, which follows it with the
            // physics simulation and its trigger and collision messages.
            while (Time.BeginFixedStep())
            {
                SendToAll("FixedUpdate");
                Time.EndFixedStep();
            }

            SendToAll("Update");
            RunInvokes();
            RunCoroutines(false);
            // Between LateUpdate and the end-of-frame coroutines, Unity renders and sends OnGUI,
            // but this loop does neither.
            SendToAll("LateUpdate");
            DestroyPending();

            InEndOfFrame = true;
            RunCoroutines(true);
            InEndOfFrame = false;
            DestroyPending();

            gameObjects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
            coroutines.RemoveAll(c => c.finished);
            invocations.RemoveAll(i => i.cancelled);
        }

        // Destroys every game object now and clears the loop, time, input and the quit request: a fresh scene.
        public static void Reset()
        {
            foreach (GameObject gameObject in gameObjects.ToArray())
            {
                if (gameObject.transform.parent == null)
                    DestroyNow(gameObject);
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invocations.Clear();
            pendingDestroys.Clear();
            Time.Reset();
            Input.Reset();
            Application.IsQuitRequested = false;
        }

        internal static void Register(GameObject gameObject)
        {
            gameObjects.Add(gameObject);
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        // The game object and its children leave the scene unwoken, active in themselves, as a prefab asset is.
        internal static void TakeOutOfScene(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            CollectHierarchy(root, all);
            foreach (GameObject gameObject in all)
            {
                gameObjects.Remove(gameObject);
                foreach (Component component in gameObject.components)
                    behaviours.Remove(component as MonoBehaviour);
            }
            root.SetActiveQuietly(true);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (GameObject gameObject in gameObjects.ToArray())
            {
                if (!gameObject.isDestroyed)
                    yield return gameObject;
            }
        }

        private static void SendToAll(string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.startCalled && !behaviour.isDestroyed && behaviour.isActiveAndEnabled)
                    SendMessage(behaviour, message);
            }
        }

        // The parameterless instance method of that name, of any access, declared by the type or
        // the nearest class above it; null when there is none.
        internal static MethodInfo FindMessage(Type type, string name)
        {
            lock (messageCache)
            {
                MethodInfo method;
                if (messageCache.TryGetValue((type, name), out method))
                    return method;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (method != null)
                        break;
                }
                messageCache[(type, name)] = method;
                return method;
            }
        }

        // Calls the message if the behaviour declares it; an exception is logged and the loop goes on.
        // A Start that returns IEnumerator is run as a coroutine.
        internal static void SendMessage(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message);
            if (method == null)
                return;
            object result = Call(behaviour, method);
            IEnumerator routine = result as IEnumerator;
            if (routine != null && message == "Start")
                behaviour.StartCoroutine(routine);
        }

        private static object Call(MonoBehaviour behaviour, MethodInfo method)
        {
            try
            {
                return method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines)
            {
                if (coroutine.owner == (object)owner)
                    coroutine.finished = true;
            }
        }

        private static void RunCoroutines(bool endOfFramePhase)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.finished && coroutine.IsReady(endOfFramePhase))
                    coroutine.Step();
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            MethodInfo method = FindMessage(owner.GetType(), methodName);
            if (method == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            invocations.Add(new Invocation
            {
                owner = owner,
                methodName = methodName,
                method = method,
                dueTime = Time.time + time,
                repeatRate = repeatRate,
            });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            foreach (Invocation invocation in invocations)
            {
                if (invocation.owner == (object)owner && (methodName == null || invocation.methodName == methodName))
                    invocation.cancelled = true;
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            foreach (Invocation invocation in invocations)
            {
                if (!invocation.cancelled && invocation.owner == (object)owner && invocation.methodName == methodName)
                    return true;
            }
            return false;
        }

        // Calls the invokes that are due, the earliest first; each at most once a frame. They are
        // called while the behaviour exists, even if it is disabled or its object inactive.
        private static void RunInvokes()
        {
            List<Invocation> due = invocations.FindAll(i => !i.cancelled && i.dueTime <= Time.time);
            due.Sort((a, b) => a.dueTime.CompareTo(b.dueTime));
            foreach (Invocation invocation in due)
            {
                if (invocation.cancelled)
                    continue;
                if (invocation.owner.isDestroyed)
                {
                    invocation.cancelled = true;
                    continue;
                }
                if (invocation.repeatRate > 0f)
                    invocation.dueTime += invocation.repeatRate;
                else
                    invocation.cancelled = true;
                Call(invocation.owner, invocation.method);
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!obj || pendingDestroys.Contains(obj))
                return;
            pendingDestroys.Add(obj);
        }

        private static void DestroyPending()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object obj in batch)
                    DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                DestroyGameObject(gameObject);
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                DestroyComponent(component);
                return;
            }
            obj.isDestroyed = true;
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            CollectHierarchy(root, all);
            // OnDisable for what was running, then OnDestroy for what had woken.
            foreach (GameObject gameObject in all)
            {
                if (!gameObject.activeInHierarchy)
                    continue;
                foreach (Component component in gameObject.components.ToArray())
                    (component as MonoBehaviour)?.CallOnDisable();
            }
            foreach (GameObject gameObject in all)
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && behaviour.awakeCalled && !behaviour.isDestroyed)
                        SendMessage(behaviour, "OnDestroy");
                }
            }
            foreach (GameObject gameObject in all)
            {
                foreach (Component component in gameObject.components)
                    MarkDestroyed(component);
                gameObject.isDestroyed = true;
            }
            root.transform.DetachFromParent();
        }

        private static void CollectHierarchy(GameObject gameObject, List<GameObject> all)
        {
            all.Add(gameObject);
            foreach (Transform child in gameObject.transform.children)
                CollectHierarchy(child.gameObject, all);
        }

        private static void DestroyComponent(Component component)
        {
            if (component is Transform)
            {
                Debug.LogError("Can't destroy the Transform of " + component.name + ": destroy the game object instead.");
                return;
            }
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                behaviour.CallOnDisable();
                if (behaviour.awakeCalled)
                    SendMessage(behaviour, "OnDestroy");
            }
            MarkDestroyed(component);
            if (component.attachedGameObject != null)
                component.attachedGameObject.components.Remove(component);
        }

        private static void MarkDestroyed(Component component)
        {
            component.isDestroyed = true;
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                StopCoroutines(behaviour);
                CancelInvokes(behaviour, null);
            }
        }
    }
}
