using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class used to manage GameStates.
/// </summary>
public sealed class GameStateManager : Singleton<GameStateManager>
{
    /// <summary>
    /// Hidden field to store a reference to GameState objects. When a new state is instantiated it is put here.
    /// </summary>
    private Dictionary<Type, GameState> cachedGameStates = new Dictionary<Type, GameState>(ReflectionUtilities.TypeComparer.Comparer);
    /// <summary>
    /// Hidden field to store a reference to root game state objects.
    /// </summary>
    private Dictionary<string, GameObject> cachedRootGameStateObjects;
    /// <summary>
    /// Hidden field to store the list of game states that are or have been active during the game.
    /// </summary>
    private Stack<GameState> gameStates = new Stack<GameState>();
    /// <summary>
    /// The last game state that was backed up.
    /// </summary>
    private GameState previousGameState;

    /// <summary>
    /// The two serialized arrays are parallel: a type name at index i pairs with the GameObject at
    /// the same index.
    /// </summary>
    [SerializeField]
    private string[] rootGameStateTypeNames = new string[0];
    [SerializeField]
    private GameObject[] rootGameStateObjects = new GameObject[0];

    public bool ShowGameStateStack;

    public delegate void GameStateEventDelegate(GameState gameState);
    public static event GameStateEventDelegate OnPostGameStateInitialisation = (gameState) => { };
    public static event GameStateEventDelegate OnPostGameStateActivation = (gameState) => { };
    public static event GameStateEventDelegate OnPreGameStateDeactivation = (gameState) => { };

    public void GetRootGameStateInformation(Dictionary<string, GameObject> rootInfo)
    {
        rootInfo.Clear();
        for(int i = 0; i < rootGameStateTypeNames.Length; ++i)
        {
            rootInfo.Add(rootGameStateTypeNames[i], rootGameStateObjects[i]);
        }
    }

    public void SetRootGameStateInformation(Dictionary<string, GameObject> rootInfo)
    {
        // Reallocated only when the size changes; otherwise the old arrays are overwritten in
        // dictionary enumeration order.
        if(rootGameStateTypeNames.Length == 0 || rootGameStateTypeNames.Length != rootInfo.Count)
        {
            rootGameStateTypeNames = new string[rootInfo.Count];
        }

        if(rootGameStateObjects.Length == 0 || rootGameStateObjects.Length != rootInfo.Count)
        {
            rootGameStateObjects = new GameObject[rootInfo.Count];
        }

        int index = 0;
        foreach(var rootGameObject in rootInfo)
        {
            rootGameStateTypeNames[index] = rootGameObject.Key;
            rootGameStateObjects[index] = rootGameObject.Value;
            index++;
        }
    }

    public GameState[] GetGameStateStack()
    {
        return gameStates.ToArray();
    }

    void Awake()
    {
        // Duplicate type names make ToDictionary throw, and a shorter objects array makes the
        // index go out of range.
        cachedRootGameStateObjects = rootGameStateTypeNames.ToDictionary(x => x, (string x) => { return rootGameStateObjects[Array.IndexOf(rootGameStateTypeNames, x)]; });
    }

    /// <summary>
    /// Update function called by MonoBehaviour (Unity).
    /// </summary>
    void Update()
    {
        if (gameStates.Count > 0)
        {
            var peekedState = gameStates.Peek();
            // Only the top state receives input and foreground updates; every state under it gets
            // a background update each frame.
            peekedState.OnInput();

            // Checked again since OnInput may have changed the stack, and then the old top gets no
            // foreground update this frame.
            if (GetActiveGameState() == peekedState)
            {
                peekedState.OnForegroundUpdate();
            }

            foreach (var state in gameStates)
            {
                if (state != peekedState)
                {
                    state.OnBackgroundUpdate();
                }
            }
        }
    }

    /// <summary>
    /// FixedUpdate function called by MonoBehaviour (Unity).
    /// </summary>
    void FixedUpdate()
    {
        if (gameStates.Count > 0)
        {
            var peekedState = gameStates.Peek();
            peekedState.OnForegroundFixedUpdate();
        }
    }

