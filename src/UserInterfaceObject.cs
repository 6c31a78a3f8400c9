using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for clickable UI elements. Derived classes hook in through the protected virtual
/// OnUserInterface* methods, never through the private Unity messages, which this class already
/// defines.
/// </summary>
public abstract class UserInterfaceObject : MonoBehaviourBase
{
    public enum RenderQueues
    {
        Default = 0,
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        Transparent = 3000,
        Overlay = 4000,
    }

    /// <summary>
    /// Button flags hold either pressed-this-frame or released-this-frame state, never both.
    /// ProcessOnMouseOver builds one instance of each.
    /// </summary>
    public struct MouseInputState
    {
        public bool LeftMouseButton;
        public bool RightMouseButton;
        public bool MiddleMouseButton;
        public Vector3 WorldInputPosition;
        public float MouseWheel;

        public bool HasInput
        {
            get
            {
                return LeftMouseButton || RightMouseButton || MiddleMouseButton;
            }
        }
    }

    /// <summary>
    /// Several type flags can end up true at once, because the Apply overloads set their own flag
    /// and never clear the others. FinaliseAndSetMaterialProperties checks float, colour, texture,
    /// vector, then matrix, so the first true flag in that order wins.
    /// </summary>
    public struct MaterialPropertyHolder
    {
        public bool isFloat;
        public bool isColour;
        public bool isTexture;
        public bool isVector;
        public bool isMatrix;
        public bool Enabled;
        public string Name;
        public float Float;
        public Texture2D Texture;
        public Color Colour;
        public Vector4 Vector;
        public Matrix4x4 Matrix;
    }

    private Renderer uiRenderer;
    private MaterialPropertyBlock uiPropertyBlock;
    private Dictionary<string, int> uiPropertyIndex;
    private int uiPropertyCount;
    /// <summary>
    /// Fixed capacity for distinct property names per instance. A 17th new name overflows the
    /// arrays in GetMaterialPropertyIndex with an IndexOutOfRangeException.
    /// </summary>
    private int maxUiPropertyCount = 16;
    private int[] uiPropertyIDs;
    private MaterialPropertyHolder[] uiPropertyValues;
    private bool RefreshPropertyBlock;
    /// <summary>
    /// -1 means "not read from the material yet". Fade treats -1 as 0.
    /// </summary>
    private float alpha = -1;
    private float startingAlpha = -1;
    private ActivityList<UserInterfaceObject> uiSpecialEffects;
    /// <summary>
    /// Static, because Shader.PropertyToID returns the same ID for a name across all instances.
    /// </summary>
    private static int alphaID;
    private Color originalColour;
    private bool queuingMaterialProperties;
    private static float mouseWheel;

    private bool disableRenderer;
    private bool isMouseOver;
    private bool isMaterialCloned = false;

    private bool initialisedRenderer = false;

    protected UserInterfaceObject()
    {
    }

    public static float MouseWheel
    {
        get
        {
            return mouseWheel;
        }
    }

    /// <summary>
    /// Each of these getters initialises lazily, so it works before any property has been applied.
    /// On an object with no renderer the fields keep their defaults: alpha -1 and colour clear.
    /// </summary>
    public float StartingMaterialBlockAlpha
    {
        get
        {
            InitialiseRendererVariables();

            return startingAlpha;
        }
    }

    public float MaterialBlockAlpha
    {
        get
        {
            InitialiseRendererVariables();

            return alpha;
        }
    }

    public Color OriginalColour
    {
        get
        {
            InitialiseRendererVariables();

            return originalColour;
        }
    }

    public bool IsMouseOver
    {
        get
        {
            return isMouseOver;
        }
    }

    private void Awake()
    {
        OnUserInterfaceObjectAwake();
    }

    private void Start()
    {
        UserInterfaceManager.RegisterUserInterfaceObjectForGameState(GameStateManager.GetActiveGameState(), this);
        GlitchManager.IGlitchableObject glitchable = this as GlitchManager.IGlitchableObject;
        if (glitchable != null)
        {
            GlitchManager.RegisterGlitchableObject(glitchable);
        }

        UnityEvents.OnResolutionChangedEvent += UnityEvents_OnResolutionChangedEvent;

        // When no renderer is present at Start, every material call becomes a no-op for the rest
        // of the object's life.
        if (this.renderer == null)
        {
            disableRenderer = true;
        }

        OnUserInterfaceObjectStart();
    }

