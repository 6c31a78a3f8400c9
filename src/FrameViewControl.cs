/*
 * Stretchable frame built from a skinned mesh whose edge child objects are moved to resize it.
 * UpdateEdges finds the edges by child name, and UpdateFrame moves the right and bottom edges from
 * Width, Height, sizeModifier or the parent's bounds. The view position, view bounds, collider and
 * mesh offset are then derived from those edge positions. An optional clipping object is scaled
 * and placed to match the view bounds. In edit mode the layout is recomputed every update; in play
 * mode only on explicit calls, fades and parent changes.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode()]
public class FrameViewControl : ViewControl
{
    #region Editor Methods
    /// <summary>
    /// UpdateFrame must run before the position and bounds steps because both read the edges' new
    /// local positions. The first UpdateClipping still sees the old bounds, and
    /// RecalculateViewBounds repeats it with the new ones.
    /// </summary>
    public void SetSizeModifier(float x, float y)
    {
        this.sizeModifier.x = x;
        this.sizeModifier.y = y;

        this.UpdateEdges();
        this.UpdateFrame();
        this.UpdateClipping();
        this.RecalculateViewPosition();
        this.RecalculateViewBounds();
        this.RecalculateCollider(this.viewBounds);
        this.ApplyPositioning(false);
    }
    #endregion

    #region Lifecycle methods
    public override void OnViewControlStart()
    {
        // In play mode the edges are resolved once here, and the skinned renderer keeps updating
        // while off screen.
        if(Application.isPlaying)
        {
            this.UpdateEdges();
            this.skinRenderer.updateWhenOffscreen = true;
        }
    }

    public override void OnViewControlUpdate()
    {
        // In edit mode the whole layout is recomputed on every update, so inspector changes show
        // at once.
        if(!Application.isPlaying)
        {
            this.UpdateEdges();
            this.UpdateFrame();
            this.UpdateClipping();
            this.RecalculateViewPosition();
            this.RecalculateViewBounds();
        }
    }

    public override void OnViewControlDrawGizmos()
    {
        // The clipping volume is drawn as a box offset 0.01 along -z from the clipping object,
        // only while clipping is on.
        if (this.ClippingObject != null && this.EnableClipping)
        {
            // Bounding box gizmo
            Gizmos.color = new Color(0, 0, 0, ViewControl.BaseViewSizeIncrement);
            Vector3 clippingPos = this.ClippingObject.transform.position;
            clippingPos.z -= 0.01f;
            Gizmos.DrawCube(clippingPos, this.ClippingObject.transform.localScale);
        }
    }

    protected override void OnViewControlFadingValueChanged(float currentFadeValue)
    {
        this.UpdateEdges();
        this.ApplyPerMaterialProperty("_Alpha", currentFadeValue);

        // Clipping is re-evaluated only when a fade reaches 0 or 1, not on the values in between.
        if(currentFadeValue == 0.0f || currentFadeValue == 1.0f)
        {
            this.UpdateClipping();
        }
    }
    #endregion

    #region Position, Bounds, and offsets

    protected override void OnParentChangedEvent(Vector3 newPosition, Bounds newBounds)
    {
        // Only the fill modes read the parent's bounds in UpdateFrame, so with FillMode None a
        // parent change leaves the frame as it is.
        if (this.FillMode != FillModes.None)
        {
            this.UpdateEdges();
            this.UpdateFrame();
            this.UpdateClipping();
            this.RecalculateViewPosition();
            this.RecalculateViewBounds();
            this.RecalculateCollider(this.viewBounds);
            this.ApplyPositioning(false);
        }
    }


    protected override void RecalculateViewPosition()
    {
        // Update the Edges' position;
        this.UpdateEdges();

        Vector3 ourPosition = this.transform.position;
        // The position is shifted by a quarter of the right and bottom edge offsets; e.g. a right
        // edge at x -1 and a bottom edge at y 1 give the position plus (-0.25, 0.25, 0).
        this.viewPosition = ourPosition + new Vector3(this.rightEdge.transform.localPosition.x / 4.0f, this.bottomEdge.transform.localPosition.y / 4.0f, 0.0f);
    }

    protected override void RecalculateViewBounds()
    {
        // Update the Edges' position;
        this.UpdateEdges();

        // A zero size marks the base bounds as not yet captured, so the mesh bounds are read once
        // and then reused.
        if(this.baseBounds.size == Vector3.zero)
        {
            this.baseBounds = this.skinRenderer.sharedMesh.bounds;
        }
        
        // Half the right edge's x and half the negated bottom edge's y are added; at the initial
        // edge positions, -2 and 2, both width and height shrink by 1 from the mesh bounds.
        Vector3 boundSize = this.baseBounds.size + new Vector3(this.rightEdge.transform.localPosition.x / 2.0f, -this.bottomEdge.transform.localPosition.y / 2.0f, 0.0f);
        this.viewBounds.size = boundSize;
        this.viewBounds.center = Vector3.zero;

        this.RecalculateCollider(this.viewBounds);

        this.UpdateClipping();
    }

    protected override Vector3 GetMeshOffset()
    {
        // The cached offset is written only by UpdateFrame, so missing edge references force a
        // rebuild before it is returned.
        if (this.rightEdge == null || this.bottomEdge == null)
        {
            this.UpdateEdges();
            this.UpdateFrame();
        }

        return this.cachedMeshOffset;
    }
    #endregion

    #region Script methods
    
    private void UpdateClipping()
    {
        if (this.ClippingObject != null)
        {
            this.ClippingObject.hideFlags = HideFlags.NotEditable;

            if (!this.IsVisible)
            {
                this.ClippingObject.SetActive(false);
                return;
            }

            if (this.EnableClipping)
            {
                if (!this.ClippingObject.activeSelf)
                {
                    this.ClippingObject.SetActive(true);
                }

                // Update the clipping's scale
                Vector3 newClippingScale = this.viewBounds.size + this.ClippingSizeModifier;

                // Scale is written only when it changed since the last call, while position is
                // written every time.
                if (this.previousClippingScale != newClippingScale)
                {
                    this.ClippingObject.transform.localScale = newClippingScale;
                }

                // Update the position
                this.ClippingObject.transform.position = this.ViewPosition;

                // Store the scale for checking on this next time around
                this.previousClippingScale = newClippingScale;
            }
            else
            {
                this.ClippingObject.SetActive(false);
            }
        }
        
    }

    private void UpdateFrame()
    {
        this.UpdateEdges();

        // Each unit of Width or Height above 1 adds BaseViewSizeIncrement, and sizeModifier is
        // added on top; e.g. Width 3 gives two increments plus sizeModifier.x.
        float newHeightModifier = (this.Height - 1.0f) * ViewControl.BaseViewSizeIncrement;
        float newWidthModifier = (this.Width - 1.0f) * ViewControl.BaseViewSizeIncrement;

        newWidthModifier += this.sizeModifier.x;
        newHeightModifier += this.sizeModifier.y;

        if(this.HasParent)
        {
            Vector3 parentBoundsSize = this.ParentViewControl.ViewBounds.size;

            if(this.FillMode == FillModes.Both)
            {
                 // Fill replaces the modifier, dropping sizeModifier, with twice the parent size
                 // minus the base size plus 0.5; e.g. parent width 4 and base width 3 give 4 - (3
                 // - 4 - 0.5) = 5.5.
                 newWidthModifier = parentBoundsSize.x - (this.baseBounds.size.x - parentBoundsSize.x - 0.5f);
                 newHeightModifier = parentBoundsSize.y - (this.baseBounds.size.y - parentBoundsSize.y - 0.5f);
            }
            else if(this.FillMode == FillModes.Horizontal)
            {
                newWidthModifier = parentBoundsSize.x - (this.baseBounds.size.x - parentBoundsSize.x - 0.5f);
            }
            else if(this.FillMode == FillModes.Vertical)
            {
                newHeightModifier = parentBoundsSize.y - (this.baseBounds.size.y - parentBoundsSize.y - 0.5f);
            }
        }

        Vector3 newRightEdgePos = this.EdgeInitialPositions[EdgeTypes.Right] + new Vector3(newWidthModifier, 0, 0);
        Vector3 newBottomEdgePos = this.EdgeInitialPositions[EdgeTypes.Bottom] + new Vector3(0, -newHeightModifier, 0);
        this.rightEdge.transform.localPosition = newRightEdgePos;
        this.bottomEdge.transform.localPosition = newBottomEdgePos;

        this.lastRightVector.x = newRightEdgePos.x;
        this.lastBottomVector.y = newBottomEdgePos.y;

        // The mesh offset is exactly the negation of the shift that RecalculateViewPosition adds
        // to the transform position.
        this.cachedMeshOffset = new Vector3(-newRightEdgePos.x / 4.0f, -(newBottomEdgePos.y / 4.0f), 0.0f);
    }

    private void UpdateEdges()
    {
        if(this.skinRenderer == null)
        {
            this.skinRenderer = (SkinnedMeshRenderer)this.renderer;
        }

        // Both edge maps are cleared before each rebuild so the children can be added afresh.
        if (this.Edges.Count == 0 || this.rightEdge == null || this.bottomEdge == null)
        {
            this.Edges.Clear();
            this.EdgeInitialPositions.Clear();

            // Children are matched by exact name. Only RightEdge and BottomEdge get their own
            // fields and nonzero starts, (-2, 0, 0) and (0, 2, 0), and UpdateFrame needs both. A
            // rebuild happens only when the maps are empty or either field is null. Two children
            // with the same edge name make Dictionary.Add throw.
            foreach (Transform child in this.transform)
            {
                switch (child.name)
                {
                    case "TopEdge":
                        this.Edges.Add(EdgeTypes.Top, child.gameObject);
                        this.EdgeInitialPositions.Add(EdgeTypes.Top, Vector3.zero);
                        break;
                    case "BottomEdge":
                        this.Edges.Add(EdgeTypes.Bottom, child.gameObject);
                        this.bottomEdge = child.gameObject;
                        this.EdgeInitialPositions.Add(EdgeTypes.Bottom, new Vector3(0, 2.0f, 0));
                        break;
                    case "LeftEdge":
                        this.Edges.Add(EdgeTypes.Left, child.gameObject);
                        this.EdgeInitialPositions.Add(EdgeTypes.Left, Vector3.zero);
                        break;
                    case "RightEdge":
                        this.Edges.Add(EdgeTypes.Right, child.gameObject);
                        this.rightEdge = child.gameObject;
                        this.EdgeInitialPositions.Add(EdgeTypes.Right, new Vector3(-2.0f, 0, 0));
                        break;
                }
            }

            foreach (EdgeTypes edge in this.Edges.Keys)
            {
                this.Edges[edge].transform.localPosition = this.EdgeInitialPositions[edge];
                this.Edges[edge].hideFlags = HideFlags.NotEditable;
            }
        }
    }
    #endregion

    // Fields
    private Dictionary<EdgeTypes, GameObject> Edges = new Dictionary<EdgeTypes, GameObject>();
    private Dictionary<EdgeTypes, Vector3> EdgeInitialPositions = new Dictionary<EdgeTypes, Vector3>();

    private GameObject rightEdge;
    private GameObject bottomEdge;
    private Bounds baseBounds;

    [SerializeField]
    private Vector2 sizeModifier = Vector3.zero;

    public bool EnableClipping;

    public GameObject ClippingObject;

    public Vector3 ClippingSizeModifier;

    private Vector3 previousClippingScale = Vector3.zero;

    private SkinnedMeshRenderer skinRenderer;

    private Vector3 cachedMeshOffset;

    /// <summary>
    /// The vector with which to modify the Right and Bottom edges.
    /// </summary>
    private Vector3 lastRightVector = Vector3.zero;
    private Vector3 lastBottomVector = Vector3.zero;

    private enum EdgeTypes
    {
        Top,
        Right,
        Bottom,
        Left
    }
}