    /// <summary>
    /// Set your game state.
    /// </summary>
    /// <typeparam name="T">The game state to progress to.</typeparam>
    /// <param name="persistCurrentState">Should the current game state haved saved it's data.</param>
    /// <param name="keepCurrentStateActive">Should the current game state be left active.</param>
    public static void SetGameState<T>(bool persistCurrentState = true, bool keepCurrentStateActive = false) where T : GameState
    {
        var type = typeof(T);

        var gameStateInitialise = false;
        // Try to use a cached game state.
        if (!Instance.cachedGameStates.ContainsKey(type))
        {
            // If we don't have a cached game state then create a new one.
            Instance.cachedGameStates.Add(type, Activator.CreateInstance<T>());
            // Initialise it properly to link it with correct unity objects.
            Instance.InitialiseGameState(Instance.cachedGameStates[type]);
            gameStateInitialise = true;
        }
        // States are cached by type, so each type has one instance for the whole session and is
        // initialised only once.
        var newState = Instance.cachedGameStates[type];
        
        // Check to see if we are progressing to the same state.
        if (!Instance.gameStates.Contains(newState))
        {
            var oldState = GetActiveGameState();
            // NoGameState is what an empty stack yields, and it gets no deactivation calls.
            if (!(oldState is NoGameState))
            {
                OnPreGameStateDeactivation(oldState);
                oldState.OnPreGameStateDeactivation();
            }

            // Recorded before any pop, so the previous state is set even when the old state is
            // removed from the stack.
            Instance.previousGameState = oldState;
            /// prepare the new game state to be activated.
            newState.OnPreGameStateActivation();
            /// only persist the current state if needed.
            if (!persistCurrentState && Instance.gameStates.Count > 0)
            {
                /// remove the old state.
                Instance.gameStates.Pop();
            }
            /// push the new state to the top.
            Instance.gameStates.Push(newState);
            /// make sure the new game object is turned on.
            newState.RootGameObject.SetActive(true);
            /// let the new game state know that is now the active state.
            newState.OnPostGameStateActivation();
            /// call notifier for game state activation.
            OnPostGameStateActivation(newState);
            /// if there is a previous state, inform it of the game state changeover.
            if (!(oldState is NoGameState))
            {
                oldState.OnPostGameStateDeactivation();
                /// if the old game state should not be kept alive, make sure it's game object is turned off.
                /// Also if we don't want to persist the previous game state we should always turn it off.
                if ((!oldState.KeepAlive && !keepCurrentStateActive) || !persistCurrentState)
                {
                    // A replaced state is always switched off; a kept one stays on only if it is
                    // KeepAlive or keepCurrentStateActive is set.
                    oldState.RootGameObject.SetActive(false);
                }
            }

            /// If is is a newly init'ed game state, invoke the notifier.
            if (gameStateInitialise)
            {
                // The initialisation event fires after activation, so listeners see the state
                // already on top of the stack.
                OnPostGameStateInitialisation(newState);
            }
        }
    }

    /// <summary>
    /// A way to get the current game state.
    /// </summary>
    /// <returns>The current state.</returns>
    public static GameState GetActiveGameState()
    {
        if (Instance.gameStates.Count > 0)
        {
            return instance.gameStates.Peek();
        }
        else
        {
            // A new placeholder is built on each call, so callers can test for it with "is
            // NoGameState" but not by reference.
            return new NoGameState();
        }
    }