    private void UnityEvents_OnResolutionChangedEvent()
    {
    }

    private void OnValidate()
    {
        if (RefreshPropertyBlock)
        {
            RefreshPropertyBlock = false;
            // Ticking RefreshPropertyBlock in the inspector forces the cache to rebuild, which
            // drops all stored per-instance properties.
            initialisedRenderer = false;
            InitialiseRendererVariables();
        }

        OnUserInterfaceObjectValidate();
    }

    private void Update()
    {
        OnUserInterfaceObjectUpdate();
    }

    private void LateUpdate()
    {
        if (uiSpecialEffects != null)
        {
            if (uiSpecialEffects.Count > 0)
            {
                uiSpecialEffects.UpdateActivities();
            }
        }

        OnUserInterfaceObjectLateUpdate();
    }

    private void OnDrawGizmos()
    {
        OnUserInterfaceDrawGizmos();
    }

    private void OnDrawGizmosSelected()
    {
        OnUserInterfaceDrawGizmosSelected();
    }

    private void OnRenderObject()
    {
        OnUserInterfaceRenderObject();
    }

    private void OnEnable()
    {
        OnUserInterfaceEnable();
    }

    private void OnDisable()
    {
        isMouseOver = false; // Just to be safe...
        OnUserInterfaceDisable();
    }

    private void OnDestroy()
    {
        UnityEvents.OnResolutionChangedEvent -= UnityEvents_OnResolutionChangedEvent;
    }

    private void OnMouseOver()
    {
        this.ProcessOnMouseOver(Input.mousePosition);
    }

    public void ProcessOnMouseOver(Vector3 mousePosition)
    {
        UserInterfaceManager.SetOverUserInterfaceElementState(true);
        this.isMouseOver = true;
        // Input.GetAxis is sampled only while some object is hovered, so MouseWheel keeps its last
        // hovered value after the pointer leaves.
        mouseWheel = Input.GetAxis("Mouse ScrollWheel");

        OnUserInterfaceObjectMouseOver();

        // Clicks are ignored while selection is blocked, or when this object is not registered for
        // the active game state. Hover callbacks still fire.
        if (UserInterfaceManager.IsSelectionPossible() && UserInterfaceManager.IsUserInterfaceObjectValidForGameState(this))
        {
            MouseInputState pressedInputState = new MouseInputState()
            {
                LeftMouseButton = Input.GetMouseButtonDown(0),
                RightMouseButton = Input.GetMouseButtonDown(1),
                MiddleMouseButton = Input.GetMouseButtonDown(2)
            };
            MouseInputState releasedInputState = new MouseInputState()
            {
                LeftMouseButton = Input.GetMouseButtonUp(0),
                RightMouseButton = Input.GetMouseButtonUp(1),
                MiddleMouseButton = Input.GetMouseButtonUp(2)
            };

            if (pressedInputState.HasInput || releasedInputState.HasInput)
            {
                Ray ray = CameraManager.Camera.ScreenPointToRay(mousePosition);
                RaycastHit hit;
                // The return value is ignored. If the ray misses within 2048 units, hit.point is
                // the default zero vector.
                this.collider.Raycast(ray, out hit, 2048f);

                pressedInputState.WorldInputPosition = hit.point;
                releasedInputState.WorldInputPosition = hit.point;

                if (pressedInputState.HasInput)
                {
                    OnUserInterfaceObjectMouseButtonDown(pressedInputState);
                }

                if (releasedInputState.HasInput)
                {
                    OnUserInterfaceObjectMouseButtonUp(releasedInputState);
                }
            }
        }
    }

    private void OnMouseExit()
    {
        this.ProcessOnMouseExit();
    }

    public void ProcessOnMouseExit()
    {
        UserInterfaceManager.SetOverUserInterfaceElementState(false);

        this.isMouseOver = false;
        OnUserInterfaceObjectMouseExit();
    }

