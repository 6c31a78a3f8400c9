/*
 * Central singleton that tracks which world objects are selected, which UI objects are valid in
 * which game state, and what the mouse is over, and also plays interface and alarm sounds. Start
 * launches long-running coroutines: a per-frame raycast loop that sends mouse-over and mouse-exit
 * calls to UI objects, plus two alarm loops. Box selection is driven by outside code calling
 * DrawEntitySelectionRectangle each frame. That call updates the rectangle OnRenderObject draws,
 * and it starts a coroutine that keeps feeding the selection diff into UpdateSelectedGameObjects.
 * Most static members forward to the singleton Instance, so they need it to exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class UserInterfaceManager : Singleton<UserInterfaceManager>
{
    /// <summary>
    /// Current selection; SelectedGameObject reads its first entry. Entries may become destroyed
    /// objects, which several readers below skip with Unity's overloaded bool check.
    /// </summary>
    private readonly HashList<GameObject> selectedGameObjects = new HashList<GameObject>();
    /// <summary>
    /// World size of one UI pixel. Any value at or below zero means "recompute", and -1 is restored
    /// on each resolution change.
    /// </summary>
    private static float cachedPixelSize = -1;
    [SerializeField]
    private MousePositionProvider[] mousePositionProviders;
    [SerializeField]
    private GameObject userInterfaceAnchor;
    [SerializeField]
    private Material SelectionRectangleMaterial;
    [SerializeField]
    private AudioClip clickSoundEffect;
    [SerializeField]
    private AudioClip[] worldButtonUpSounds;
    [SerializeField]
    private AudioClip[] worldButtonDownSounds;
    [SerializeField]
    private AudioClip[] worldDialSounds;
    [SerializeField]
    private AudioClip[] failedCommsEffects;
    [SerializeField]
    private AudioClip structureAlarm;
    [SerializeField]
    private AudioClip environmentDamageAlarm;
    [SerializeField]
    private AudioClip gameOverSound;
    [SerializeField]
    private AudioClip gameWinSound;
    [SerializeField]
    private AudioClip dockingClampSound;
    [SerializeField]
    private AudioClip shipShakeJump;
    [SerializeField]
    private AudioClip shipShakeJumpExit;
    [SerializeField]
    private AudioClip useStimSound;
    [SerializeField]
    private AudioClip hackInterceptSound;

    /// <summary>
    /// A non-zero value blocks selection through IsSelectionPossible. StartInputDelay sets it to 1
    /// and the ResetInputDelay repeat sets it back to 0 every 0.1 s, so a block ends at the next
    /// repeat tick, at most 0.1 s later.
    /// </summary>
    private float selectionDelay;
    /// <summary>
    /// The index equals the digit, so IsNumberKeyDown accepts 0 to 5 only; top-row and keypad keys
    /// are matched pair by pair through the two arrays.
    /// </summary>
    private static KeyCode[] AlphaNumericKeyCodes = new KeyCode[6] { KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5 };
    private static KeyCode[] NumpadKeyCodes = new KeyCode[6] { KeyCode.Keypad0, KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.Keypad5 };

    // Dictionary matching UserInterfaceObject to a game state that can use it.
    private readonly Dictionary<UserInterfaceObject, HashSet<Type>> gameStateUserInterfaceObjects =
        new Dictionary<UserInterfaceObject, HashSet<Type>>();
    /// <summary>
    /// Cached once, on first use by RegisterUserInterfaceObjectForAllGameStates; it holds only
    /// direct subclasses of GameState.
    /// </summary>
    private static Type[] allGameStates;
    /// <summary>
    /// Shared scratch set, cleared at the start of each RegisterUserInterfaceObjectForAllGameStates
    /// call.
    /// </summary>
    private static HashSet<Type> toExclude;
    /// <summary>
    /// Set from outside through SetOverUserInterfaceElementState; this class only stores it.
    /// </summary>
    private bool overUIElement;
    /// <summary>
    /// Screen position where the left button went down; the drag rectangle spans from it to the
    /// current mouse position.
    /// </summary>
    private Vector2 selectionRectangleStartPoint;
    private Rect selectionRectangle;
    private bool leftMouseButtonDown;
    /// <summary>
    /// True while a drag is in progress; it gates drawing in OnRenderObject and keeps
    /// UpdateSelectionRectangleObjects looping.
    /// </summary>
    private bool renderSelectionRectangle;
    private bool isAddingToSelection;
    /// <summary>
    /// One-shot flag raised when a drag begins and consumed at the end of DrawSelectionRectangle,
    /// so the selection coroutine starts once per drag.
    /// </summary>
    private bool startSelectionUpdates;
    /// <summary>
    /// 0.1 * 0.25 = 0.025 s between selection passes; one instance is reused across yields.
    /// </summary>
    private WaitForSeconds selectionUpdateWFS = new WaitForSeconds(0.1f * 0.25f);
    /// <summary>
    /// Hit sets for this frame and the previous one; their difference tells ProcessMouseEvents
    /// which objects the mouse has left.
    /// </summary>
    private readonly HashSet<UserInterfaceObject> currentUIObjectsUnderMouse = new HashSet<UserInterfaceObject>();
    private readonly HashSet<UserInterfaceObject> previousUIObjectsUnderMouse = new HashSet<UserInterfaceObject>();
    /// <summary>
    /// Unity layer index returned by UserInterfaceLayer.
    /// </summary>
    private readonly int uiLayer = 8;
    /// <summary>
    /// Deadnaut under the cursor when the button went down. It stays selected for the whole drag
    /// even outside the rectangle, and is cleared on release.
    /// </summary>
    private DeadnautAgentGameEntity deadnautUnderCursor;
    /// <summary>
    /// Hidden audio object for the win music, created on first use and reused for later wins.
    /// </summary>
    private static GameObject playWinSoundObject;
    /// <summary>
    /// Guards PlayGameWinSound so only one GameWinSoundPlayer coroutine runs; the coroutine clears
    /// it when it ends.
    /// </summary>
    private static bool isWinSoundPlayerActive;
    /// <summary>
    /// Polled by StructureAlarm on each cycle and toggled by StartStructureAlarm and
    /// StopStructureAlarm.
    /// </summary>
    private bool playStuctureAlarm;

    /// <summary>
    /// Returns a copy of the serialized array, so callers can't replace entries in the stored one.
    /// </summary>
    public static MousePositionProvider[] GetMousePositionProviders()
    {
        return Singleton<UserInterfaceManager>.Instance.mousePositionProviders.ToArray();
    }

    public static GameObject UserInterfaceAnchor
    {
        get { return Singleton<UserInterfaceManager>.Instance.userInterfaceAnchor; }
    }

    /// <summary>
    /// First entry of the selection, or null when nothing is selected. With several selected, it is
    /// whichever entry the HashList enumerates first.
    /// </summary>
    public static GameObject SelectedGameObject
    {
        get { return Singleton<UserInterfaceManager>.Instance.selectedGameObjects.FirstOrDefault(); }
    }

    public static bool IsGameObjectSelected(GameObject obj)
    {
        return Singleton<UserInterfaceManager>.Instance.selectedGameObjects.Contains(obj);
    }

    /// <summary>
    /// Returns whether or not the selected game object is of a certain entity type.
    /// </summary>
    public static bool IsSelectedObjectOfEntityType<T>() where T : GameEntity
    {
        // Only the first selected object is checked, so with a mixed selection the result depends
        // on which object comes first.
        GameObject selectedGameObject = SelectedGameObject;
        if (selectedGameObject == null)
        {
            return false;
        }
        if (selectedGameObject.GetComponent<T>() != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the entity of a certain type of the selected game object or null if the selected game object is not of the given entity type.
    /// </summary>
    public static T GetSelectedObjectGameEntity<T>() where T : GameEntity
    {
        // Follows the same first-object rule as IsSelectedObjectOfEntityType; a missing component
        // yields null.
        GameObject selectedGameObject = SelectedGameObject;
        if (selectedGameObject != null)
        {
            T entity = selectedGameObject.GetComponent<T>();
            if (entity != null)
            {
                return entity;
            }
        }
        return null;
    }

    /// <summary>
    /// Register the UI object as displayable in the specified game state.
    /// </summary>
    private void Register(Type gameStateType, UserInterfaceObject uiObject)
    {
        // Creates the state set the first time an object is registered; later calls add to the
        // same set, and a repeated state is stored once.
        if(!gameStateUserInterfaceObjects.TryGetValue(uiObject, out HashSet<Type> gameStates))
        {
            gameStates = new HashSet<Type>();
            gameStateUserInterfaceObjects.Add(uiObject, gameStates);
        }

        if (!gameStates.Contains(gameStateType))
        {
            gameStates.Add(gameStateType);
        }
    }

    /// <summary>
    /// Keys on the runtime type of the instance, so a subclass instance registers under the
    /// subclass, not under GameState.
    /// </summary>
    public static void RegisterUserInterfaceObjectForGameState(GameState gameState, UserInterfaceObject uiObject)
    {
        Singleton<UserInterfaceManager>.Instance.Register(gameState.GetType(), uiObject);
    }

    public static void RegisterUserInterfaceObjectForGameState(Type gameStateType, UserInterfaceObject uiObject)
    {
        Singleton<UserInterfaceManager>.Instance.Register(gameStateType, uiObject);
    }

    public static void RegisterUserInterfaceObjectForGameState<T>(UserInterfaceObject uiObject) where T : GameState
    {
        Singleton<UserInterfaceManager>.Instance.Register(typeof(T), uiObject);
    }

    /// <summary>
    /// Register the UI object as used in all game states.
    /// </summary>
    public static void RegisterUserInterfaceObjectForAllGameStates(UserInterfaceObject uiObject, params Type[] excludedStates)
    {
        if (allGameStates == null)
        {
            // BaseType equality admits only direct subclasses. A state deriving from another state
            // is never included, so such states must be registered one by one.
            IEnumerable<Type> allGameStatesLocal =
                 ReflectionUtilities.GetGameAssembly().GetTypes()
                .Where(x => x.BaseType == typeof(GameState) && x != typeof(GameState));
            allGameStates = allGameStatesLocal.ToArray();
        }

        if (toExclude == null)
        {
            toExclude = new HashSet<Type>();
        }

        // Prepare a set of exclusions for quick lookup during registration.
        toExclude.Clear();
        toExclude.UnionWith(excludedStates);

        // Clearing first makes this call replace earlier registrations, so a state registered
        // before and now excluded is dropped.
        UnregisterUserInterfaceObject(uiObject);

        for (var i = 0; i < allGameStates.Length; ++i)
        {
            if (toExclude.Contains(allGameStates[i]))
            {
                continue;
            }

            Singleton<UserInterfaceManager>.Instance.Register(allGameStates[i], uiObject);
        }
    }

    public static bool IsUserInterfaceObjectValidForGameState(UserInterfaceObject uiObject)
    {
        // Matched by exact type: an object registered for a base state type is not valid in a
        // derived one. Unregistered objects return false.
        GameState gameState = GameStateManager.GetActiveGameState();
        Type gameStateType = gameState.GetType();

        if (!Singleton<UserInterfaceManager>.Instance.gameStateUserInterfaceObjects.TryGetValue(uiObject, out HashSet<Type> gameStates))
        {
            return false;
        }
        if (!gameStates.Contains(gameStateType))
        {
            return false;
        }
        return true;

    }

    public static void UnregisterUserInterfaceObject(UserInterfaceObject uiObject)
    {
        // Dictionary.Remove on a missing key returns false without throwing, so unregistering
        // twice is harmless.
        Singleton<UserInterfaceManager>.Instance.gameStateUserInterfaceObjects.Remove(uiObject);
    }

    /// <summary>
    /// Returns whether or not the mouse is over any <see cref="UserInterfaceObject"/>.
    /// Used to determine whether or not to process mouse clicks on game entities.
    /// </summary>
    public static bool IsMouseOverUserInterfaceElement
    {
        get { return Singleton<UserInterfaceManager>.Instance.overUIElement; }
    }

    /// <summary>
    /// Sets whether or not the mouse is currently over a UI object.
    /// </summary>
    public static void SetOverUserInterfaceElementState(bool state)
    {
        Singleton<UserInterfaceManager>.Instance.overUIElement = state;
    }

    private void Start()
    {
        // Resolution changes invalidate the cached pixel size.
        UnityEvents.OnResolutionChangedEvent += UnityEvents_OnResolutionChangedEvent;
        // Unity finds ResetInputDelay by name, so renaming that method silently stops the reset.
        InvokeRepeating("ResetInputDelay", 0.1f, 0.1f);
        // The three coroutines run for the life of this component; none of them ends on its own.
        StartCoroutine(ProcessMouseEvents());
        StartCoroutine(StructureAlarm());
        StartCoroutine(EnvironmentAlarm());
    }

    private void OnRenderObject()
    {
        // OnRenderObject fires once per rendering camera; the check limits drawing to the UI
        // camera. GL.LoadPixelMatrix lets the rectangle's screen-pixel coordinates be used
        // directly, and PushMatrix/PopMatrix restore the previous matrices for later rendering.
        if (renderSelectionRectangle && Camera.current == CameraManager.UserInterfaceCamera)
        {
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            // The four 2s are the left, right, top and bottom borders in pixels, so the texture's
            // 2-pixel frame is not stretched with the rectangle.
            Graphics.DrawTexture(selectionRectangle, SelectionRectangleMaterial.mainTexture, 2, 2, 2, 2, SelectionRectangleMaterial);
            GL.PopMatrix();
        }
    }

    private IEnumerator ProcessMouseEvents()
    {
        // Cameras and providers are read once, when the coroutine starts, and are paired by index.
        // A camera or provider that is null at that moment is skipped on every later frame.
        var cameras = new[] { CameraManager.UserInterfaceCamera, CameraManager.Camera, CameraManager.WorldCamera };
        var mouseProviders = new[] {
            CameraManager.UserInterfaceCameraMousePositionProvider,
            CameraManager.CameraMousePositionProvider,
            CameraManager.WorldCameraMousePositionProvider
        };
        var cameraCount = cameras.Length;

        while (true)
        {
            currentUIObjectsUnderMouse.Clear();

            for (var i = 0; i < cameraCount; ++i)
            {
                var camera = cameras[i];
                var provider = mouseProviders[i];

                if (camera == null || provider == null || !provider.IsMousePositionAvailable)
                {
                    continue;
                }

                var mousePosition = provider.GetMousePositionFromCamera(camera);
                var ray = camera.ScreenPointToRay(mousePosition);

                // Only the nearest collider within 2048 units counts; if it has no
                // UserInterfaceObject, nothing behind it is tried for that camera. An object hit
                // through two cameras gets two mouse-over calls but is stored once.
                if (Physics.Raycast(ray, out var hit, 2048))
                {
                    var ui = hit.collider.GetComponent<UserInterfaceObject>();
                    if (ui != null)
                    {
                        ui.ProcessOnMouseOver(mousePosition);
                        currentUIObjectsUnderMouse.Add(ui);
                    }
                }
            }

            // Objects hit last frame and missed this frame get one exit call; objects still hit
            // get none.
            foreach (var ui in previousUIObjectsUnderMouse)
            {
                if (currentUIObjectsUnderMouse.Contains(ui))
                {
                    continue;
                }

                ui.ProcessOnMouseExit();
            }

            // The swap runs after the exit pass; clearing earlier would lose last frame's hits
            // before they are compared.
            previousUIObjectsUnderMouse.Clear();
            previousUIObjectsUnderMouse.UnionWith(currentUIObjectsUnderMouse);


            yield return null;
        }
    }

    /// <summary>
    /// System for drawing the selection rectangle user interface object used for mouse selection of game objects with a pointer.
    /// </summary>
    public void DrawSelectionRectangle()
    {
        // Must run every frame. Order matters: drag detection uses the start point from an earlier
        // frame, and then press, release, rectangle update and coroutine start are handled in
        // turn.
        var mousePosition = CameraManager.CameraMousePositionProvider.GetMousePositionFromCamera(CameraManager.Camera);
        if (leftMouseButtonDown && !renderSelectionRectangle)
        {
            // A drag starts on a frame after the press, as soon as the mouse differs from the
            // press point in either axis, even by one pixel.
            if (mousePosition.x != selectionRectangleStartPoint.x
                || mousePosition.y != selectionRectangleStartPoint.y)
            {
                renderSelectionRectangle = true;
                startSelectionUpdates = true;
            }
        }

        if (Input.GetMouseButtonDown(0)
            && !ViewControl.IsMouseOverViewControl
            && CameraManager.CameraMousePositionProvider.IsMousePositionAvailable)
        {
            leftMouseButtonDown = true;
            selectionRectangleStartPoint =
                CameraManager.CameraMousePositionProvider.GetMousePositionFromCamera(CameraManager.Camera);

            // The deadnaut under the interaction cursor at press time is kept selected for the
            // whole drag.
            var mouseWorldPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(
                GameEntityInteractionsRenderer.InteractionCursorPosition);
            deadnautUnderCursor = LocationGameEntity.CurrentLocation.GetGameEntityAtPosition<DeadnautAgentGameEntity, PartitionGameEntity>(
                mouseWorldPosition);

            // Shift is read at press time, not during the drag; it decides whether the earlier
            // selection is kept.
            isAddingToSelection = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        if (Input.GetMouseButtonUp(0))
        {
            // Releasing breaks the loop condition of UpdateSelectionRectangleObjects, which exits
            // at its next check.
            leftMouseButtonDown = false;
            renderSelectionRectangle = false;

            deadnautUnderCursor = null;
            StopCoroutine("UpdateSelectionRectangleObjects");
        }

        if (renderSelectionRectangle)
        {
            // Normalizes to a rectangle with positive size. Example: start (100, 200) and mouse
            // (60, 250) give width -40, which becomes x 60 and width 40; height 50 stays, giving
            // Rect(60, 200, 40, 50).
            var xPos = selectionRectangleStartPoint.x;
            var yPos = selectionRectangleStartPoint.y;
            var width = (mousePosition.x - selectionRectangleStartPoint.x);
            var height = (mousePosition.y - selectionRectangleStartPoint.y);

            if (width < 0)
            {
                xPos = mousePosition.x;
                width = -width;
            }

            if (height < 0)
            {
                yPos = mousePosition.y;
                height = -height;
            }

            selectionRectangle = new Rect(xPos, yPos, width, height);
        }

        if (startSelectionUpdates)
        {
            // Cleared before starting, so only one selection coroutine starts per drag.
            startSelectionUpdates = false;
            StartCoroutine(UpdateSelectionRectangleObjects());
        }
    }

    private IEnumerator UpdateSelectionRectangleObjects()
    {
        // Snapshot taken once at drag start; in shift-add mode these objects stay selected even
        // when the rectangle no longer covers them.
        HashSet<GameObject> previousSelection = Singleton<UserInterfaceManager>.Instance.selectedGameObjects.ToHashSet();

        while (renderSelectionRectangle)
        {
            // Every deadnaut lands in exactly one of the two lists, so each pass settles the
            // selection state of all deadnauts. Selected objects that are not deadnauts are in
            // neither list and keep their state.
            var deadnauts = EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>();
            int deadnautCount = deadnauts.Count();
            PooledList<GameObject> unselected = new PooledList<GameObject>(deadnautCount);
            PooledList<GameObject> selected = new PooledList<GameObject>(deadnautCount);
            foreach (var deadnaut in deadnauts)
            {

                // Rect.Contains with the Vector3 screen point uses only x and y; the depth value
                // is ignored.
                var position = CameraManager.Camera.WorldToScreenPoint(deadnaut.transform.position);
                if (selectionRectangle.Contains(position)
                    || (Singleton<UserInterfaceManager>.Instance.isAddingToSelection
                    && previousSelection.Contains(deadnaut.gameObject))
                    || deadnautUnderCursor == deadnaut)
                {
                    selected.Add(deadnaut.gameObject);
                }
                else
                {
                    unselected.Add(deadnaut.gameObject);
                }
            }

            // Each pass builds fresh pooled lists sized to the deadnaut count and disposes them
            // right after use.
            UpdateSelectedGameObjects(selected, unselected);
            unselected.Dispose();
            selected.Dispose();
            yield return selectionUpdateWFS;
        }
    }

    public static void DrawEntitySelectionRectangle()
    {
        Singleton<UserInterfaceManager>.Instance.DrawSelectionRectangle();
    }

    private void UnityEvents_OnResolutionChangedEvent()
    {
        // -1 forces GetUserInterfacePixelSize to recompute on its next call.
        cachedPixelSize = -1;
    }

    /// <summary>
    /// Returns the size of a pixel of the user interface in world space (fixed to the user interface camera)
    /// </summary>
    public static float GetUserInterfacePixelSize()
    {
        // Projects screen points (0, 0) and (1, 0) at the anchor's local depth through the UI
        // camera; their x distance is the world width of one pixel. A zero result is never kept,
        // because the check is <= 0.
        if (cachedPixelSize <= 0)
        {
            var zeroWorldPos = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(
                new Vector3(0, 0, UserInterfaceAnchor.transform.localPosition.z));
            var onePixelWorldPos = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(
                new Vector3(1, 0, UserInterfaceAnchor.transform.localPosition.z));

            cachedPixelSize = Mathf.Abs(zeroWorldPos.x - onePixelWorldPos.x);
        }
        return cachedPixelSize;
    }

    /// <summary>
    /// Returns the layer of the user input game object
    /// </summary>
    public static int UserInterfaceLayer
    {
        get { return Singleton<UserInterfaceManager>.Instance.uiLayer; }
    }

    /// <summary>
    /// Selects a <see cref="GameObject"/> and performs the
    /// selection action of the <see cref="UserInterfaceObject"/> if it has one attached.
    /// </summary>
    public static void SelectGameObject(GameObject selectedObject)
    {
        // Replaces the whole selection; objects selected before are deselected first.
        Singleton<UserInterfaceManager>.Instance.SetSelectedGameObjects(new[] { selectedObject });
    }

    /// <summary>
    /// Selects a set of <see cref="GameObject"/> and performs the
    /// selection action of the <see cref="UserInterfaceObject"/> if it has one attached.
    /// </summary>
    public static void SelectGameObjects(IEnumerable<GameObject> selectedObjects)
    {
        Singleton<UserInterfaceManager>.Instance.SetSelectedGameObjects(selectedObjects);
    }

    /// <summary>
    /// Removes a selection on a <see cref="GameObject"/> and performs the
    /// deselection action of the <see cref="UserInterfaceObject"/> if it has one attached.
    /// </summary>
    public static void UnselectGameObject(GameObject selectedObject)
    {
        // Objects that are not currently selected are ignored.
        Singleton<UserInterfaceManager>.Instance.SetUnselectedGameObject(new[] { selectedObject });
    }

    /// <summary>
    /// Removes a selection on a set of <see cref="GameObject"/> and performs the
    /// deselection action of the <see cref="UserInterfaceObject"/> if it has one attached.
    /// </summary>
    public static void UnselectGameObjects(IEnumerable<GameObject> selectedObjects)
    {
        Singleton<UserInterfaceManager>.Instance.SetUnselectedGameObject(selectedObjects);
    }

    /// <summary>
    /// Changes the selection on a set of <see cref="GameObject"/> and performs the
    /// corresponding action of the <see cref="UserInterfaceObject"/> if it has one attached.
    /// </summary>
    public static void UpdateSelectedGameObjects(IEnumerable<GameObject> selectedObjects,
        IEnumerable<GameObject> unselectedObjects)
    {
        HashList<GameObject> currentSelection = Singleton<UserInterfaceManager>.Instance.selectedGameObjects;
        // Requested objects not yet selected are selected; selected objects among
        // unselectedObjects are deselected. Removals run before additions so no object is
        // deselected after being added in the same call.
        var toSelect = selectedObjects.Except(currentSelection).ToArray();
        var toDeselect = currentSelection.Intersect(unselectedObjects).ToArray();

        // Deselect toDeselect.
        Singleton<UserInterfaceManager>.Instance.selectedGameObjects.PerformActionsAndRemoveRange(toDeselect,
            x => x.GetComponent<UserInterfaceObject>(),
            y => y.Deselect(),
            false);

        // Add toSelect to the HashSet and call selection on them.
        Singleton<UserInterfaceManager>.Instance.selectedGameObjects.PerformActionsAndAddRange(toSelect,
            x => x.GetComponent<UserInterfaceObject>(),
            y => y.Select(),
            false);
    }

    /// <summary>
    /// Toggles the selection on a set of <see cref="GameObject"/> and performs the
    /// corresponding action of the <see cref="UserInterfaceObject"/> if it has one attached.
    /// </summary>
    public static void UpdateSelectedGameObjects(IEnumerable<GameObject> affectedObjects)
    {
        // Each affected object flips. Example: selection {A} and affected {A, B}: A is deselected
        // and B selected. Both arrays are built before any change, so no object is flipped back
        // within the same call.
        HashList<GameObject> currentlySelected = Singleton<UserInterfaceManager>.Instance.selectedGameObjects;
        var unselected = affectedObjects.Where(x => !currentlySelected.Contains(x)).ToArray();
        var selected = affectedObjects.Where(x => currentlySelected.Contains(x)).ToArray();

        // Deselect selectedObjects.
        Singleton<UserInterfaceManager>.Instance.selectedGameObjects.PerformActionsAndRemoveRange(selected,
            x => x.GetComponent<UserInterfaceObject>(),
            y => y.Deselect(),
            false);

        // Add selected objects to the HashSet and call selection on them.
        Singleton<UserInterfaceManager>.Instance.selectedGameObjects.PerformActionsAndAddRange(unselected,
            x => x.GetComponent<UserInterfaceObject>(),
            y => y.Select(),
            false);
    }


    /// <summary>
    /// Returns a list of all selected <see cref="GameObject"/>.
    /// </summary>
    public static List<GameObject> GetSelectedGameObjects()
    {
        // Returns a new list, so callers can change it without touching the selection.
        return new List<GameObject>(Singleton<UserInterfaceManager>.Instance.selectedGameObjects);
    }

    /// <summary>
    /// Returns a list of all selected <see cref="GameEntity"/>.
    /// </summary>
    public static List<T> GetSelectedGameEntities<T>() where T : GameEntity
    {
        // Destroyed entries and objects without a T component are skipped, so the result may be
        // shorter than the selection.
        var selectedEntities = new List<T>(Singleton<UserInterfaceManager>.Instance.selectedGameObjects.Count());

        foreach (var selected in Singleton<UserInterfaceManager>.Instance.selectedGameObjects)
        {
            if (!selected)
            {
                continue;
            }
            T go = selected.GetComponent<T>();
            if (go != null)
            {
                selectedEntities.Add(go);
            }
        }

        return selectedEntities;
    }

    public static void ClearGameObjectSelection()
    {
        Singleton<UserInterfaceManager>.Instance.ClearSelectedGameObjects();
    }

    public void SetSelectedGameObjects(IEnumerable<GameObject> selectedObjects)
    {
        // A null argument returns early and leaves the current selection as it is; an empty
        // sequence clears it instead.
        if (selectedObjects == null)
        {
            return;
        }

        ClearSelectedGameObjects();
        foreach (var selectedObject in selectedObjects)
        {
            // Destroyed objects are skipped and not added.
            if (!selectedObject)
            {
                continue;
            }
            // Call the Select function on selectable components
            UserInterfaceObject selectableObject = selectedObject.GetComponent<UserInterfaceObject>();
            if (selectableObject != null)
            {
                selectableObject.Select();
            }
            selectedGameObjects.Add(selectedObject);
        }
    }

    public void SetUnselectedGameObject(IEnumerable<GameObject> selectedObjects)
    {
        // Only currently selected objects are processed. A destroyed entry gets no Deselect call
        // but is still removed.
        foreach (var selectedObject in selectedObjects.Where(x => selectedGameObjects.Contains(x)))
        {
            if (selectedObject)
            {
                // Call the Deselect function on selectable components
                UserInterfaceObject selectable = selectedObject.GetComponent<UserInterfaceObject>();
                if (selectable != null)
                {
                    selectable.Deselect();
                }
            }
            selectedGameObjects.Remove(selectedObject);
        }
    }

    public void ClearSelectedGameObjects()
    {
        // Destroyed entries get no Deselect call yet are still dropped by Clear.
        if (selectedGameObjects.Count > 0)
        {
            foreach (var selectedObject in selectedGameObjects)
            {
                if (!selectedObject)
                {
                    continue;
                }

                // Call the Deselect function on selectable components
                var selectable = selectedObject.GetComponent<UserInterfaceObject>();
                if (selectable != null)
                {
                    selectable.Deselect();
                }
            }
            selectedGameObjects.Clear();
        }
    }

    public static void StartInputDelay()
    {
        Singleton<UserInterfaceManager>.Instance.selectionDelay = 1;
    }

    private void ResetInputDelay()
    {
        selectionDelay = 0;
    }

    public static bool IsSelectionPossible()
    {
        // True once the next ResetInputDelay tick has cleared the delay.
        return Singleton<UserInterfaceManager>.Instance.selectionDelay <= 0;
    }

    public static bool IsNumberKeyDown(int number)
    {
        // A number outside 0 to 5 throws IndexOutOfRangeException.
        return Input.GetKeyDown(AlphaNumericKeyCodes[number]) || Input.GetKeyDown(NumpadKeyCodes[number]);
    }

    public static void PlayUserInterfaceClickSoundEffect()
    {
        // One-shot sounds play on the main camera's AudioSource at a per-sound base level times
        // the category volume times the master volume. For example, the click at 0.15 with effects
        // volume 0.8 and master 1.0 plays at 0.12.
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.clickSoundEffect,
            0.15f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayWorldButtonUpSoundEffect()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        // Integer Random.Range excludes the upper bound, so any index from 0 to Length - 1 can be
        // picked. An empty array leaves no valid index.
        var randomSelection = UnityEngine.Random.Range(0, Singleton<UserInterfaceManager>.Instance.worldButtonUpSounds.Length);
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.worldButtonUpSounds[randomSelection],
           0.4f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayWorldButtonDownSoundEffect()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        var randomSelection = UnityEngine.Random.Range(0, Singleton<UserInterfaceManager>.Instance.worldButtonDownSounds.Length);
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.worldButtonDownSounds[randomSelection],
            0.4f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayWorldDialSoundEffect()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        var randomSelection = UnityEngine.Random.Range(0, Singleton<UserInterfaceManager>.Instance.worldDialSounds.Length);
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.worldDialSounds[randomSelection],
            0.4f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayAudioDownSoundEffect()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        var randomSelection = UnityEngine.Random.Range(0, Singleton<UserInterfaceManager>.Instance.failedCommsEffects.Length);
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.failedCommsEffects[randomSelection],
            0.1f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayGameOverSound()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        // Scaled by the music volume rather than the effects volume.
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.gameOverSound,
            0.75f * OptionsMenuGameState.AudioSettings.MusicVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayGameWinSound()
    {
        // A call while a player coroutine is active does nothing; the running loop picks up the
        // win state itself.
        if (isWinSoundPlayerActive)
        {
            return;
        }
        isWinSoundPlayerActive = true;
        Singleton<UserInterfaceManager>.Instance.StartCoroutine(Singleton<UserInterfaceManager>.Instance.GameWinSoundPlayer());
    }

    private IEnumerator GameWinSoundPlayer()
    {
        AudioSource audio;
        // Created once, hidden from the hierarchy and from saving; later runs reuse its
        // AudioSource. It is parented to the main camera at zero offset so it follows that camera.
        if (playWinSoundObject == null)
        {
            playWinSoundObject = new GameObject("Win Music Player");
            audio = playWinSoundObject.AddComponent<AudioSource>();
            audio.clip = gameWinSound;
            playWinSoundObject.transform.parent = CameraManager.Camera.transform;
            playWinSoundObject.transform.localPosition = Vector3.zero;
            playWinSoundObject.hideFlags = HideFlags.HideAndDontSave;
        }
        else
        {
            audio = playWinSoundObject.GetComponent<AudioSource>();
        }

        var realVolume = 0f;
        var gameWinStateActive = false;
        // The main camera's AudioSource stays disabled while the win state is active, silencing
        // one-shot effects played on it. It is re-enabled on every frame once the win state is
        // gone.
        CameraManager.Camera.GetComponent<AudioSource>().enabled = false;
        while (true)
        {
            if (GameStateManager.IsGameStateActive<GameWinGameState>())
            {
                // On entering the win state, the track restarts from the beginning at zero volume.
                if (!gameWinStateActive)
                {
                    gameWinStateActive = true;
                    audio.Stop();
                    audio.time = 0;
                    realVolume = 0;
                    audio.volume = realVolume;
                    audio.Play();
                }
                // A fade-in of 0.45 per second reaches full level in about 2.2 s.
                realVolume = Mathf.MoveTowards(realVolume, 1, 0.45f * Time.deltaTime);
            }
            else
            {
                gameWinStateActive = false;
                CameraManager.Camera.GetComponent<AudioSource>().enabled = true;
                // The loop ends only when the fade-out reaches zero, which takes up to 2.5 s at
                // 0.4 per second. Re-entering the win state during the fade restarts the track
                // from silence.
                if (realVolume == 0)
                {
                    audio.Stop();
                    audio.time = 0;
                    break;
                }
                realVolume = Mathf.MoveTowards(realVolume, 0, 0.4f * Time.deltaTime);
            }

            // Full fade level gives 0.45 times music volume times master volume. It is recomputed
            // each frame, so changes to the volume options apply while the track plays.
            audio.volume = 0.45f * realVolume * OptionsMenuGameState.AudioSettings.MusicVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
            yield return null;
        }

        // Cleared after the loop ends, so a later PlayGameWinSound can start a new player.
        isWinSoundPlayerActive = false;
    }

    public static void PlayDockingClampSound()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.dockingClampSound,
            0.75f * OptionsMenuGameState.AudioSettings.MusicVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayShipShake()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.shipShakeJump,
            0.75f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayShipShakeJumpExit()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.shipShakeJumpExit,
            0.75f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayUseStimSound()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.useStimSound,
            0.75f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void PlayHackInterceptSound()
    {
        var cache = CameraManager.Camera.GetComponent<AudioSource>();
        cache.PlayOneShot(Singleton<UserInterfaceManager>.Instance.hackInterceptSound,
            0.75f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    }

    public static void StartStructureAlarm()
    {
        // The flag is only polled, so the alarm begins at StructureAlarm's next cycle, not
        // immediately.
        Singleton<UserInterfaceManager>.Instance.playStuctureAlarm = true;
    }

    public static void StopStructureAlarm()
    {
        Singleton<UserInterfaceManager>.Instance.playStuctureAlarm = false;
    }

    private IEnumerator StructureAlarm()
    {
        // The AudioSource is fetched once when the coroutine starts.
        var audio = CameraManager.Camera.GetComponent<AudioSource>();
        while (true)
        {
            if (Singleton<UserInterfaceManager>.Instance.playStuctureAlarm)
            {
                audio.PlayOneShot(Singleton<UserInterfaceManager>.Instance.structureAlarm,
                    0.25f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
            }
            // The wait of clip length plus 1 s is taken whether or not the alarm played. With a 2
            // s clip, the flag is checked every 3 s and the alarm repeats at that rate.
            yield return new WaitForSeconds(Singleton<UserInterfaceManager>.Instance.structureAlarm.length + 1);
        }
    }

    private IEnumerator EnvironmentAlarm()
    {
        var audio = CameraManager.Camera.GetComponent<AudioSource>();
        var longWfs = new WaitForSeconds(1);
        while (true)
        {
            // Polls once a second until a location is loaded.
            if (!LocationGameEntity.IsLocationLoaded)
            {
                yield return longWfs;
                continue;
            }

            var deadnauts = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity));
            var playSound = false;
            var lowestHealth = float.PositiveInfinity;
            foreach (DeadnautAgentGameEntity deadnaut in deadnauts)
            {
                if (deadnaut.Activities == null)
                {
                    continue;
                }
                var environDamageActivity = deadnaut.Activities.GetPerformingActivity<AgentEnvironmentDamageActivity>();
                // Only deadnauts whose environment damage activity reports damage count; the
                // lowest health among them sets the repeat rate.
                if (environDamageActivity != null && environDamageActivity.TookDamage)
                {
                    lowestHealth = Mathf.Min(lowestHealth, deadnaut.HealthAsPercentage);
                    playSound = true;
                }
            }

            if (playSound)
            {
                audio.PlayOneShot(Singleton<UserInterfaceManager>.Instance.environmentDamageAlarm,
                    0.7f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
                // Mathf.Lerp clamps its factor to 0..1, so the gap after the clip ranges from
                // -0.15 s (lowest health 0, so consecutive plays overlap slightly) to 0.6 s
                // (health 1 or more). At 0.5 the gap is 0.225 s, so the alarm repeats faster as
                // health drops.
                yield return new WaitForSeconds(Singleton<UserInterfaceManager>.Instance.environmentDamageAlarm.length + Mathf.Lerp(-0.15f, 0.6f, lowestHealth));
            }
            else
            {
                yield return longWfs;
            }
        }
    }

    /// <summary>
    /// Shared palette of fixed UI colours, readable without an instance.
    /// </summary>
    public static class Colours
    {
        public static readonly Color Cyan = new Color(0.313f, 1, 1);
        public static readonly Color Orange = new Color(1, 0.5f, 0);
        public static readonly Color PaleOrange = new Color(1, 0.784f, 0);
        public static readonly Color White = Color.white;
        public static readonly Color Black = Color.black;
        public static readonly Color Grey = Color.gray;
        public static readonly Color Green = new Color(0.31f, 1, 0.26f);
        public static readonly Color Red = new Color(1, 0.258f, 0.258f);
    }
}