    public static T GetActiveGameState<T>() where T : GameState
    {
        if (Instance.gameStates.Count > 0)
        {
            return instance.gameStates.Peek() as T;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// A way to get the previous game state.
    /// </summary>
    /// <returns>The previous state.</returns>
    public static GameState GetPreviousGameState()
    {
        if (Instance.previousGameState == null)
        {
            return new NoGameState();
        }
        return Instance.previousGameState;
    }

    /// <summary>
    /// A way to compare the previous state with a given state.
    /// </summary>
    /// <typeparam name="T">The state type to compare.</typeparam>
    /// <returns>true if the state is the same, false if not.</returns>
    public static bool WasPreviousGameState<T>() where T : GameState
    {
        if (instance.previousGameState == null)
        {
            return false;
        }
        return Instance.previousGameState is T;
    }

    /// <summary>
    /// Checks if a given state is the active game state.
    /// </summary>
    /// <typeparam name="T">The state type to comapare.</typeparam>
    /// <returns>true if the state is the same, false if not.</returns>
    public static bool IsGameStateActive<T>() where T : GameState
    {
        if (Instance.gameStates.Count == 0)
        {
            return false;
        }
        return Instance.gameStates.Peek() is T;
    }

    void InitialiseGameState(GameState gameState)
    {
        if (cachedRootGameStateObjects.ContainsKey(gameState.GetType().Name))
        {
            var foundObject = cachedRootGameStateObjects[gameState.GetType().Name];
            // The root object is placed by reflection into a private field named "rootGameObject";
            // renaming that field breaks this quietly.
            ReflectionUtilities.SetPrivateFieldOnObject(gameState, "rootGameObject", foundObject);

            gameState.OnInitialisation();
        }
        else
        {
            // With no root object OnInitialisation is skipped, and RootGameObject is later used by
            // SetGameState anyway.
            Debug.LogError("A root GameObject for gamestate " + gameState.ToString() + " could not be found.");
        }
    }

    /// <summary>
    /// Backup the game state to that points to the state below it on the stack.
    /// </summary>
    public static void BackUpGameState()
    {
        if (Instance.gameStates.Count > 0)
        {
            var currentState = Instance.gameStates.Peek();

            // The state leaving becomes the previous state, so WasPreviousGameState reports it
            // after a back-up.
            Instance.previousGameState = currentState;
            OnPreGameStateDeactivation(currentState);
            currentState.OnPreGameStateDeactivation();
            // Popped between the pre and post deactivation calls, so pre handlers still see it on
            // top.
            Instance.gameStates.Pop();
            currentState.OnPostGameStateDeactivation();
            if (currentState.KeepAlive == false)
            {
                currentState.RootGameObject.SetActive(false);
            }

            // The exposed state below gets activation calls only; no activation event is raised
            // here.
            if (Instance.gameStates.Count > 0)
            {
                currentState = Instance.gameStates.Peek();
                currentState.OnPreGameStateActivation();
                currentState.RootGameObject.SetActive(true);
                currentState.OnPostGameStateActivation();
            }
        }
    }

    /// <summary>
    /// Will backup the stack until a given game state is back on top.
    /// </summary>
    /// <typeparam name="T">The state type to look for.</typeparam>
    public static void RewindToGameState<T>() where T : GameState
    {
        if (IsGameStateActive<T>())
        {
            return;
        }

        var containsState = false;
        foreach (var state in Instance.gameStates)
        {
            // Matches the exact type, unlike IsGameStateActive which also accepts subtypes.
            if (state.GetType() == typeof(T))
            {
                containsState = true;
                break;
            }
        }

        if (containsState)
        {
            var currentState = GetActiveGameState();
            var poppedState = Instance.gameStates.Pop();
            while (true)
            {
                if (poppedState.GetType() == typeof(T))
                {
                    Instance.gameStates.Push(poppedState);
                    // The old top is pushed back over the target so BackUpGameState runs the
                    // normal deactivate and activate calls.
                    Instance.gameStates.Push(currentState);
                    BackUpGameState();
                    break;
                }
                else
                {
                    // States popped between the top and the target are only switched off, with no
                    // deactivation calls.
                    poppedState.RootGameObject.SetActive(false);
                }
                poppedState = Instance.gameStates.Pop();
            }
        }
        else
        {
            throw new Exception("Game state rewind failed, the specified state is not on the stack.");
        }
    }
}