    /// <summary>
    /// Runs at most once per object. The flag is set before the renderer check, so a call with no
    /// renderer still uses up the one chance.
    /// </summary>
    public void CreateOwnMaterial(RenderQueues renderQueue, int queueModifier)
    {
        if (!isMaterialCloned)
        {
            isMaterialCloned = true;
            InitialiseRendererVariables();

            if (this.Renderer == null)
            {
                return;
            }

            // Create own unique material
            Material materialClone = Material.Instantiate(this.Renderer.sharedMaterial);

            this.Renderer.sharedMaterial = materialClone;

            // Make sure the UI element has its own material queue
            int queue = queueModifier;
            // Default adds the modifier to the material's own queue, for example 3000 + 5 = 3005.
            // Any other value replaces the queue, for example Overlay with -2 gives 3998.
            if (renderQueue == RenderQueues.Default)
            {
                queue += materialClone.renderQueue;
            }
            else
            {
                queue += (int)renderQueue;
            }

            materialClone.renderQueue = queue;
        }
    }

    private bool InitialiseRendererVariables()
    {
        if (disableRenderer)
        {
            return false;
        }

        // Rebuilding resets uiPropertyCount and makes a new index, so any stored properties are
        // forgotten.
        if (!initialisedRenderer || uiPropertyIndex == null)
        {
            if (this.renderer != null)
            {
                uiPropertyCount = 0;

                uiRenderer = this.renderer;
                uiPropertyBlock = new MaterialPropertyBlock();
                uiPropertyIndex = new Dictionary<string, int>();
                alphaID = Shader.PropertyToID("_Alpha");

                // Initialise array sizes; UI Objects won't use more than maxUiPropertyCount per-instance properties.
                // (so we fix array lengths up-front for optimal performance)
                uiPropertyIDs = new int[maxUiPropertyCount];
                uiPropertyValues = new MaterialPropertyHolder[maxUiPropertyCount];

                if (uiRenderer.sharedMaterial.HasProperty("_Color"))
                {
                    originalColour = uiRenderer.sharedMaterial.color;
                } 
                else
                {
                    originalColour = Color.white;
                }

                // A dedicated _Alpha float takes priority over the alpha of _Color. Materials with
                // neither fall back to white, so alpha 1.
                if (uiRenderer.sharedMaterial.HasProperty(alphaID))
                {
                    alpha = uiRenderer.sharedMaterial.GetFloat(alphaID);
                }
                else
                {
                    alpha = originalColour.a;
                }
                startingAlpha = alpha;
            }

            // Set even when no renderer is present, so later calls skip the rebuild until
            // OnValidate or a null index forces one.
            initialisedRenderer = true;
        }

        return (uiRenderer != null);
    }

    public void Fade(float delta, float minAlpha = float.NaN, float maxAlpha = float.NaN)
    {
        InitialiseRendererVariables();

        if (uiRenderer == null)
        {
            return;
        }

        // By default the alpha never fades below its starting value. For example, starting 0.3
        // with delta -0.5 clamps to 0.3.
        if (float.IsNaN(minAlpha))
        {
            minAlpha = startingAlpha;
        }

        if (float.IsNaN(maxAlpha))
        {
            maxAlpha = 1;
        }

        if (alpha == -1)
        {
            alpha = 0;
        }

        float newAlpha = Mathf.Clamp(alpha + delta, minAlpha, maxAlpha);
        if (alpha != newAlpha)
        {   
            // The alpha field is updated only when FinaliseAndSetMaterialProperties runs. While
            // queuing is on, repeated Fade calls all add to the old value.
            this.ApplyPerMaterialProperty("_Alpha", newAlpha);
        }
    }

    public void BeginMaterialPropertyQueue()
    {
        queuingMaterialProperties = true;
    }

    public void EndMaterialPropertyQueue()
    {
        queuingMaterialProperties = false;
        FinaliseAndSetMaterialProperties();
    }

