/*
 * Icon that shows one of several inspector-defined states on a quad mesh scaled from Width and
 * Height. UpdateIcon makes a private copy of the base quad, scales it and applies the current
 * state's texture. The state can be set by name or index, or advanced one step per left click.
 * Only the click path reports the new index to the handler set with SetStateChangeHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to show icons for statuses, specialties, etc
/// </summary>
public class IconViewControl : ViewControl
{
    [Serializable]
    public class IconState
    {
        public string StateName;

        public Texture2D IconTexture;

        public ViewControlInputHandler InputHandler;
    }

    //Constants
    private const float IconSizeIncrement = 0.025f;

    // Fields

    [SerializeField]
    private Mesh baseQuadMesh;

    /// <summary>
    /// UpdateIcon makes the copy only while this is null, and each scaling is given the vertices
    /// captured at that moment.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private Mesh iconMesh;

    [SerializeField]
    [HideInInspector]
    private Vector3[] meshVerticies;

    [SerializeField]
    private int currentIconState;

    [SerializeField]
    private IconState[] iconStates;

    /// <summary>
    /// Filled only at play-mode start, so before that every name lookup misses; keys compare
    /// ordinally, so names are case-sensitive.
    /// </summary>
    private Dictionary<string, int> iconStatesByName = new Dictionary<string, int>(StringComparer.Ordinal);

    private Action<int> stateHandler;

    public int CurrentIconState
    {
        get
        {
            return this.currentIconState;
        }
    }

    // Methods

    #region Lifecycle methods
    public override void OnViewControlStart()
    {
        if(Application.isPlaying)
        {
            this.UpdateIcon();

            for (int i = 0; i < this.iconStates.Length; i++)
            {
                if (this.iconStates[i] != null)
                {
                    // Null entries are skipped but keep their index; a duplicate or null StateName
                    // makes Add throw.
                    this.iconStatesByName.Add(this.iconStates[i].StateName, i);
                }
            }
        }
    }

    protected override void RecalculateViewBounds()
    {
        // Bounds are centred on the origin with no depth; e.g. Width 4 and Height 2 give 0.1 by
        // 0.05.
        this.viewBounds = new Bounds(Vector3.zero, new Vector3(this.Width * IconSizeIncrement, this.Height * IconSizeIncrement, 0f));
    }

    public override void OnViewControlValidate()
    {
        if (!Application.isPlaying)
        {
            this.UpdateIcon();
        }
    }

    #endregion

    #region Script methods
    private void UpdateIcon()
    {
        if (this.iconMesh == null)
        {
            // The base quad is copied so that scaling changes only this icon's mesh, not the
            // shared asset.
            this.iconMesh = UnityEngine.Object.Instantiate(this.baseQuadMesh);
            this.meshVerticies = this.iconMesh.vertices;

            MeshFilter filter = GetComponent<MeshFilter>();
            filter.sharedMesh = this.iconMesh;
        }

        MeshUtilities.ScaleMesh(ref this.iconMesh, this.meshVerticies, new Vector3(this.Width * IconSizeIncrement, this.Height * IconSizeIncrement, 1f));

        this.UpdateTexture();
    }

    private void UpdateTexture()
    {
        // The stored index is first clamped into the array's range; the texture is applied only
        // when the chosen state has one, otherwise the previous texture stays.
        currentIconState = Mathf.Clamp(this.currentIconState, 0, iconStates.Length - 1);

        if (iconStates.Length > 0)
        {
            var state = iconStates[currentIconState];

            if (state.IconTexture != null)
            {
                ApplyPerMaterialProperty("_MainTex", state.IconTexture);
            }
        }
    }
    
    #endregion

    #region API methods
    public void SetIconState(string name)
    {
        int index;

        // Unknown names leave the state unchanged, and neither setter calls the state change
        // handler.
        if(this.iconStatesByName.TryGetValue(name, out index))
        {
            this.currentIconState = index;
            this.UpdateTexture();
        }
    }

    public void SetIconState(int index)
    {
        if (index < this.iconStates.Length && index >= 0)
        {
            this.currentIconState = index;
            this.UpdateTexture();
        }
    }

    public void SetStateChangeHandler(Action<int> handler)
    {
        this.stateHandler = handler;
    }

    #endregion

    #region UI Control Processing and Validation
    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        if(inputState.LeftMouseButton)
        {
            this.currentIconState++;

            // The index wraps after the last state; e.g. with three states, clicks go 0, 1, 2, 0.
            if (this.currentIconState == this.iconStates.Length)
            {
                this.currentIconState = 0;
            }

            if(this.stateHandler != null)
            {
                // The handler receives the new index before the texture is updated.
                this.stateHandler(this.currentIconState);
            }

            this.UpdateTexture();
        }
    }
    #endregion
}