    /// <summary>
    /// Rebuilds the whole block from the cache on every call. Disabled entries are skipped rather
    /// than removed, so their slots stay reserved.
    /// </summary>
    private void FinaliseAndSetMaterialProperties()
    {
        // Between Begin and EndMaterialPropertyQueue, changes only go into the cache and are
        // applied all at once at End.
        if (queuingMaterialProperties)
        {
            return;
        }

        if (uiPropertyCount > 0)
        {
            uiPropertyBlock.Clear();
            for (int i = 0; i < uiPropertyCount; ++i)
            {
                // Note we use IDs for better performance
                int id = uiPropertyIDs[i];
                MaterialPropertyHolder prop = uiPropertyValues[i];

                if (!prop.Enabled)
                {
                    continue;
                }

                if (prop.isFloat)
                {
                    uiPropertyBlock.AddFloat(id, prop.Float);
                    if (id == alphaID) alpha = prop.Float;
                }
                else if (prop.isColour)
                {
                    uiPropertyBlock.AddColor(id, prop.Colour);
                }
                else if (prop.isTexture)
                {
                    uiPropertyBlock.AddTexture(id, prop.Texture);
                }
                else if (prop.isVector)
                {
                    uiPropertyBlock.AddVector(id, prop.Vector);
                }
                else if (prop.isMatrix)
                {
                    uiPropertyBlock.AddMatrix(id, prop.Matrix);
                }
            }

            uiRenderer.SetPropertyBlock(uiPropertyBlock);
        }
    }

    /// <summary>
    /// An unknown name is registered as a side effect, so even getters and
    /// RemovePerMaterialProperty use up one of the fixed slots.
    /// </summary>
    private int GetMaterialPropertyIndex(string name) 
    {
        int index = 0;
        if (!uiPropertyIndex.TryGetValue(name, out index))
        {
            index = uiPropertyCount;
            ++uiPropertyCount;
            uiPropertyIndex.Add(name, index);
            uiPropertyIDs[index] = Shader.PropertyToID(name);
            uiPropertyValues[index] = new MaterialPropertyHolder();
        }

        return index;
    }

    public void RemovePerMaterialProperty(string name)
    {
        if (!InitialiseRendererVariables())
        {
            return;
        }

        int index = GetMaterialPropertyIndex(name);
        uiPropertyValues[index].Enabled = false;
        FinaliseAndSetMaterialProperties();
    }

    public bool GetPerMaterialProperty(string name, out Color value)
    {
        value = Color.black;
        if (!InitialiseRendererVariables())
        {
            return false;
        }

        int index = GetMaterialPropertyIndex(name);
        // Returns the default value with true for a name never set, since lookup creates an empty
        // entry.
        value = uiPropertyValues[index].Colour;

        return true;
    }

    public bool GetPerMaterialProperty(string name, out float value)
    {
        value = 0;
        if (!InitialiseRendererVariables())
        {
            return false;
        }

        int index = GetMaterialPropertyIndex(name);
        value = uiPropertyValues[index].Float;

        return true;
    }

    public bool HasPerMaterialProperty(string name)
    {
        if (!InitialiseRendererVariables())
        {
            return false;
        }

        // Reports true for any name ever looked up, even one removed or only read.
        return uiPropertyIndex.ContainsKey(name);
    }
    
    public void ApplyPerMaterialProperty(string name, float value)
    {
        if (!InitialiseRendererVariables())
        {
            return;
        }

        int index = GetMaterialPropertyIndex(name);

        uiPropertyValues[index].Enabled = true;
        uiPropertyValues[index].isFloat = true;
        uiPropertyValues[index].Float = value;
        FinaliseAndSetMaterialProperties();
    }

    public void ApplyPerMaterialProperty(string name, Color value)
    {
        if (!InitialiseRendererVariables())
        {
            return;
        }

        int index = GetMaterialPropertyIndex(name);

        uiPropertyValues[index].Enabled = true;
        uiPropertyValues[index].isColour = true;
        uiPropertyValues[index].Colour = value;
        FinaliseAndSetMaterialProperties();
    }

    public void ApplyPerMaterialProperty(string name, Texture2D value)
    {
        if (!InitialiseRendererVariables())
        {
            return;
        }
        int index = GetMaterialPropertyIndex(name);

        uiPropertyValues[index].Enabled = true;
        uiPropertyValues[index].isTexture = true;
        uiPropertyValues[index].Texture = value;
        FinaliseAndSetMaterialProperties();
    }

    public void ApplyPerMaterialProperty(string name, Vector4 value)
    {
        if (!InitialiseRendererVariables())
        {
            return;
        }
        int index = GetMaterialPropertyIndex(name);

        uiPropertyValues[index].Enabled = true;
        uiPropertyValues[index].isVector = true;
        uiPropertyValues[index].Vector = value;
        FinaliseAndSetMaterialProperties();
    }

    public void ApplyPerMaterialProperty(string name, Matrix4x4 value)
    {
        if (!InitialiseRendererVariables())
        {
            return;
        }
        int index = GetMaterialPropertyIndex(name);

        uiPropertyValues[index].Enabled = true;
        uiPropertyValues[index].isMatrix = true;
        uiPropertyValues[index].Matrix = value;
        FinaliseAndSetMaterialProperties();
    }

    public Renderer Renderer
    {
        get
        {
            InitialiseRendererVariables();

            return uiRenderer;
        }
    }

    public void PlayUISpecialEffect(Activity<UserInterfaceObject> effect, bool alternateLane = false)
    {
        if (uiSpecialEffects == null)
        {
            // Two lanes: 0 for the default lane and 1 for the alternate lane. UniqueAndOverwrite
            // replaces an effect of the same type already running.
            uiSpecialEffects = new ActivityList<UserInterfaceObject>(this, UnityEvents.Instance, 2);
            uiSpecialEffects.OnActivityEnd += (Activity<UserInterfaceObject> a) => { };
        }

        uiSpecialEffects.Add(effect, alternateLane ? 1 : 0, 
            ActivityList<UserInterfaceObject>.AddActivityRules.UniqueAndOverwrite, 0);
    }

    public void StopUISpecialEffect<T>() where T : Activity<UserInterfaceObject>
    {
        if (uiSpecialEffects == null)
        {
            return;
        }

        uiSpecialEffects.RemoveAllActivitiesOfType<T>();
    }

    public bool IsUISpecialEffectPlaying<T>() where T : Activity<UserInterfaceObject>
    {
        if (uiSpecialEffects == null)
        {
            return false;
        }

        return uiSpecialEffects.IsPerformingActivity<T>();
    }

    public T GetUISpecialEffect<T>() where T : Activity<UserInterfaceObject>
    {
        if (uiSpecialEffects == null)
        {
            return null;
        }

        return uiSpecialEffects.GetPerformingActivity<T>();
    }

    protected virtual void OnUserInterfaceObjectMouseExit()
    {
    }

    protected virtual void OnUserInterfaceObjectMouseOver()
    {
    }

    protected virtual void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
    {
    }

    protected virtual void OnUserInterfaceObjectMouseButtonUp(MouseInputState inputState)
    {
    }

    protected virtual void OnUserInterfaceObjectAwake()
    {
    }

    protected virtual void OnUserInterfaceObjectStart()
    {
    }

    protected virtual void OnUserInterfaceObjectLateUpdate()
    {
    }

    protected virtual void OnUserInterfaceObjectUpdate()
    {
    }

    protected virtual void OnUserInterfaceObjectValidate()
    {
    }

    protected virtual void OnUserInterfaceDrawGizmos()
    {
    }

    protected virtual void OnUserInterfaceDrawGizmosSelected()
    {
    }

    protected virtual void OnUserInterfaceRenderObject()
    {
    }

    protected virtual void OnUserInterfaceEnable()
    {
    }

    protected virtual void OnUserInterfaceDisable()
    {
    }

    protected virtual void OnResolutionChange()
    {
    }

    public void Select()
    {
        this.OnUserInterfaceObjectSelection();   
    }

    public void Deselect()
    {
        this.OnUserInterfaceObjectDeselection();
    }

    protected virtual void OnUserInterfaceObjectSelection()
    {
    }

    protected virtual void OnUserInterfaceObjectDeselection()
    {
    }

    public virtual void ResetUserInterfaceObject()
    {
    }
}
